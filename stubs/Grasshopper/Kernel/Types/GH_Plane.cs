// Stand-in for Grasshopper (the host that loads the plug-in): GH_Plane, the goo of a Rhino plane.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public class GH_Plane : GH_Goo<Plane>
    {
        public GH_Plane(Plane internal_data)
            : base(internal_data)
        {
        }

        public override bool IsValid => m_value.IsValid;

        public override string TypeName => "Plane";

        public override string TypeDescription => "A 3D plane";

        public override IGH_Goo Duplicate()
        {
            return new GH_Plane(m_value);
        }

        public override string ToString()
        {
            return m_value.ToString();
        }
    }
}
