// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.BrepFace, a trimmed surface of a Brep.
using System.Collections.Generic;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>
    /// A face: its underlying surface, an outer loop and any inner loops. Surface queries answer for the
    /// untrimmed surface, as in Rhino (NormalAt too: a caller turns it by OrientationIsReversed); TryGetPlane
    /// follows the face orientation. JoinBreps turns the surfaces, so the faces of a closed Brep point outwards.
    /// </summary>
    public class BrepFace : Surface
    {
        internal readonly Brep m_brep;
        internal int m_index;
        internal int m_surfaceIndex;
        internal bool m_reversed;
        internal readonly List<BrepLoop> m_loops = new List<BrepLoop>();

        internal BrepFace(Brep brep, int index, int surfaceIndex)
        {
            m_brep = brep;
            m_index = index;
            m_surfaceIndex = surfaceIndex;
        }

        internal Surface Srf => m_brep.m_surfaces[m_surfaceIndex];

        public Brep Brep => m_brep;

        public int FaceIndex => m_index;

        public int SurfaceIndex => m_surfaceIndex;

        /// <summary>True when the face is turned against its surface.</summary>
        public bool OrientationIsReversed => m_reversed;

        public BrepLoopList Loops => new BrepLoopList(m_loops);

        public BrepLoop OuterLoop
        {
            get
            {
                foreach (BrepLoop loop in m_loops)
                {
                    if (loop.LoopType == BrepLoopType.Outer)
                    {
                        return loop;
                    }
                }
                return null;
            }
        }

        /// <summary>Indices of the edges this face uses, each once, in loop order.</summary>
        public int[] AdjacentEdges()
        {
            var result = new List<int>();
            foreach (BrepLoop loop in m_loops)
            {
                foreach (BrepTrim trim in loop.m_trims)
                {
                    if (trim.m_edge >= 0 && !result.Contains(trim.m_edge))
                    {
                        result.Add(trim.m_edge);
                    }
                }
            }
            return result.ToArray();
        }

        public Surface UnderlyingSurface()
        {
            return Srf;
        }

        /// <summary>A new one-face Brep holding a copy of this face.</summary>
        public Brep DuplicateFace(bool duplicateMeshes)
        {
            return m_brep.CopyFaces(new[] { m_index });
        }

        public override Interval Domain(int direction)
        {
            return Srf.Domain(direction);
        }

        public override Point3d PointAt(double u, double v)
        {
            return Srf.PointAt(u, v);
        }

        public override Vector3d NormalAt(double u, double v)
        {
            return Srf.NormalAt(u, v);
        }

        public override bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            return Srf.ClosestPoint(testPoint, out u, out v);
        }

        public override Curve IsoCurve(int direction, double constantParameter)
        {
            return Srf.IsoCurve(direction, constantParameter);
        }

        public override bool IsClosed(int direction)
        {
            return Srf.IsClosed(direction);
        }

        public override bool GetSurfaceSize(out double width, out double height)
        {
            return Srf.GetSurfaceSize(out width, out height);
        }

        public override bool TryGetPlane(out Plane plane)
        {
            if (!Srf.TryGetPlane(out plane))
            {
                return false;
            }
            if (m_reversed)
            {
                plane = new Plane(plane.Origin, plane.XAxis, -plane.YAxis);
            }
            return true;
        }

        public override bool TryGetCylinder(out Cylinder cylinder)
        {
            return Srf.TryGetCylinder(out cylinder);
        }

        public override Brep ToBrep()
        {
            return DuplicateFace(false);
        }

        /// <summary>The box of the trimmed face: its outer loop edges bound it for planes and cylinders.</summary>
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return GetBoundingBox(Rhino.Geometry.Transform.Identity);
        }

        public override BoundingBox GetBoundingBox(Plane plane)
        {
            return GetBoundingBox(Rhino.Geometry.Transform.PlaneToPlane(plane, Plane.WorldXY));
        }

        private BoundingBox GetBoundingBox(Transform toBox)
        {
            BoundingBox box = BoundingBox.Empty;
            BrepLoop outer = OuterLoop;
            if (outer == null)
            {
                return box;
            }
            foreach (BrepTrim trim in outer.m_trims)
            {
                if (trim.m_edge >= 0)
                {
                    box.Union(m_brep.m_edges[trim.m_edge].m_seg.Transformed(toBox).GetBoundingBox());
                }
            }
            return box;
        }

        /// <summary>A face can't be moved on its own; transform its Brep.</summary>
        public override bool Transform(Transform xform)
        {
            return false;
        }

        public override GeometryBase Duplicate()
        {
            return DuplicateFace(false);
        }

        internal override Surface CopySurface()
        {
            return Srf.CopySurface();
        }

        internal override void ReverseV()
        {
            m_brep.FlipFace(this);
        }

        internal override void MetricScale(out double su, out double sv)
        {
            Srf.MetricScale(out su, out sv);
        }

        internal override Seg3 MapSegment(Seg2 uv)
        {
            return Srf.MapSegment(uv);
        }

        internal override Seg2 PullbackSegment(Seg3 segment)
        {
            return Srf.PullbackSegment(segment);
        }
    }
}
