// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.RevSurface, here only as a right circular cylinder.
using System;

namespace Rhino.Geometry
{
    /// <summary>
    /// A cylinder, the revolution of a line parallel to the axis: u is the angle (radians) around the axis,
    /// measured in the base frame, and v the distance along the axis.
    /// </summary>
    public class RevSurface : Surface
    {
        private Point3d m_center;
        private Vector3d m_x;
        private Vector3d m_y;
        private double m_radius;
        private Interval m_angle;
        private Vector3d m_axis;
        private Interval m_height;

        /// <summary>Point(u,v) = center + radius*(cos u*x + sin u*y) + v*axis; x, y, axis are unit vectors, x and y at right angles to axis.</summary>
        internal RevSurface(Point3d center, Vector3d x, Vector3d y, double radius, Interval angle, Vector3d axis, Interval height)
        {
            m_center = center;
            m_x = x;
            m_y = y;
            m_radius = radius;
            m_angle = angle;
            m_axis = axis;
            m_height = height;
        }

        internal Point3d Center => m_center;
        internal Vector3d XAxis => m_x;
        internal Vector3d YAxis => m_y;
        internal Vector3d AxisDirection => m_axis;
        internal double Radius => m_radius;

        /// <summary>+1 when the normal points away from the axis, -1 when towards it.</summary>
        internal double NormalSign => m_axis * Vector3d.CrossProduct(m_x, m_y) >= 0.0 ? 1.0 : -1.0;

        internal Vector3d Radial(double u)
        {
            return m_x * Math.Cos(u) + m_y * Math.Sin(u);
        }

        /// <summary>The angle of a point around the axis, brought into [T0, T0 + 2pi).</summary>
        internal double AngleOf(Point3d p)
        {
            Vector3d w = p - m_center;
            double a = Math.Atan2(w * m_y, w * m_x);
            double d = (a - m_angle.T0) % (2.0 * Math.PI);
            if (d < 0.0)
            {
                d += 2.0 * Math.PI;
            }
            return m_angle.T0 + d;
        }

        internal double HeightOf(Point3d p)
        {
            return (p - m_center) * m_axis;
        }

        public override Interval Domain(int direction)
        {
            return direction == 0 ? m_angle : m_height;
        }

        public override Point3d PointAt(double u, double v)
        {
            return m_center + Radial(u) * m_radius + m_axis * v;
        }

        public override Vector3d NormalAt(double u, double v)
        {
            return Radial(u) * NormalSign;
        }

        public override bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            v = RhinoMath.Clamp(HeightOf(testPoint), m_height.T0, m_height.T1);
            u = AngleOf(testPoint);
            if (u > m_angle.T1)
            {
                // Outside a partial cylinder: the nearer side wins.
                u = u - m_angle.T1 <= m_angle.T0 + 2.0 * Math.PI - u ? m_angle.T1 : m_angle.T0;
            }
            return true;
        }

        public override Curve IsoCurve(int direction, double constantParameter)
        {
            if (direction == 0)
            {
                return MapSegment(Seg2.Line(m_angle.T0, constantParameter, m_angle.T1, constantParameter)).ToCurve();
            }
            return new LineCurve(PointAt(constantParameter, m_height.T0), PointAt(constantParameter, m_height.T1));
        }

        public override bool IsClosed(int direction)
        {
            return direction == 0 && m_angle.Length >= 2.0 * Math.PI - 1e-9;
        }

        public override bool GetSurfaceSize(out double width, out double height)
        {
            width = Math.Abs(m_angle.Length) * m_radius;
            height = Math.Abs(m_height.Length);
            return true;
        }

