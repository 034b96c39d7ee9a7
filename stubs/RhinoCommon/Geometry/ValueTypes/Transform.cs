// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Transform, a 4x4 matrix acting on column vectors (p' = M p).
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Transform : IEquatable<Transform>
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

        public static Transform Unset
        {
            get
            {
                var t = new Transform();
                for (int r = 0; r < 4; r++)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        t[r, c] = RhinoMath.UnsetValue;
                    }
                }
                return t;
            }
        }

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

        public bool IsIdentity => this == Identity;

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

        /// <summary>Non-uniform scale along the axes of a plane, about its origin.</summary>
        public static Transform Scale(Plane plane, double xScaleFactor, double yScaleFactor, double zScaleFactor)
        {
            var local = Identity;
            local.M00 = xScaleFactor;
            local.M11 = yScaleFactor;
            local.M22 = zScaleFactor;
            return FromFrame(plane) * local * ToFrame(plane);
        }

        /// <summary>Rotation by an angle (radians, right-hand rule) about an axis through a center point.</summary>
        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            return Rotation(Math.Sin(angleRadians), Math.Cos(angleRadians), rotationAxis, rotationCenter);
        }

        /// <summary>Rotation about the world Z axis through a center point.</summary>
        public static Transform Rotation(double angleRadians, Point3d rotationCenter)
        {
            return Rotation(angleRadians, Vector3d.ZAxis, rotationCenter);
        }

        public static Transform Rotation(double sinAngle, double cosAngle, Vector3d rotationAxis, Point3d rotationCenter)
        {
            Vector3d a = rotationAxis;
            if (!a.Unitize())
            {
                return Identity;
            }
            double s = sinAngle, c = cosAngle, k = 1.0 - c;
            double x = a.X, y = a.Y, z = a.Z;
            var t = Identity;
            t.M00 = c + x * x * k;
            t.M01 = x * y * k - z * s;
            t.M02 = x * z * k + y * s;
            t.M10 = y * x * k + z * s;
            t.M11 = c + y * y * k;
            t.M12 = y * z * k - x * s;
            t.M20 = z * x * k - y * s;
            t.M21 = z * y * k + x * s;
            t.M22 = c + z * z * k;
            // Keep the center fixed: translation = center - R center.
            t.M03 = rotationCenter.X - (t.M00 * rotationCenter.X + t.M01 * rotationCenter.Y + t.M02 * rotationCenter.Z);
            t.M13 = rotationCenter.Y - (t.M10 * rotationCenter.X + t.M11 * rotationCenter.Y + t.M12 * rotationCenter.Z);
            t.M23 = rotationCenter.Z - (t.M20 * rotationCenter.X + t.M21 * rotationCenter.Y + t.M22 * rotationCenter.Z);
            return t;
        }

        /// <summary>The rotation about center that turns startDirection into endDirection (the shortest way).</summary>
        public static Transform Rotation(Vector3d startDirection, Vector3d endDirection, Point3d rotationCenter)
        {
            Vector3d a = startDirection, b = endDirection;
            if (!a.Unitize() || !b.Unitize())
            {
                return Identity;
            }
            Vector3d axis = Vector3d.CrossProduct(a, b);
            double sin = axis.Length;
            double cos = a * b;
            if (sin <= RhinoMath.ZeroTolerance)
            {
                if (cos > 0.0)
                {
                    return Identity;
                }
                axis.PerpendicularTo(a);
                return Rotation(0.0, -1.0, axis, rotationCenter);
            }
            return Rotation(sin, cos, axis, rotationCenter);
        }

        /// <summary>Maps plane0 onto plane1: a point with coordinates (u, v, w) in plane0 goes to the point with the same coordinates in plane1.</summary>
        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            return FromFrame(plane1) * ToFrame(plane0);
        }

        /// <summary>
        /// Change of basis: maps the coordinates of a point in plane0 to its coordinates in plane1
        /// (ChangeBasis(Plane.WorldXY, plane) turns world coordinates into plane coordinates).
        /// </summary>
        public static Transform ChangeBasis(Plane plane0, Plane plane1)
        {
            return ToFrame(plane1) * FromFrame(plane0);
        }

        /// <summary>Reflection in a plane.</summary>
        public static Transform Mirror(Plane mirrorPlane)
        {
            return Mirror(mirrorPlane.Origin, mirrorPlane.ZAxis);
        }

        public static Transform Mirror(Point3d pointOnMirrorPlane, Vector3d normalToMirrorPlane)
        {
            Vector3d n = normalToMirrorPlane;
            if (!n.Unitize())
            {
                return Identity;
            }
            double d = (Vector3d)pointOnMirrorPlane * n;
            var t = Identity;
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++)
                {
                    t[r, c] = (r == c ? 1.0 : 0.0) - 2.0 * n[r] * n[c];
                }
                t[r, 3] = 2.0 * d * n[r];
            }
            return t;
        }

        /// <summary>Orthogonal projection onto a plane.</summary>
        public static Transform PlanarProjection(Plane plane)
        {
            Vector3d n = plane.ZAxis;
            double d = (Vector3d)plane.Origin * n;
            var t = Identity;
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++)
                {
                    t[r, c] = (r == c ? 1.0 : 0.0) - n[r] * n[c];
                }
                t[r, 3] = d * n[r];
            }
            return t;
        }

        public static Transform Multiply(Transform a, Transform b)
        {
            return a * b;
        }

        public Transform Transpose()
        {
            var t = new Transform();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    t[r, c] = this[c, r];
                }
            }
            return t;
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

        /// <summary>Transforms a vector by the upper 3x3 part (translation does not apply to vectors).</summary>
        public static Vector3d operator *(Transform m, Vector3d v)
        {
            return new Vector3d(
                m.M00 * v.X + m.M01 * v.Y + m.M02 * v.Z,
                m.M10 * v.X + m.M11 * v.Y + m.M12 * v.Z,
                m.M20 * v.X + m.M21 * v.Y + m.M22 * v.Z);
        }

        public static bool operator ==(Transform a, Transform b)
        {
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    if (a[r, c] != b[r, c])
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static bool operator !=(Transform a, Transform b) => !(a == b);

        public bool Equals(Transform other) => this == other;
        public override bool Equals(object obj) => obj is Transform other && this == other;

        public override int GetHashCode()
        {
            int h = 17;
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    h = h * 31 + this[r, c].GetHashCode();
                }
            }
            return h;
        }

        public override string ToString()
        {
            var rows = new string[4];
            for (int r = 0; r < 4; r++)
            {
                rows[r] = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", this[r, 0], this[r, 1], this[r, 2], this[r, 3]);
            }
            return string.Join("\n", rows);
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
