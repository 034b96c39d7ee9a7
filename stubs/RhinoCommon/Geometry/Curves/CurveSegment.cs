// Stand-in for RhinoCommon (Rhino's SDK): internal exact line / circular-arc piece that every stand-in curve is made of.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>
    /// One line or circular-arc piece of a curve, carrying the curve parameters [T0, T1] it covers.
    /// The curve parameter maps linearly to the fraction s in [0, 1] along the piece, which is also
    /// the fraction of its length (lines by distance, arcs by angle).
    /// An arc is Center + Radius (cos a XAxis + sin a YAxis) for a in [A0, A1], A0 &lt; A1, travelled
    /// with increasing a, i.e. counter-clockwise about Normal = XAxis x YAxis.
    /// </summary>
    internal sealed class CurveSegment
    {
        public readonly bool IsArc;
        public readonly Point3d From;
        public readonly Point3d To;
        public readonly Point3d Center;
        public readonly Vector3d XAxis;
        public readonly Vector3d YAxis;
        public readonly double Radius;
        public readonly double A0;
        public readonly double A1;
        public readonly double T0;
        public readonly double T1;

        private CurveSegment(bool isArc, Point3d from, Point3d to, Point3d center, Vector3d x, Vector3d y,
            double radius, double a0, double a1, double t0, double t1)
        {
            IsArc = isArc;
            From = from;
            To = to;
            Center = center;
            XAxis = x;
            YAxis = y;
            Radius = radius;
            A0 = a0;
            A1 = a1;
            T0 = t0;
            T1 = t1;
        }

        public static CurveSegment Line(Point3d from, Point3d to, double t0, double t1)
        {
            return new CurveSegment(false, from, to, Point3d.Origin, Vector3d.Zero, Vector3d.Zero, 0, 0, 0, t0, t1);
        }

        /// <summary>x and y must be orthonormal; a0 &lt; a1.</summary>
        public static CurveSegment Arc(Point3d center, Vector3d x, Vector3d y, double radius, double a0, double a1, double t0, double t1)
        {
            Point3d from = center + radius * (Math.Cos(a0) * x + Math.Sin(a0) * y);
            // A full circle ends exactly where it starts.
            Point3d to = Math.Abs(a1 - a0 - 2.0 * Math.PI) <= 1e-12 ? from : center + radius * (Math.Cos(a1) * x + Math.Sin(a1) * y);
            return new CurveSegment(true, from, to, center, x, y, radius, a0, a1, t0, t1);
        }

        public Vector3d Normal => IsArc ? Vector3d.CrossProduct(XAxis, YAxis) : Vector3d.Zero;
        public double Sweep => A1 - A0;
        public double Length => IsArc ? Radius * (A1 - A0) : From.DistanceTo(To);
        public bool IsFullCircle => IsArc && A1 - A0 >= 2.0 * Math.PI - 1e-12;

        public double FractionAt(double t)
        {
            return T1 == T0 ? 0.0 : (t - T0) / (T1 - T0);
        }

        public double ParameterAt(double s)
        {
            return T0 + s * (T1 - T0);
        }

        public double AngleAt(double s)
        {
            return A0 + s * (A1 - A0);
        }

        public Point3d PointAt(double s)
        {
            if (!IsArc)
            {
                if (s == 0.0) return From;
                if (s == 1.0) return To;
                return From + s * (To - From);
            }
            if (s == 0.0) return From;
            if (s == 1.0) return To;
            double a = AngleAt(s);
            return Center + Radius * (Math.Cos(a) * XAxis + Math.Sin(a) * YAxis);
        }

        /// <summary>Unit tangent (zero for a degenerate piece).</summary>
        public Vector3d TangentAt(double s)
        {
            Vector3d v;
            if (IsArc)
            {
                double a = AngleAt(s);
                v = -Math.Sin(a) * XAxis + Math.Cos(a) * YAxis;
            }
            else
            {
                v = To - From;
            }
            v.Unitize();
            return v;
        }

        /// <summary>The same geometry with other curve parameters.</summary>
        public CurveSegment WithParameters(double t0, double t1)
        {
            return new CurveSegment(IsArc, From, To, Center, XAxis, YAxis, Radius, A0, A1, t0, t1);
        }

        /// <summary>The piece between fractions s0 &lt; s1, with curve parameters t0, t1.</summary>
        public CurveSegment Sub(double s0, double s1, double t0, double t1)
        {
            if (IsArc)
            {
                return Arc(Center, XAxis, YAxis, Radius, AngleAt(s0), AngleAt(s1), t0, t1);
            }
            return Line(PointAt(s0), PointAt(s1), t0, t1);
        }

        /// <summary>The piece travelled backwards, with curve parameters t0, t1.</summary>
        public CurveSegment Reversed(double t0, double t1)
        {
            if (IsArc)
            {
                return Arc(Center, XAxis, -YAxis, Radius, -A1, -A0, t0, t1);
            }
            return Line(To, From, t0, t1);
        }

        /// <summary>Fraction of the point of this piece closest to p.</summary>
        public double ClosestFraction(Point3d p)
        {
            if (!IsArc)
            {
                Vector3d d = To - From;
                double len2 = d.SquareLength;
                if (len2 == 0.0) return 0.0;
                double s = ((p - From) * d) / len2;
                return s < 0.0 ? 0.0 : (s > 1.0 ? 1.0 : s);
            }
            Vector3d v = p - Center;
            double x = v * XAxis, y = v * YAxis;
            if (x * x + y * y <= 1e-24 * (1.0 + Radius * Radius)) return 0.0;
            double a = NormalizeAngle(Math.Atan2(y, x), A0);
            if (a <= A1) return (a - A0) / (A1 - A0);
            // Outside the arc's angles: the nearer end point wins.
            return p.DistanceToSquared(From) <= p.DistanceToSquared(To) ? 0.0 : 1.0;
        }

        public void AddToBox(ref Point3d min, ref Point3d max)
        {
            Grow(ref min, ref max, From);
            Grow(ref min, ref max, To);
            if (!IsArc) return;
            for (int k = 0; k < 3; k++)
            {
                // Extremes of coordinate k: where d/da (cos a X_k + sin a Y_k) = 0.
                double a = Math.Atan2(YAxis[k], XAxis[k]);
                for (int j = 0; j < 2; j++)
                {
                    double b = NormalizeAngle(a + j * Math.PI, A0);
                    if (b <= A1)
                    {
                        Grow(ref min, ref max, Center + Radius * (Math.Cos(b) * XAxis + Math.Sin(b) * YAxis));
                    }
                }
            }
        }

        public static void Grow(ref Point3d min, ref Point3d max, Point3d p)
        {
            min = new Point3d(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z));
            max = new Point3d(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z));
        }

        /// <summary>
        /// The piece under a transformation. Arcs stay arcs only under transformations that are
        /// similarities in the arc's plane (rigid motions, uniform scales, mirrors); otherwise false.
        /// </summary>
        public bool Transformed(Transform xform, out CurveSegment result)
        {
            if (!IsArc)
            {
                Point3d a = From, b = To;
                a.Transform(xform);
                b.Transform(xform);
                result = Line(a, b, T0, T1);
                return true;
            }
            Point3d c = Center;
            c.Transform(xform);
            Point3d px = Center + Radius * XAxis;
            Point3d py = Center + Radius * YAxis;
            px.Transform(xform);
            py.Transform(xform);
            Vector3d x = px - c, y = py - c;
            double rx = x.Length, ry = y.Length;
            if (rx <= 0.0 || Math.Abs(rx - ry) > 1e-9 * rx || Math.Abs(x * y) > 1e-9 * rx * ry)
            {
                result = null;
                return false;
            }
            result = Arc(c, x / rx, y / ry, rx, A0, A1, T0, T1);
            return true;
        }

        /// <summary>The piece moved rigidly into the coordinates of a plane (u, v, w as x, y, z).</summary>
        public CurveSegment ToPlane(Plane plane)
        {
            if (!IsArc)
            {
                return Line(ToPlane(plane, From), ToPlane(plane, To), T0, T1);
            }
            return Arc(ToPlane(plane, Center), ToPlane(plane, XAxis), ToPlane(plane, YAxis), Radius, A0, A1, T0, T1);
        }

        /// <summary>The piece moved back from plane coordinates to world coordinates.</summary>
        public CurveSegment FromPlane(Plane plane)
        {
            if (!IsArc)
            {
                return Line(FromPlane(plane, From), FromPlane(plane, To), T0, T1);
            }
            return Arc(FromPlane(plane, Center), FromPlane(plane, XAxis), FromPlane(plane, YAxis), Radius, A0, A1, T0, T1);
        }

        public static Point3d ToPlane(Plane plane, Point3d p)
        {
            Vector3d v = p - plane.Origin;
            return new Point3d(v * plane.XAxis, v * plane.YAxis, v * plane.ZAxis);
        }

        public static Vector3d ToPlane(Plane plane, Vector3d v)
        {
            return new Vector3d(v * plane.XAxis, v * plane.YAxis, v * plane.ZAxis);
        }

        public static Point3d FromPlane(Plane plane, Point3d p)
        {
            return plane.Origin + p.X * plane.XAxis + p.Y * plane.YAxis + p.Z * plane.ZAxis;
        }

        public static Vector3d FromPlane(Plane plane, Vector3d v)
        {
            return v.X * plane.XAxis + v.Y * plane.YAxis + v.Z * plane.ZAxis;
        }

        /// <summary>The angle a + 2 pi k that lies in [start, start + 2 pi).</summary>
        public static double NormalizeAngle(double a, double start)
        {
            double twoPi = 2.0 * Math.PI;
            double r = a - start;
            r -= Math.Floor(r / twoPi) * twoPi;
            if (r >= twoPi) r -= twoPi;
            return start + r;
        }

        /// <summary>Arc through three points (start, interior, end), or null when they are collinear.</summary>
        public static CurveSegment ArcThrough(Point3d a, Point3d m, Point3d b, double t0, double t1)
        {
            Vector3d u = m - a, w = b - a;
            Vector3d n = Vector3d.CrossProduct(u, w);
            double n2 = n.SquareLength;
            if (n2 <= 1e-24 * u.SquareLength * w.SquareLength || n2 == 0.0) return null;
            // Circumcentre of the triangle a, m, b.
            Vector3d toCenter = (u.SquareLength * Vector3d.CrossProduct(w, n) + w.SquareLength * Vector3d.CrossProduct(n, u)) / (2.0 * n2);
            Point3d c = a + toCenter;
            double r = toCenter.Length;
            Vector3d normal = n / Math.Sqrt(n2);
            Vector3d x = (a - c) / r;
            Vector3d y = Vector3d.CrossProduct(normal, x);
            double angleB = Math.Atan2((b - c) * y, (b - c) * x);
            if (angleB <= 0.0) angleB += 2.0 * Math.PI;
            return Arc(c, x, y, r, 0.0, angleB, t0, t1);
        }

        /// <summary>Total length of a list of pieces.</summary>
        public static double TotalLength(List<CurveSegment> segs)
        {
            double sum = 0.0;
            foreach (CurveSegment s in segs) sum += s.Length;
            return sum;
        }
    }
}
