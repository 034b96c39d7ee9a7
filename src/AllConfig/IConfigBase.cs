using System;

namespace lornenor.AllConfig
{
    /// <summary>
    /// A path configuration; ConfigGetter reads its values by property name.
    /// </summary>
    public interface IConfigBase : ICloneable
    {
    }
}
