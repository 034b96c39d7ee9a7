using System;
using System.Collections.Generic;
using System.Reflection;

namespace lornenor.AllConfig
{
    /// <summary>
    /// Utility class for applying configuration values to work area settings.
    /// </summary>
    public static class ConfigGetter
    {
        /// <summary>
        /// Apply multiple configs to a target object by matching property names.
        /// </summary>
        public static void ApplyConfigs(object target, List<IConfigBase> configs, List<string> configNames)
        {
            var targetType = target.GetType();
            foreach (var config in configs)
            {
                var configType = config.GetType();
                foreach (var propName in configNames)
                {
                    var configProp = configType.GetProperty(propName);
                    if (configProp == null) continue;
                    // Convert.ChangeType throws when the value is null or does not convert to the
                    // field's type. Properties on the target are never set.
                    var value = configProp.GetValue(config);
                    var targetField = targetType.GetField(propName,
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (targetField != null)
                    {
                        targetField.SetValue(target, Convert.ChangeType(value, targetField.FieldType));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Static default values for path configuration.
    /// </summary>
    public class DefaultPathConfig
    {
        public static double PlaneInterval { get; set; } = 5.0;
        public static double SmallestArea { get; set; } = 100.0;
        public static double HomePositionOffset { get; set; } = 100.0;
    }

    /// <summary>
    /// Instance path configuration implementing IConfigBase.
    /// </summary>
    public class PathConfig : IConfigBase, ICloneable
    {
        public double PlaneInterval { get; set; } = DefaultPathConfig.PlaneInterval;
        public double SmallestArea { get; set; } = DefaultPathConfig.SmallestArea;
        public double HomePositionOffset { get; set; } = DefaultPathConfig.HomePositionOffset;

        public PathConfig() { }

        /// <summary>
        /// Clone copies this instance's values.
        /// </summary>
        public object Clone() => MemberwiseClone();
    }
}
