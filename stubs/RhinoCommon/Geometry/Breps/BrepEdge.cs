// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.BrepEdge and Concavity, a 3D edge curve shared by the faces it joins.
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public enum Concavity
    {
        None = -1,
        Tangent = 0,
        Convex = 1,
        Concave = 2
    }

    /// <summary>
    /// An edge: a line or arc (a curve proxy, so every curve query works on it) and the trims that use it.
    /// </summary>
    public class BrepEdge : CurveProxy
    {
        internal readonly Brep m_brep;
        internal int m_index;
        internal readonly Seg3 m_seg;
        internal readonly List<BrepTrim> m_trims;

        internal BrepEdge(Brep brep, int index, Seg3 seg, List<BrepTrim> trims)
            : base(seg.ToCurve())
        {
            m_brep = brep;
            m_index = index;
            m_seg = seg;
            m_trims = trims;
        }

        public int EdgeIndex => m_index;

        /// <summary>A copy of the edge's 3D curve.</summary>
        public Curve EdgeCurve => m_seg.ToCurve();

        /// <summary>The index of the face of each trim on this edge (a seam gives its face twice).</summary>
        public int[] AdjacentFaces()
        {
            var result = new int[m_trims.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = m_trims[i].Face.m_index;
            }
            return result;
        }

        /// <summary>
        /// Compares the outward normals of the two faces at the edge point of parameter t: Tangent when they are
        /// within the angle tolerance (radians), Convex when each face falls away behind the other's normal,
        /// Concave when it rises in front of it; None unless exactly two trims use the edge.
        /// </summary>
        public Concavity ConcavityAt(double t, double tolerance)
        {
            if (m_trims.Count != 2)
            {
                return Concavity.None;
            }
            Point3d p = PointAt(t);
            Vector3d tangent = m_seg.TangentAt(m_seg.ClosestParameter(p));
            var normals = new Vector3d[2];
            var inward = new Vector3d[2];
            for (int k = 0; k < 2; k++)
            {
                BrepTrim trim = m_trims[k];
                BrepFace face = trim.Face;
                face.Srf.ClosestPoint(p, out double u, out double v);
                Vector3d natural = face.Srf.NormalAt(u, v);
                normals[k] = face.m_reversed ? -natural : natural;
                // The face lies to the left of its trim, seen along the surface's natural normal.
                inward[k] = Vector3d.CrossProduct(natural, trim.m_reversed ? -tangent : tangent);
                inward[k].Unitize();
            }
            if (Vector3d.VectorAngle(normals[0], normals[1]) <= tolerance)
            {
                return Concavity.Tangent;
            }
            double rise = normals[0] * inward[1] + normals[1] * inward[0];
            return rise > 0.0 ? Concavity.Concave : Concavity.Convex;
        }
    }
}
