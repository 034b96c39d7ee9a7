// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Quaternion, a + b i + c j + d k; unit quaternions are rotations.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Quaternion : IEquatable<Quaternion>
    {
        public Quaternion(double a, double b, double c, double d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        /// <summary>Real (scalar) part.</summary>
        public double A { get; set; }
        /// <summary>Coefficient of i.</summary>
        public double B { get; set; }
        /// <summary>Coefficient of j.</summary>
        public double C { get; set; }
        /// <summary>Coefficient of k.</summary>
        public double D { get; set; }

        public static Quaternion Zero => new Quaternion(0, 0, 0, 0);
        public static Quaternion Identity => new Quaternion(1, 0, 0, 0);
        public static Quaternion I => new Quaternion(0, 1, 0, 0);
        public static Quaternion J => new Quaternion(0, 0, 1, 0);
        public static Quaternion K => new Quaternion(0, 0, 0, 1);

        public double Scalar => A;
        public Vector3d Vector => new Vector3d(B, C, D);

        public bool IsValid => RhinoMath.IsValidDouble(A) && RhinoMath.IsValidDouble(B) && RhinoMath.IsValidDouble(C) && RhinoMath.IsValidDouble(D);
        public bool IsZero => A == 0.0 && B == 0.0 && C == 0.0 && D == 0.0;
        public double LengthSquared => A * A + B * B + C * C + D * D;
        public double Length => Math.Sqrt(LengthSquared);

        public Quaternion Conjugate => new Quaternion(A, -B, -C, -D);

        /// <summary>Multiplicative inverse (Zero for the zero quaternion).</summary>
        public Quaternion Inverse
        {
            get
            {
                double n = LengthSquared;
                return n > 0.0 ? new Quaternion(A / n, -B / n, -C / n, -D / n) : Zero;
            }
        }

        /// <summary>Scales to length 1; false (unchanged) for the zero quaternion.</summary>
        public bool Unitize()
        {
            double length = Length;
            if (!IsValid || !(length > 0.0))
            {
                return false;
            }
            A /= length;
            B /= length;
            C /= length;
            D /= length;
            return true;
        }

        /// <summary>Unit quaternion of a rotation by angle (radians, right-hand rule) about an axis.</summary>
        public static Quaternion Rotation(double angle, Vector3d axisOfRotation)
        {
            Vector3d axis = axisOfRotation;
            if (!axis.Unitize())
            {
                return Identity;
            }
            double s = Math.Sin(0.5 * angle);
            return new Quaternion(Math.Cos(0.5 * angle), s * axis.X, s * axis.Y, s * axis.Z);
        }

        /// <summary>The rotation that turns plane0's axes into plane1's axes (origins are ignored).</summary>
        public static Quaternion Rotation(Plane plane0, Plane plane1)
        {
            // R = F1 F0^T, with the frames' axes as columns.
            var r = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    r[i, j] = plane1.XAxis[i] * plane0.XAxis[j] + plane1.YAxis[i] * plane0.YAxis[j] + plane1.ZAxis[i] * plane0.ZAxis[j];
                }
            }
            return FromRotationMatrix(r);
        }

        /// <summary>Rotation angle (radians, in [0, 2pi)) and unit axis; the identity gives angle 0 about Z.</summary>
        public bool GetRotation(out double angle, out Vector3d axis)
        {
            Quaternion q = this;
            if (!q.Unitize())
            {
                angle = 0.0;
                axis = Vector3d.Unset;
                return false;
            }
            double s = Math.Sqrt(q.B * q.B + q.C * q.C + q.D * q.D);
            if (s <= 0.0)
            {
                angle = 0.0;
                axis = Vector3d.ZAxis;
                return true;
            }
            angle = 2.0 * Math.Atan2(s, q.A);
            axis = new Vector3d(q.B / s, q.C / s, q.D / s);
            return true;
        }

        /// <summary>The world XY frame rotated by this quaternion (origin at the world origin).</summary>
        public bool GetRotation(out Plane plane)
        {
            if (!GetRotationMatrix(out double[,] m))
            {
                plane = Plane.Unset;
                return false;
            }
            plane = Plane.WorldXY;
            plane.XAxis = new Vector3d(m[0, 0], m[1, 0], m[2, 0]);
            plane.YAxis = new Vector3d(m[0, 1], m[1, 1], m[2, 1]);
            plane.ZAxis = new Vector3d(m[0, 2], m[1, 2], m[2, 2]);
            return true;
        }

        public bool GetRotation(out Transform xform)
        {
            xform = Transform.Identity;
            if (!GetRotationMatrix(out double[,] m))
            {
                return false;
            }
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    xform[i, j] = m[i, j];
                }
            }
            return true;
        }

        /// <summary>The vector rotated by this (unitized) quaternion.</summary>
        public Vector3d Rotate(Vector3d v)
        {
            return GetRotation(out Transform xform) ? xform * v : v;
        }

        public static Quaternion operator +(Quaternion p, Quaternion q) => new Quaternion(p.A + q.A, p.B + q.B, p.C + q.C, p.D + q.D);
        public static Quaternion operator -(Quaternion p, Quaternion q) => new Quaternion(p.A - q.A, p.B - q.B, p.C - q.C, p.D - q.D);
        public static Quaternion operator *(Quaternion q, double x) => new Quaternion(q.A * x, q.B * x, q.C * x, q.D * x);
        public static Quaternion operator *(double x, Quaternion q) => q * x;

        /// <summary>Hamilton product (p q applies q first, then p).</summary>
        public static Quaternion operator *(Quaternion p, Quaternion q)
        {
            return new Quaternion(
                p.A * q.A - p.B * q.B - p.C * q.C - p.D * q.D,
                p.A * q.B + p.B * q.A + p.C * q.D - p.D * q.C,
                p.A * q.C - p.B * q.D + p.C * q.A + p.D * q.B,
                p.A * q.D + p.B * q.C - p.C * q.B + p.D * q.A);
        }

        public static bool operator ==(Quaternion p, Quaternion q) => p.A == q.A && p.B == q.B && p.C == q.C && p.D == q.D;
        public static bool operator !=(Quaternion p, Quaternion q) => !(p == q);

        public bool EpsilonEquals(Quaternion other, double epsilon)
        {
            return RhinoMath.EpsilonEquals(A, other.A, epsilon) && RhinoMath.EpsilonEquals(B, other.B, epsilon)
                && RhinoMath.EpsilonEquals(C, other.C, epsilon) && RhinoMath.EpsilonEquals(D, other.D, epsilon);
        }

        public bool Equals(Quaternion other) => this == other;
        public override bool Equals(object obj) => obj is Quaternion other && this == other;
        public override int GetHashCode() => A.GetHashCode() ^ (B.GetHashCode() * 31) ^ (C.GetHashCode() * 397) ^ (D.GetHashCode() * 7919);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", A, B, C, D);
        }

        /// <summary>3x3 rotation matrix of the unitized quaternion (columns are the rotated world axes).</summary>
        private bool GetRotationMatrix(out double[,] m)
        {
            m = null;
            Quaternion q = this;
            if (!q.Unitize())
            {
                return false;
            }
            double w = q.A, x = q.B, y = q.C, z = q.D;
            m = new double[3, 3];
            m[0, 0] = 1.0 - 2.0 * (y * y + z * z);
            m[0, 1] = 2.0 * (x * y - w * z);
            m[0, 2] = 2.0 * (x * z + w * y);
            m[1, 0] = 2.0 * (x * y + w * z);
            m[1, 1] = 1.0 - 2.0 * (x * x + z * z);
            m[1, 2] = 2.0 * (y * z - w * x);
            m[2, 0] = 2.0 * (x * z - w * y);
            m[2, 1] = 2.0 * (y * z + w * x);
            m[2, 2] = 1.0 - 2.0 * (x * x + y * y);
            return true;
        }

        /// <summary>Unit quaternion of a rotation matrix (branch on the largest of trace and diagonal for accuracy).</summary>
        private static Quaternion FromRotationMatrix(double[,] m)
        {
            double trace = m[0, 0] + m[1, 1] + m[2, 2];
            Quaternion q;
            if (trace > 0.0)
            {
                double s = 2.0 * Math.Sqrt(1.0 + trace);
                q = new Quaternion(0.25 * s, (m[2, 1] - m[1, 2]) / s, (m[0, 2] - m[2, 0]) / s, (m[1, 0] - m[0, 1]) / s);
            }
            else if (m[0, 0] > m[1, 1] && m[0, 0] > m[2, 2])
            {
                double s = 2.0 * Math.Sqrt(1.0 + m[0, 0] - m[1, 1] - m[2, 2]);
                q = new Quaternion((m[2, 1] - m[1, 2]) / s, 0.25 * s, (m[0, 1] + m[1, 0]) / s, (m[0, 2] + m[2, 0]) / s);
            }
            else if (m[1, 1] > m[2, 2])
            {
                double s = 2.0 * Math.Sqrt(1.0 + m[1, 1] - m[0, 0] - m[2, 2]);
                q = new Quaternion((m[0, 2] - m[2, 0]) / s, (m[0, 1] + m[1, 0]) / s, 0.25 * s, (m[1, 2] + m[2, 1]) / s);
            }
            else
            {
                double s = 2.0 * Math.Sqrt(1.0 + m[2, 2] - m[0, 0] - m[1, 1]);
                q = new Quaternion((m[1, 0] - m[0, 1]) / s, (m[0, 2] + m[2, 0]) / s, (m[1, 2] + m[2, 1]) / s, 0.25 * s);
            }
            q.Unitize();
            return q;
        }
    }
}
