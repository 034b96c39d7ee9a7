// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Circle, a plane and a radius, parameterised by angle on [0, 2pi].
using System;

namespace Rhino.Geometry
{
    public struct Circle
    {
        /// <summary>Circle centred at the plane's origin, in the plane.</summary>
        public Circle(Plane plane, double radius)
        {
            Plane = plane;
            Radius = radius;
        }

        /// <summary>
        /// Circle through three points. The plane's X axis points from the center to the first point and its
        /// normal is such that the points follow one another counter-clockwise (increasing parameter).
        /// Invalid (Unset) when the points are collinear.
        /// </summary>
        public Circle(Point3d point1, Point3d point2, Point3d point3)
        {
            Plane = Plane.Unset;
            Radius = RhinoMath.UnsetValue;
            if (!TryCircumcenter(point1, point2, point3, out Point3d center, out Vector3d normal))
            {
                return;
            }
            Vector3d x = point1 - center;
            Radius = x.Length;
            Vector3d y = Vector3d.CrossProduct(normal, x);
            Plane = new Plane(center, x, y);
        }

        public Plane Plane { get; }
        public double Radius { get; }

        public static Circle Unset => new Circle(Plane.Unset, RhinoMath.UnsetValue);

        public double Diameter => 2.0 * Radius;

        public Point3d Center => Plane.Origin;

        public bool IsValid => RhinoMath.IsValidDouble(Radius) && Radius > 0.0 && Plane.IsValid;

        /// <summary>Angle parameter in [0, 2pi) of the point nearest to testPoint (0 when it lies on the axis).</summary>
        public bool ClosestParameter(Point3d testPoint, out double t)
        {
            t = 0.0;
            if (!Plane.Origin.IsValid || !testPoint.IsValid)
            {
                return false;
            }
            Plane.ClosestParameter(testPoint, out double u, out double v);
            if (u == 0.0 && v == 0.0)
            {
                return true;
            }
            t = Math.Atan2(v, u);
            if (t < 0.0)
            {
                t += 2.0 * Math.PI;
            }
            if (t >= 2.0 * Math.PI)
            {
                t = 0.0;
            }
            return true;
        }

        /// <summary>Center and unit normal (a, b, c counter-clockwise) of the circle through three points.</summary>
        internal static bool TryCircumcenter(Point3d a, Point3d b, Point3d c, out Point3d center, out Vector3d normal)
        {
            center = Point3d.Unset;
            normal = Vector3d.Unset;
            Vector3d ab = b - a;
            Vector3d ac = c - a;
            Vector3d n = Vector3d.CrossProduct(ab, ac);
            double nn = n * n;
            double scale = Math.Max(ab * ab, ac * ac);
            if (!(nn > RhinoMath.ZeroTolerance * RhinoMath.ZeroTolerance * scale * scale) || scale <= 0.0)
            {
                return false;
            }
            // Circumcenter relative to a: (|ac|^2 (n x ab) + |ab|^2 (ac x n)) / (2 |n|^2).
            Vector3d offset = ((ac * ac) * Vector3d.CrossProduct(n, ab) + (ab * ab) * Vector3d.CrossProduct(ac, n)) / (2.0 * nn);
            center = a + offset;
            n.Unitize();
            normal = n;
            return true;
        }
    }
}
