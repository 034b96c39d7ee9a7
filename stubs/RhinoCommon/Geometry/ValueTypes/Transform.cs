// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Transform, a 4x4 matrix acting on column vectors (p' = M p).
using System;

namespace Rhino.Geometry
{
    public struct Transform
    {
        /// <summary>A transform with the given value on the diagonal and zeros elsewhere.</summary>
        public Transform(double diagonalValue)
            : this()
        {
            M00 = diagonalValue;
            M11 = diagonalValue;
            M22 = diagonalValue;
            M33 = diagonalValue;
        }

        public double M00 { get; set; }
        public double M01 { get; set; }
        public double M02 { get; set; }
        public double M03 { get; set; }
        public double M10 { get; set; }
        public double M11 { get; set; }
        public double M12 { get; set; }
        public double M13 { get; set; }
        public double M20 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; }
        public double M23 { get; set; }
        public double M30 { get; set; }
        public double M31 { get; set; }
        public double M32 { get; set; }
        public double M33 { get; set; }

        public double this[int row, int column]
        {
            get
            {
                // The getter checks only the sum row * 4 + column, so [0, 5] reads M11 and [1, -1]
                // reads M03 instead of failing. RhinoCommon, like this stub's setter, throws
                // IndexOutOfRangeException for any row or column outside 0 to 3.
                switch (row * 4 + column)
                {
                    case 0: return M00;
                    case 1: return M01;
                    case 2: return M02;
                    case 3: return M03;
                    case 4: return M10;
                    case 5: return M11;
                    case 6: return M12;
                    case 7: return M13;
                    case 8: return M20;
                    case 9: return M21;
                    case 10: return M22;
                    case 11: return M23;
                    case 12: return M30;
                    case 13: return M31;
                    case 14: return M32;
                    case 15: return M33;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                if (row < 0 || row > 3 || column < 0 || column > 3)
                {
                    throw new IndexOutOfRangeException();
                }
                switch (row * 4 + column)
                {
                    case 0: M00 = value; break;
                    case 1: M01 = value; break;
                    case 2: M02 = value; break;
                    case 3: M03 = value; break;
                    case 4: M10 = value; break;
                    case 5: M11 = value; break;
                    case 6: M12 = value; break;
                    case 7: M13 = value; break;
                    case 8: M20 = value; break;
                    case 9: M21 = value; break;
                    case 10: M22 = value; break;
                    case 11: M23 = value; break;
                    case 12: M30 = value; break;
                    case 13: M31 = value; break;
                    case 14: M32 = value; break;
                    default: M33 = value; break;
                }
            }
        }

        public static Transform Identity => new Transform(1.0);
        public static Transform ZeroTransformation => new Transform(0.0);

        public bool IsValid
        {
            get
            {
                for (int r = 0; r < 4; r++)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        if (!RhinoMath.IsValidDouble(this[r, c]))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        public double Determinant
        {
            get
            {
                double[,] m = ToArray();
                return Determinant4(m);
            }
        }

        public static Transform Translation(Vector3d motion)
        {
            return Translation(motion.X, motion.Y, motion.Z);
        }

        public static Transform Translation(double dx, double dy, double dz)
        {
            var t = Identity;
            t.M03 = dx;
            t.M13 = dy;
            t.M23 = dz;
            return t;
        }

        /// <summary>Uniform scale about an anchor point.</summary>
        public static Transform Scale(Point3d anchor, double scaleFactor)
        {
            var t = Identity;
            t.M00 = scaleFactor;
            t.M11 = scaleFactor;
            t.M22 = scaleFactor;
            t.M03 = anchor.X * (1.0 - scaleFactor);
            t.M13 = anchor.Y * (1.0 - scaleFactor);
            t.M23 = anchor.Z * (1.0 - scaleFactor);
            return t;
        }

        /// <summary>Maps plane0 onto plane1: a point with coordinates (u, v, w) in plane0 goes to the point with the same coordinates in plane1.</summary>
        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            return FromFrame(plane1) * ToFrame(plane0);
        }

        /// <summary>Inverts the matrix by Gauss-Jordan elimination with partial pivoting; false when singular.</summary>
        public bool TryGetInverse(out Transform inverseTransform)
        {
            double[,] a = ToArray();
            double[,] inv = Identity.ToArray();
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < 4; r++)
                {
                    if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col]))
                    {
                        pivot = r;
                    }
                }
                if (Math.Abs(a[pivot, col]) <= 1e-300 || double.IsNaN(a[pivot, col]))
                {
                    inverseTransform = ZeroTransformation;
                    return false;
                }
                if (pivot != col)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        (a[col, c], a[pivot, c]) = (a[pivot, c], a[col, c]);
                        (inv[col, c], inv[pivot, c]) = (inv[pivot, c], inv[col, c]);
                    }
                }
                double p = a[col, col];
                for (int c = 0; c < 4; c++)
                {
                    a[col, c] /= p;
                    inv[col, c] /= p;
                }
                for (int r = 0; r < 4; r++)
                {
                    if (r == col || a[r, col] == 0.0)
                    {
                        continue;
                    }
                    double f = a[r, col];
                    for (int c = 0; c < 4; c++)
                    {
                        a[r, c] -= f * a[col, c];
                        inv[r, c] -= f * inv[col, c];
                    }
                }
            }
            inverseTransform = FromArray(inv);
            return true;
        }

        public static Transform operator *(Transform a, Transform b)
        {
            var t = new Transform();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    t[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
                }
            }
            return t;
        }

        /// <summary>Transforms a point, dividing by the homogeneous coordinate when it is not 1.</summary>
        public static Point3d operator *(Transform m, Point3d p)
        {
            double x = m.M00 * p.X + m.M01 * p.Y + m.M02 * p.Z + m.M03;
            double y = m.M10 * p.X + m.M11 * p.Y + m.M12 * p.Z + m.M13;
            double z = m.M20 * p.X + m.M21 * p.Y + m.M22 * p.Z + m.M23;
            double w = m.M30 * p.X + m.M31 * p.Y + m.M32 * p.Z + m.M33;
            if (w != 0.0 && w != 1.0)
            {
                x /= w;
                y /= w;
                z /= w;
            }
            return new Point3d(x, y, z);
        }

        /// <summary>Local (plane) coordinates to world: columns are the axes, last column the origin.</summary>
        private static Transform FromFrame(Plane plane)
        {
            var t = Identity;
            t.M00 = plane.XAxis.X; t.M01 = plane.YAxis.X; t.M02 = plane.ZAxis.X; t.M03 = plane.Origin.X;
            t.M10 = plane.XAxis.Y; t.M11 = plane.YAxis.Y; t.M12 = plane.ZAxis.Y; t.M13 = plane.Origin.Y;
            t.M20 = plane.XAxis.Z; t.M21 = plane.YAxis.Z; t.M22 = plane.ZAxis.Z; t.M23 = plane.Origin.Z;
            return t;
        }

        /// <summary>World to local (plane) coordinates: the inverse of FromFrame, taken as the inverse matrix so non-orthonormal frames work too.</summary>
        private static Transform ToFrame(Plane plane)
        {
            Transform f = FromFrame(plane);
            return f.TryGetInverse(out Transform inverse) ? inverse : ZeroTransformation;
        }

        private double[,] ToArray()
        {
            var a = new double[4, 4];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    a[r, c] = this[r, c];
                }
            }
            return a;
        }

        private static Transform FromArray(double[,] a)
        {
            var t = new Transform();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    t[r, c] = a[r, c];
                }
            }
            return t;
        }

        private static double Determinant4(double[,] m)
        {
            double det = 0.0;
            for (int c = 0; c < 4; c++)
            {
                det += (c % 2 == 0 ? 1.0 : -1.0) * m[0, c] * Minor3(m, 0, c);
            }
            return det;
        }

        private static double Minor3(double[,] m, int skipRow, int skipCol)
        {
            var s = new double[9];
            int k = 0;
            for (int r = 0; r < 4; r++)
            {
                if (r == skipRow)
                {
                    continue;
                }
                for (int c = 0; c < 4; c++)
                {
                    if (c == skipCol)
                    {
                        continue;
                    }
                    s[k++] = m[r, c];
                }
            }
            return s[0] * (s[4] * s[8] - s[5] * s[7]) - s[1] * (s[3] * s[8] - s[5] * s[6]) + s[2] * (s[3] * s[7] - s[4] * s[6]);
        }
    }
}
