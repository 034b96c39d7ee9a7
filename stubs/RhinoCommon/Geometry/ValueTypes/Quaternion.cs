// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Quaternion, a + b i + c j + d k; unit quaternions are rotations.
using System;

namespace Rhino.Geometry
{
    public struct Quaternion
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

        public bool IsValid => RhinoMath.IsValidDouble(A) && RhinoMath.IsValidDouble(B) && RhinoMath.IsValidDouble(C) && RhinoMath.IsValidDouble(D);
        public double LengthSquared => A * A + B * B + C * C + D * D;
        public double Length => Math.Sqrt(LengthSquared);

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
    }
}
