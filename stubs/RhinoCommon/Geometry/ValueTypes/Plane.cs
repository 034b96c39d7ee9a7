// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Plane, an origin with an orthonormal, right-handed frame.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Plane : IEquatable<Plane>
    {
        /// <summary>Plane from an origin and three axes, taken as given.</summary>
        private Plane(Point3d origin, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis)
        {
            Origin = origin;
            XAxis = xAxis;
            YAxis = yAxis;
            ZAxis = zAxis;
        }

        /// <summary>
        /// Plane through an origin with the given normal. The X axis is made perpendicular to the normal with
        /// <see cref="Vector3d.PerpendicularTo"/>, and Y = Z x X.
        /// </summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin;
            Vector3d z = normal;
            if (!z.Unitize())
            {
                XAxis = Vector3d.Unset;
                YAxis = Vector3d.Unset;
                ZAxis = Vector3d.Unset;
                return;
            }
            Vector3d x = Vector3d.Zero;
            x.PerpendicularTo(z);
            x.Unitize();
            Vector3d y = Vector3d.CrossProduct(z, x);
            y.Unitize();
            XAxis = x;
            YAxis = y;
            ZAxis = z;
        }

        /// <summary>
        /// Plane from an origin and two in-plane directions: X is xDirection unitized, Y is yDirection made
        /// perpendicular to X (keeping its side) and unitized, Z = X x Y.
        /// </summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin;
            Vector3d x = xDirection;
            Vector3d y = yDirection;
            bool ok = x.Unitize() && y.IsValid;
            if (ok)
            {
                y = y - Vector3d.Multiply(y, x) * x;
                // yDirection parallel to xDirection leaves (almost) nothing.
                ok = y.Length > RhinoMath.SqrtEpsilon * yDirection.Length && y.Unitize();
            }
            if (!ok)
            {
                XAxis = Vector3d.Unset;
                YAxis = Vector3d.Unset;
                ZAxis = Vector3d.Unset;
                return;
            }
            Vector3d z = Vector3d.CrossProduct(x, y);
            z.Unitize();
            XAxis = x;
            YAxis = y;
            ZAxis = z;
        }

        /// <summary>Plane through three points: origin, a point on the X axis and a point on the positive Y side.</summary>
        public Plane(Point3d origin, Point3d xPoint, Point3d yPoint)
            : this(origin, xPoint - origin, yPoint - origin)
        {
        }

        public Point3d Origin { get; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }

        public double OriginX => Origin.X;

        public double OriginY => Origin.Y;

        public double OriginZ => Origin.Z;

        public Vector3d Normal => ZAxis;

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis);
        public static Plane Unset => new Plane(Point3d.Unset, Vector3d.Unset, Vector3d.Unset, Vector3d.Unset);

        /// <summary>True when the origin is valid and the axes are unit length, mutually perpendicular and right-handed.</summary>
        public bool IsValid
        {
            get
            {
                if (!Origin.IsValid || !XAxis.IsValid || !YAxis.IsValid || !ZAxis.IsValid)
                {
                    return false;
                }
                const double tol = RhinoMath.SqrtEpsilon;
                if (Math.Abs(XAxis.Length - 1.0) > tol || Math.Abs(YAxis.Length - 1.0) > tol || Math.Abs(ZAxis.Length - 1.0) > tol)
                {
                    return false;
                }
                if (Math.Abs(XAxis * YAxis) > tol || Math.Abs(YAxis * ZAxis) > tol || Math.Abs(ZAxis * XAxis) > tol)
                {
                    return false;
                }
                return Vector3d.CrossProduct(XAxis, YAxis) * ZAxis > 0.0;
            }
        }

        public Point3d PointAt(double u, double v)
        {
            return Origin + u * XAxis + v * YAxis;
        }

        /// <summary>The projection of a point onto the plane.</summary>
        public Point3d ClosestPoint(Point3d testPoint)
        {
            ClosestParameter(testPoint, out double s, out double t);
            return PointAt(s, t);
        }

        /// <summary>The plane coordinates (along X and Y) of a point's projection.</summary>
        public bool ClosestParameter(Point3d testPoint, out double s, out double t)
        {
            Vector3d v = testPoint - Origin;
            s = v * XAxis;
            t = v * YAxis;
            return true;
        }

        /// <summary>Signed distance from the plane (positive on the normal's side).</summary>
        public double DistanceTo(Point3d testPoint)
        {
            return (testPoint - Origin) * ZAxis;
        }

        public static bool operator ==(Plane a, Plane b) => a.Origin == b.Origin && a.XAxis == b.XAxis && a.YAxis == b.YAxis && a.ZAxis == b.ZAxis;
        public static bool operator !=(Plane a, Plane b) => !(a == b);

        public bool Equals(Plane other) => this == other;
        public override bool Equals(object obj) => obj is Plane other && this == other;
        public override int GetHashCode() => Origin.GetHashCode() ^ (XAxis.GetHashCode() * 31) ^ (YAxis.GetHashCode() * 397);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Origin={0} XAxis={1}, YAxis={2}, ZAxis={3}", Origin, XAxis, YAxis, ZAxis);
        }
    }
}
