// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.BrepLoop and BrepLoopType, a closed chain of trims on a face.
using System.Collections.Generic;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public enum BrepLoopType
    {
        Outer = 1,
        Inner = 2
    }

    /// <summary>
    /// A loop of trims. In the face's parameter plane an outer loop runs counter-clockwise and an inner loop
    /// clockwise, so the face always lies to the left of its trims.
    /// </summary>
    public class BrepLoop
    {
        internal readonly Brep m_brep;
        internal readonly BrepFace m_face;
        internal readonly BrepLoopType m_type;
        internal readonly List<BrepTrim> m_trims = new List<BrepTrim>();

        internal BrepLoop(Brep brep, BrepFace face, BrepLoopType type)
        {
            m_brep = brep;
            m_face = face;
            m_type = type;
        }

        public BrepLoopType LoopType => m_type;

        public BrepTrimList Trims => new BrepTrimList(m_trims);

        /// <summary>The loop's edges, each in the direction of its trim, joined into one closed 3D curve.</summary>
        public Curve To3dCurve()
        {
            var curves = new List<Curve>();
            foreach (BrepTrim trim in m_trims)
            {
                if (trim.m_edge >= 0)
                {
                    Seg3 seg = m_brep.m_edges[trim.m_edge].m_seg;
                    curves.Add((trim.m_reversed ? seg.Reversed() : seg).ToCurve());
                }
            }
            return Brep.JoinLoop(curves);
        }

        /// <summary>The loop in the face's (u,v) parameter plane, as a closed curve in the world XY plane.</summary>
        public Curve To2dCurve()
        {
            var curves = new List<Curve>();
            foreach (BrepTrim trim in m_trims)
            {
                curves.Add(trim.m_uv.ToCurve());
            }
            return Brep.JoinLoop(curves);
        }
    }
}
