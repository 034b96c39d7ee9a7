// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Point2d and Vector2d, locations and directions in a 2-D parameter space.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Point2d : IEquatable<Point2d>
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Point2d(Point3d point)
        {
            X = point.X;
            Y = point.Y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public static Point2d Origin => new Point2d(0, 0);
        public static Point2d Unset => new Point2d(RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y);

        public double DistanceTo(Point2d other)
        {
            double dx = other.X - X, dy = other.Y - Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static Point2d operator +(Point2d point, Vector2d vector) => new Point2d(point.X + vector.X, point.Y + vector.Y);
        public static Point2d operator -(Point2d point, Vector2d vector) => new Point2d(point.X - vector.X, point.Y - vector.Y);
        public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static Point2d operator *(Point2d point, double t) => new Point2d(point.X * t, point.Y * t);
        public static bool operator ==(Point2d a, Point2d b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point2d a, Point2d b) => !(a == b);

        public bool Equals(Point2d other) => this == other;
        public override bool Equals(object obj) => obj is Point2d other && this == other;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
        }
    }

    public struct Vector2d : IEquatable<Vector2d>
    {
        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public static Vector2d Zero => new Vector2d(0, 0);
        public static Vector2d Unset => new Vector2d(RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y);
        public double Length => Math.Sqrt(X * X + Y * Y);

        public bool Unitize()
        {
            double length = Length;
            if (!IsValid || length <= 0.0)
            {
                return false;
            }
            X /= length;
            Y /= length;
            return true;
        }

        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.X + b.X, a.Y + b.Y);
        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static Vector2d operator -(Vector2d v) => new Vector2d(-v.X, -v.Y);
        public static Vector2d operator *(Vector2d v, double t) => new Vector2d(v.X * t, v.Y * t);
        public static Vector2d operator *(double t, Vector2d v) => new Vector2d(v.X * t, v.Y * t);
        /// <summary>Dot product.</summary>
        public static double operator *(Vector2d a, Vector2d b) => a.X * b.X + a.Y * b.Y;
        public static bool operator ==(Vector2d a, Vector2d b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Vector2d a, Vector2d b) => !(a == b);

        public bool Equals(Vector2d other) => this == other;
        public override bool Equals(object obj) => obj is Vector2d other && this == other;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
        }
    }
}
