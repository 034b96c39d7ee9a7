// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Ellipse, a plane with radii along its X and Y axes.
using System;

namespace Rhino.Geometry
{
    public struct Ellipse
    {
        public Ellipse(Plane plane, double radius1, double radius2)
        {
            Plane = plane;
            Radius1 = radius1;
            Radius2 = radius2;
        }

        /// <summary>An ellipse from its center, the end of its first axis and a point on it away from that axis.</summary>
        public Ellipse(Point3d center, Point3d second, Point3d third)
        {
            Vector3d x = second - center;
            var plane = new Plane(center, x, third - center);
            double r1 = x.Length;
            // third = center + r1 cos t X + r2 sin t Y
            plane.ClosestParameter(third, out double u, out double v);
            double c = r1 > 0.0 ? u / r1 : 1.0;
            double s2 = 1.0 - c * c;
            Plane = plane;
            Radius1 = r1;
            Radius2 = s2 > 0.0 ? Math.Abs(v) / Math.Sqrt(s2) : RhinoMath.UnsetValue;
        }

        public Plane Plane { get; set; }
        public double Radius1 { get; set; }
        public double Radius2 { get; set; }

        public Point3d Center => Plane.Origin;

        public bool IsValid => Plane.IsValid && RhinoMath.IsValidDouble(Radius1) && RhinoMath.IsValidDouble(Radius2) && Radius1 > 0.0 && Radius2 > 0.0;

        /// <summary>Point at angle parameter t: center + Radius1 cos t X + Radius2 sin t Y.</summary>
        public Point3d PointAt(double t)
        {
            return Plane.Origin + Radius1 * Math.Cos(t) * Plane.XAxis + Radius2 * Math.Sin(t) * Plane.YAxis;
        }
    }
}
