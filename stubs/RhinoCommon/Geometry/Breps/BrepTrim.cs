// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.BrepTrim, one use of an edge by a face's loop.
namespace Rhino.Geometry
{
    /// <summary>
    /// A trim: a line or arc in the face's parameter plane, running in loop order, and the edge it lies on.
    /// </summary>
    public class BrepTrim
    {
        internal readonly Brep m_brep;
        internal readonly BrepLoop m_loop;
        internal int m_edge;
        internal bool m_reversed;
        internal Seg2 m_uv;

        internal BrepTrim(Brep brep, BrepLoop loop, int edge, bool reversed, Seg2 uv)
        {
            m_brep = brep;
            m_loop = loop;
            m_edge = edge;
            m_reversed = reversed;
            m_uv = uv;
        }

        public BrepFace Face => m_loop.m_face;

        /// <summary>The edge, or null for a singular trim (the stand-in makes none).</summary>
        public BrepEdge Edge => m_edge >= 0 ? m_brep.m_edges[m_edge] : null;

        /// <summary>True when the trim runs against its edge's direction.</summary>
        public bool IsReversed()
        {
            return m_reversed;
        }
    }
}
