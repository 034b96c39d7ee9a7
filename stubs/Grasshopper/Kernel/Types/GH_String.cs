// Stand-in for Grasshopper (the host that loads the plug-in): GH_String, the goo of text.
namespace Grasshopper.Kernel.Types
{
    public class GH_String : GH_Goo<string>
    {
        public GH_String()
        {
        }

        public GH_String(string internal_data)
            : base(internal_data)
        {
        }

        public override bool IsValid => m_value != null;

        public override string TypeName => "Text";

        public override string TypeDescription => "Represents a list of characters";

        public override IGH_Goo Duplicate()
        {
            return new GH_String(m_value);
        }

        public override string ToString()
        {
            return m_value ?? "<null>";
        }

        /// <summary>Accepts text, and numbers and booleans written as text.</summary>
        public override bool CastFrom(object source)
        {
            if (GH_Cast.TryConvert(source, typeof(string), out object text))
            {
                m_value = (string)text;
                return true;
            }
            return false;
        }
    }
}
