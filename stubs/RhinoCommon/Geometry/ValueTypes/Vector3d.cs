// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Vector3d, a direction and length in 3-D space.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Vector3d : IEquatable<Vector3d>
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);

        /// <summary>True when all three components are exactly zero.</summary>
        public bool IsZero => X == 0.0 && Y == 0.0 && Z == 0.0;

        public double Length
        {
            get
            {
                // Scaled to avoid overflow and underflow.
                double ax = Math.Abs(X), ay = Math.Abs(Y), az = Math.Abs(Z);
                double m = Math.Max(ax, Math.Max(ay, az));
                if (m == 0.0)
                {
                    return 0.0;
                }
                ax /= m;
                ay /= m;
                az /= m;
                return m * Math.Sqrt(ax * ax + ay * ay + az * az);
            }
        }

        public double SquareLength => X * X + Y * Y + Z * Z;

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
        }

        /// <summary>Scales this vector to length 1. Returns false (and leaves it unchanged) for a zero or invalid vector.</summary>
        public bool Unitize()
        {
            if (!IsValid)
            {
                return false;
            }
            double length = Length;
            if (length <= 0.0)
            {
                return false;
            }
            X /= length;
            Y /= length;
            Z /= length;
            return true;
        }

        /// <summary>True when every component is at most tolerance in absolute value.</summary>
        public bool IsTiny(double tolerance)
        {
            return Math.Abs(X) <= tolerance && Math.Abs(Y) <= tolerance && Math.Abs(Z) <= tolerance;
        }

        /// <summary>
        /// Sets this vector to one perpendicular to <paramref name="other"/> (not unitized): the largest
        /// component of other and the next largest are swapped, one of them negated, and the third is zero
        /// (so the perpendicular of +Z is +X, of +X is +Y, of +Y is +Z). Returns false for a zero vector.
        /// </summary>
        public bool PerpendicularTo(Vector3d other)
        {
            double[] v = { other.X, other.Y, other.Z };
            // i: largest magnitude (lowest index wins a tie); j: largest of the other two,
            // a tie going to the index that follows i cyclically.
            int i = 0;
            for (int n = 1; n < 3; n++)
            {
                if (Math.Abs(v[n]) > Math.Abs(v[i]))
                {
                    i = n;
                }
            }
            int j1 = (i + 1) % 3, j2 = (i + 2) % 3;
            int j = Math.Abs(v[j2]) > Math.Abs(v[j1]) ? j2 : j1;
            double[] r = new double[3];
            r[i] = -v[j];
            r[j] = v[i];
            X = r[0];
            Y = r[1];
            Z = r[2];
            return v[i] != 0.0;
        }

        /// <summary>1 when parallel, -1 when anti-parallel, 0 otherwise (or when a vector is zero).</summary>
        public int IsParallelTo(Vector3d other)
        {
            return IsParallelTo(other, RhinoMath.DefaultAngleTolerance);
        }

        public int IsParallelTo(Vector3d other, double angleTolerance)
        {
            double la = Length, lb = other.Length;
            if (la <= 0.0 || lb <= 0.0 || !IsValid || !other.IsValid)
            {
                return 0;
            }
            double cos = (X * other.X + Y * other.Y + Z * other.Z) / (la * lb);
            double limit = Math.Cos(angleTolerance);
            if (cos >= limit)
            {
                return 1;
            }
            if (cos <= -limit)
            {
                return -1;
            }
            return 0;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>Dot product.</summary>
        public static double Multiply(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        /// <summary>Angle between two vectors in [0, pi]; UnsetValue when a vector is zero.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            if (!a.Unitize() || !b.Unitize())
            {
                return RhinoMath.UnsetValue;
            }
            double dot = Multiply(a, b);
            if (dot > 1.0)
            {
                dot = 1.0;
            }
            else if (dot < -1.0)
            {
                dot = -1.0;
            }
            return Math.Acos(dot);
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d vector) => new Vector3d(-vector.X, -vector.Y, -vector.Z);
        public static Vector3d operator *(Vector3d vector, double t) => new Vector3d(vector.X * t, vector.Y * t, vector.Z * t);
        public static Vector3d operator *(double t, Vector3d vector) => new Vector3d(vector.X * t, vector.Y * t, vector.Z * t);
        /// <summary>Dot product.</summary>
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3d operator /(Vector3d vector, double t) => new Vector3d(vector.X / t, vector.Y / t, vector.Z / t);
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);

        public static explicit operator Point3d(Vector3d vector) => new Point3d(vector.X, vector.Y, vector.Z);

        public bool Equals(Vector3d other) => this == other;
        public override bool Equals(object obj) => obj is Vector3d other && this == other;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
        }
    }
}
