// Stand-in for Grasshopper (the host that loads the plug-in): GH_ObjectWrapper, the goo in which a
// generic parameter carries a value that is not goo itself.
namespace Grasshopper.Kernel.Types
{
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper(object internal_data)
            : base(internal_data)
        {
        }

        public override bool IsValid => m_value != null;

        public override string TypeName => m_value == null ? "Null" : m_value.GetType().Name;

        public override string TypeDescription => "A wrapped object";

        public override IGH_Goo Duplicate()
        {
            return new GH_ObjectWrapper(m_value);
        }

        public override string ToString()
        {
            return m_value == null ? "<null>" : m_value.ToString();
        }
    }
}
