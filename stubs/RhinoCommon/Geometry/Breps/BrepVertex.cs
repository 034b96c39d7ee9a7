// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.BrepVertex, an end point of Brep edges.
namespace Rhino.Geometry
{
    public class BrepVertex
    {
        internal readonly Brep m_brep;
        internal readonly int m_index;
        internal Point3d m_location;

        internal BrepVertex(Brep brep, int index, Point3d location)
        {
            m_brep = brep;
            m_index = index;
            m_location = location;
        }

        public Brep Brep => m_brep;

        public int VertexIndex => m_index;

        public Point3d Location => m_location;
    }
}
