// Stand-in for KUKA|prc (a robot-programming plug-in): KUKAprcGH.PRC_IOClasses.GH_PRC_CommandData,
// the Grasshopper goo that carries a PRC_CommandData between components.
using Grasshopper.Kernel.Types;
using KUKAprcCore.PRC_Classes;

namespace KUKAprcGH.PRC_IOClasses
{
    public class GH_PRC_CommandData : GH_Goo<PRC_CommandData>
    {
        public GH_PRC_CommandData()
        {
        }

        public GH_PRC_CommandData(PRC_CommandData data)
            : base(data)
        {
        }

        public override bool IsValid => m_value != null;

        public override string TypeName => "KUKA|prc Command";

        public override string TypeDescription => "A KUKA|prc robot command";

        public override IGH_Goo Duplicate()
        {
            return new GH_PRC_CommandData(m_value);
        }

        public override string ToString()
        {
            return m_value == null ? "Null KUKA|prc Command" : "KUKA|prc Command: " + m_value;
        }

        public override bool CastFrom(object source)
        {
            if (source is PRC_CommandData data)
            {
                m_value = data;
                return true;
            }
            return false;
        }
    }
}