        public override bool TryGetCylinder(out Cylinder cylinder)
        {
            var basePlane = new Plane(m_center + m_axis * m_height.T0, m_x, m_y * (m_axis * Vector3d.CrossProduct(m_x, m_y) >= 0.0 ? 1.0 : -1.0));
            cylinder = new Cylinder(new Circle(basePlane, m_radius), m_height.Length);
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            // Coordinates are linear in v, so the two end arcs bound the whole surface.
            BoundingBox box = MapSegment(Seg2.Line(m_angle.T0, m_height.T0, m_angle.T1, m_height.T0)).GetBoundingBox();
            box.Union(MapSegment(Seg2.Line(m_angle.T0, m_height.T1, m_angle.T1, m_height.T1)).GetBoundingBox());
            return box;
        }

        /// <summary>Moves, rotates or uniformly scales the surface; other transforms are refused.</summary>
        public override bool Transform(Transform xform)
        {
            return Brep.IsSimilarity(xform) && TransformSurface(xform, out _, out _);
        }

        internal bool TransformSurface(Transform xform, out double su, out double sv)
        {
            Point3d c = xform * m_center;
            Vector3d x = (xform * (m_center + m_x)) - c;
            Vector3d y = (xform * (m_center + m_y)) - c;
            Vector3d axis = (xform * (m_center + m_axis)) - c;
            double scale = x.Length;
            su = 1.0;
            sv = scale;
            if (!(scale > 0.0))
            {
                return false;
            }
            x.Unitize();
            y = y - x * (y * x);
            y.Unitize();
            axis.Unitize();
            m_center = c;
            m_x = x;
            m_y = y;
            m_axis = axis;
            m_radius *= scale;
            m_height = m_height * scale;
            return true;
        }

        internal override Surface CopySurface()
        {
            return new RevSurface(m_center, m_x, m_y, m_radius, m_angle, m_axis, m_height);
        }

        internal override void ReverseV()
        {
            m_center = m_center + m_axis * (m_height.T0 + m_height.T1);
            m_axis = -m_axis;
        }

        internal override void MetricScale(out double su, out double sv)
        {
            su = m_radius;
            sv = 1.0;
        }

        /// <summary>A line of constant v is an arc, one of constant u a line; other lines are taken as their chord.</summary>
        internal override Seg3 MapSegment(Seg2 uv)
        {
            if (!uv.IsArc && Math.Abs(uv.Y1 - uv.Y0) <= 1e-12 && Math.Abs(uv.X1 - uv.X0) > 1e-12)
            {
                double sign = Math.Sign(uv.X1 - uv.X0);
                Vector3d x = Radial(uv.X0);
                Vector3d y = (m_y * Math.Cos(uv.X0) - m_x * Math.Sin(uv.X0)) * sign;
                return Seg3.Arc(m_center + m_axis * uv.Y0, x, y, m_radius, Math.Abs(uv.X1 - uv.X0));
            }
            return Seg3.Line(PointAt(uv.X0, uv.Y0), PointAt(uv.X1, uv.Y1));
        }

        /// <summary>Lines parallel to the axis and arcs around it; anything else is taken by its end points.</summary>
        internal override Seg2 PullbackSegment(Seg3 segment)
        {
            double u0 = AngleOf(segment.P0);
            if (segment.IsArc && Math.Abs(Math.Abs(segment.Normal * m_axis) - 1.0) < 1e-9)
            {
                double sign = segment.Normal * Vector3d.CrossProduct(m_x, m_y) >= 0.0 ? 1.0 : -1.0;
                double u1 = u0 + sign * segment.Sweep;
                // Keep the line inside the domain when the start angle sits on the seam.
                double shift = Math.Max(u0, u1) > m_angle.T1 + 1e-9 ? -2.0 * Math.PI : Math.Min(u0, u1) < m_angle.T0 - 1e-9 ? 2.0 * Math.PI : 0.0;
                u0 += shift;
                u1 += shift;
                double v = HeightOf(segment.Center);
                return Seg2.Line(u0, v, u1, v);
            }
            double u1b = AngleOf(segment.P1);
            if (!segment.IsArc && Math.Abs(u1b - u0) > Math.PI)
            {
                u1b = u0;
            }
            return Seg2.Line(u0, HeightOf(segment.P0), u1b, HeightOf(segment.P1));
        }
    }
}
