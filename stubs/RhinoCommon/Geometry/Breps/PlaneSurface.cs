// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.PlaneSurface, a rectangle of a plane.
using System;

namespace Rhino.Geometry
{
    /// <summary>
    /// A plane over a rectangle of its coordinates: (u,v) are the plane's x and y coordinates, within the
    /// x and y extents.
    /// </summary>
    public class PlaneSurface : Surface
    {
        private Plane m_plane;
        private Interval m_x;
        private Interval m_y;

        public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents)
        {
            m_plane = plane;
            m_x = xExtents;
            m_y = yExtents;
        }

        public override Interval Domain(int direction)
        {
            return direction == 0 ? m_x : m_y;
        }

        public override Point3d PointAt(double u, double v)
        {
            return m_plane.PointAt(u, v);
        }

        public override Vector3d NormalAt(double u, double v)
        {
            return m_plane.ZAxis;
        }

        public override bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            m_plane.ClosestParameter(testPoint, out u, out v);
            u = RhinoMath.Clamp(u, m_x.T0, m_x.T1);
            v = RhinoMath.Clamp(v, m_y.T0, m_y.T1);
            return true;
        }

        public override Curve IsoCurve(int direction, double constantParameter)
        {
            if (direction == 0)
            {
                return new LineCurve(PointAt(m_x.T0, constantParameter), PointAt(m_x.T1, constantParameter));
            }
            return new LineCurve(PointAt(constantParameter, m_y.T0), PointAt(constantParameter, m_y.T1));
        }

        public override bool IsClosed(int direction)
        {
            return false;
        }

        public override bool GetSurfaceSize(out double width, out double height)
        {
            width = Math.Abs(m_x.Length);
            height = Math.Abs(m_y.Length);
            return true;
        }

        public override bool TryGetPlane(out Plane plane)
        {
            plane = m_plane;
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var box = new BoundingBox(PointAt(m_x.T0, m_y.T0), PointAt(m_x.T0, m_y.T0));
            box.Union(PointAt(m_x.T1, m_y.T0));
            box.Union(PointAt(m_x.T1, m_y.T1));
            box.Union(PointAt(m_x.T0, m_y.T1));
            return box;
        }

        /// <summary>Moves, rotates or uniformly scales the surface; other transforms are refused.</summary>
        public override bool Transform(Transform xform)
        {
            return Brep.IsSimilarity(xform) && TransformSurface(xform, out _, out _);
        }

        internal bool TransformSurface(Transform xform, out double su, out double sv)
        {
            Point3d o = xform * m_plane.Origin;
            Vector3d x = (xform * (m_plane.Origin + m_plane.XAxis)) - o;
            Vector3d y = (xform * (m_plane.Origin + m_plane.YAxis)) - o;
            double scale = x.Length;
            su = sv = scale;
            if (!(scale > 0.0))
            {
                return false;
            }
            x.Unitize();
            y = y - x * (y * x);
            y.Unitize();
            m_plane = new Plane(o, x, y);
            m_x = m_x * scale;
            m_y = m_y * scale;
            return true;
        }

        internal override Surface CopySurface()
        {
            return new PlaneSurface(m_plane, m_x, m_y);
        }

        internal override void ReverseV()
        {
            m_plane = new Plane(m_plane.Origin + m_plane.YAxis * (m_y.T0 + m_y.T1), m_plane.XAxis, -m_plane.YAxis);
        }

        internal override void MetricScale(out double su, out double sv)
        {
            su = sv = 1.0;
        }

        internal override Seg3 MapSegment(Seg2 uv)
        {
            if (!uv.IsArc)
            {
                return Seg3.Line(PointAt(uv.X0, uv.Y0), PointAt(uv.X1, uv.Y1));
            }
            Vector3d x = m_plane.XAxis * Math.Cos(uv.A0) + m_plane.YAxis * Math.Sin(uv.A0);
            Vector3d y = (m_plane.YAxis * Math.Cos(uv.A0) - m_plane.XAxis * Math.Sin(uv.A0)) * Math.Sign(uv.Sweep);
            return Seg3.Arc(PointAt(uv.Cx, uv.Cy), x, y, uv.R, Math.Abs(uv.Sweep));
        }

        internal override Seg2 PullbackSegment(Seg3 segment)
        {
            double u0, v0, u1, v1;
            if (!segment.IsArc)
            {
                m_plane.ClosestParameter(segment.P0, out u0, out v0);
                m_plane.ClosestParameter(segment.P1, out u1, out v1);
                return Seg2.Line(u0, v0, u1, v1);
            }
            m_plane.ClosestParameter(segment.Center, out u0, out v0);
            double a0 = Math.Atan2(segment.X * m_plane.YAxis, segment.X * m_plane.XAxis);
            double sign = segment.Normal * m_plane.ZAxis >= 0.0 ? 1.0 : -1.0;
            return Seg2.Arc(u0, v0, segment.Radius, a0, sign * segment.Sweep);
        }
    }
}
