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

        /// <summary>Plane from the equation ax + by + cz + d = 0.</summary>
        public Plane(double a, double b, double c, double d)
        {
            Vector3d n = new Vector3d(a, b, c);
            double length = n.Length;
            Point3d origin = length > 0.0 ? Point3d.Origin - (d / (length * length)) * n : Point3d.Unset;
            this = new Plane(origin, n);
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }

        public double OriginX
        {
            get => Origin.X;
            set => Origin = new Point3d(value, Origin.Y, Origin.Z);
        }

        public double OriginY
        {
            get => Origin.Y;
            set => Origin = new Point3d(Origin.X, value, Origin.Z);
        }

        public double OriginZ
        {
            get => Origin.Z;
            set => Origin = new Point3d(Origin.X, Origin.Y, value);
        }

        public Vector3d Normal => ZAxis;

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis);
        public static Plane WorldYZ => new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis, Vector3d.XAxis);
        public static Plane WorldZX => new Plane(Point3d.Origin, Vector3d.ZAxis, Vector3d.XAxis, Vector3d.YAxis);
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

        public Point3d PointAt(double u, double v, double w)
        {
            return Origin + u * XAxis + v * YAxis + w * ZAxis;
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

        /// <summary>The plane value of a point: its signed distance along the normal.</summary>
        public double ValueAt(Point3d p)
        {
            return DistanceTo(p);
        }

        /// <summary>Coefficients a, b, c, d of ax + by + cz + d = 0.</summary>
        public double[] GetPlaneEquation()
        {
            return new[] { ZAxis.X, ZAxis.Y, ZAxis.Z, -(ZAxis.X * Origin.X + ZAxis.Y * Origin.Y + ZAxis.Z * Origin.Z) };
        }

        /// <summary>Plane coordinates (x, y, z) of a world point.</summary>
        public bool RemapToPlaneSpace(Point3d ptSample, out Point3d ptPlane)
        {
            Vector3d v = ptSample - Origin;
            ptPlane = new Point3d(v * XAxis, v * YAxis, v * ZAxis);
            return true;
        }

        /// <summary>Swaps the X and Y axes and reverses the normal.</summary>
        public void Flip()
        {
            Vector3d x = XAxis;
            XAxis = YAxis;
            YAxis = x;
            ZAxis = -ZAxis;
        }

        /// <summary>Transforms the origin and the axis end points, then rebuilds an orthonormal frame.</summary>
        public bool Transform(Transform xform)
        {
            if (!IsValid)
            {
                return false;
            }
            Point3d o = xform * Origin;
            Vector3d x = xform * (Origin + XAxis) - o;
            Vector3d y = xform * (Origin + YAxis) - o;
            Plane result = new Plane(o, x, y);
            if (!result.IsValid)
            {
                return false;
            }
            this = result;
            return true;
        }

        public bool Translate(Vector3d delta)
        {
            if (!delta.IsValid)
            {
                return false;
            }
            Origin += delta;
            return true;
        }

        /// <summary>Rotates the axes about an axis through the origin.</summary>
        public bool Rotate(double angle, Vector3d axis)
        {
            return Rotate(angle, axis, Origin);
        }

        public bool Rotate(double angle, Vector3d axis, Point3d centerOfRotation)
        {
            if (!axis.IsValid || axis.IsZero)
            {
                return false;
            }
            return Transform(Geometry.Transform.Rotation(angle, axis, centerOfRotation));
        }

        public bool EpsilonEquals(Plane other, double epsilon)
        {
            return Origin.EpsilonEquals(other.Origin, epsilon)
                && XAxis.EpsilonEquals(other.XAxis, epsilon)
                && YAxis.EpsilonEquals(other.YAxis, epsilon)
                && ZAxis.EpsilonEquals(other.ZAxis, epsilon);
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
