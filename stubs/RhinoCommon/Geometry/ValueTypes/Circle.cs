// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Circle, a plane and a radius, parameterised by angle on [0, 2pi].
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Circle : IEquatable<Circle>
    {
        /// <summary>Circle in the world XY plane, centred at the origin.</summary>
        public Circle(double radius)
            : this(Plane.WorldXY, radius)
        {
        }

        /// <summary>Circle centred at the plane's origin, in the plane.</summary>
        public Circle(Plane plane, double radius)
        {
            Plane = plane;
            Radius = radius;
        }

        /// <summary>Circle parallel to the world XY plane with the given center.</summary>
        public Circle(Point3d center, double radius)
        {
            Plane p = Plane.WorldXY;
            p.Origin = center;
            Plane = p;
            Radius = radius;
        }

        /// <summary>Circle parallel to a plane with the given center.</summary>
        public Circle(Plane plane, Point3d center, double radius)
        {
            Plane p = plane;
            p.Origin = center;
            Plane = p;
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

        /// <summary>The circle an arc lies on.</summary>
        public Circle(Arc arc)
        {
            Plane = arc.Plane;
            Radius = arc.Radius;
        }

        public Plane Plane { get; set; }
        public double Radius { get; set; }

        public static Circle Unset => new Circle(Plane.Unset, RhinoMath.UnsetValue);

        public double Diameter
        {
            get => 2.0 * Radius;
            set => Radius = 0.5 * value;
        }

        public Point3d Center
        {
            get => Plane.Origin;
            set
            {
                Plane p = Plane;
                p.Origin = value;
                Plane = p;
            }
        }

        public Vector3d Normal => Plane.ZAxis;

        public double Circumference => Math.Abs(2.0 * Math.PI * Radius);

        public bool IsValid => RhinoMath.IsValidDouble(Radius) && Radius > 0.0 && Plane.IsValid;

        public BoundingBox BoundingBox
        {
            get
            {
                if (!IsValid)
                {
                    return BoundingBox.Empty;
                }
                Vector3d z = Plane.ZAxis;
                double rx = Radius * Math.Sqrt(Math.Max(0.0, 1.0 - z.X * z.X));
                double ry = Radius * Math.Sqrt(Math.Max(0.0, 1.0 - z.Y * z.Y));
                double rz = Radius * Math.Sqrt(Math.Max(0.0, 1.0 - z.Z * z.Z));
                Point3d c = Center;
                return new BoundingBox(c.X - rx, c.Y - ry, c.Z - rz, c.X + rx, c.Y + ry, c.Z + rz);
            }
        }

        public Point3d PointAt(double t)
        {
            return Center + Radius * Math.Cos(t) * Plane.XAxis + Radius * Math.Sin(t) * Plane.YAxis;
        }

        /// <summary>Unit tangent at parameter t (counter-clockwise about the normal).</summary>
        public Vector3d TangentAt(double t)
        {
            Vector3d v = -Math.Sin(t) * Plane.XAxis + Math.Cos(t) * Plane.YAxis;
            v.Unitize();
            return v;
        }

        /// <summary>First derivative with respect to the angle.</summary>
        public Vector3d DerivativeAt(int derivative, double t)
        {
            // The k-th derivative of (cos t, sin t) is (cos(t + k pi/2), sin(t + k pi/2)).
            double a = t + derivative * 0.5 * Math.PI;
            return Radius * Math.Cos(a) * Plane.XAxis + Radius * Math.Sin(a) * Plane.YAxis;
        }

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

        public Point3d ClosestPoint(Point3d testPoint)
        {
            return ClosestParameter(testPoint, out double t) ? PointAt(t) : Point3d.Unset;
        }

        /// <summary>Transforms the circle; non-uniform scaling is not represented (the radius follows the X axis).</summary>
        public bool Transform(Transform xform)
        {
            Point3d c = xform * Center;
            Point3d px = xform * (Center + Radius * Plane.XAxis);
            Point3d py = xform * (Center + Radius * Plane.YAxis);
            Plane p = new Plane(c, px - c, py - c);
            if (!p.IsValid)
            {
                return false;
            }
            Plane = p;
            Radius = c.DistanceTo(px);
            return true;
        }

        public bool Translate(Vector3d delta)
        {
            Center = Center + delta;
            return true;
        }

        public bool Rotate(double angle, Vector3d axis, Point3d point)
        {
            return Transform(Geometry.Transform.Rotation(angle, axis, point));
        }

        /// <summary>Reverses the direction (flips the normal and the Y axis).</summary>
        public void Reverse()
        {
            Plane p = Plane;
            p.YAxis = -p.YAxis;
            p.ZAxis = -p.ZAxis;
            Plane = p;
        }

        public bool IsInPlane(Plane plane, double tolerance)
        {
            // The farthest points of the circle from a plane lie where the circle's in-plane direction is
            // closest to the plane's normal.
            Vector3d n = plane.ZAxis;
            double a = n * Plane.XAxis, b = n * Plane.YAxis;
            double dc = Math.Abs(plane.DistanceTo(Center));
            return dc + Math.Abs(Radius) * Math.Sqrt(a * a + b * b) <= tolerance;
        }

        public bool EpsilonEquals(Circle other, double epsilon)
        {
            return RhinoMath.EpsilonEquals(Radius, other.Radius, epsilon) && Plane.EpsilonEquals(other.Plane, epsilon);
        }

        public bool Equals(Circle other) => Plane == other.Plane && Radius == other.Radius;
        public override bool Equals(object obj) => obj is Circle other && Equals(other);
        public override int GetHashCode() => Plane.GetHashCode() ^ Radius.GetHashCode();

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Center={0} Radius={1}", Center, Radius);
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
