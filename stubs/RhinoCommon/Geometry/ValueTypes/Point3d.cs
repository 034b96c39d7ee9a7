// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Point3d, a location in 3-D space.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Point3d : IEquatable<Point3d>
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Point3d(Vector3d vector)
        {
            X = vector.X;
            Y = vector.Y;
            Z = vector.Z;
        }

        public Point3d(Point3d point)
        {
            X = point.X;
            Y = point.Y;
            Z = point.Z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);

        public double MaximumCoordinate => Math.Max(Math.Abs(X), Math.Max(Math.Abs(Y), Math.Abs(Z)));

        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return X;
                    case 1: return Y;
                    case 2: return Z;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0: X = value; break;
                    case 1: Y = value; break;
                    case 2: Z = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        public double DistanceTo(Point3d other)
        {
            return Math.Sqrt(DistanceToSquared(other));
        }

        public double DistanceToSquared(Point3d other)
        {
            double dx = other.X - X, dy = other.Y - Y, dz = other.Z - Z;
            return dx * dx + dy * dy + dz * dz;
        }

        /// <summary>Applies a 4x4 transformation (with homogeneous division) to this point.</summary>
        public void Transform(Transform xform)
        {
            this = xform * this;
        }

        /// <summary>Sets this point to pA + t (pB - pA).</summary>
        public void Interpolate(Point3d pA, Point3d pB, double t)
        {
            X = pA.X + t * (pB.X - pA.X);
            Y = pA.Y + t * (pB.Y - pA.Y);
            Z = pA.Z + t * (pB.Z - pA.Z);
        }

        public bool EpsilonEquals(Point3d other, double epsilon)
        {
            return RhinoMath.EpsilonEquals(X, other.X, epsilon)
                && RhinoMath.EpsilonEquals(Y, other.Y, epsilon)
                && RhinoMath.EpsilonEquals(Z, other.Z, epsilon);
        }

        public static Point3d operator +(Point3d point, Vector3d vector) => new Point3d(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);
        public static Point3d operator +(Vector3d vector, Point3d point) => new Point3d(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator -(Point3d point, Vector3d vector) => new Point3d(point.X - vector.X, point.Y - vector.Y, point.Z - vector.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator -(Point3d point) => new Point3d(-point.X, -point.Y, -point.Z);
        public static Point3d operator *(Point3d point, double t) => new Point3d(point.X * t, point.Y * t, point.Z * t);
        public static Point3d operator *(double t, Point3d point) => new Point3d(point.X * t, point.Y * t, point.Z * t);
        public static Point3d operator /(Point3d point, double t) => new Point3d(point.X / t, point.Y / t, point.Z / t);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);

        public static explicit operator Vector3d(Point3d point) => new Vector3d(point.X, point.Y, point.Z);

        public static Point3d Add(Point3d point, Vector3d vector) => point + vector;
        public static Vector3d Subtract(Point3d a, Point3d b) => a - b;
        public static Point3d Multiply(Point3d point, double t) => point * t;

        public bool Equals(Point3d other) => this == other;
        public override bool Equals(object obj) => obj is Point3d other && this == other;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
        }
    }
}
