// Stand-in for RhinoCommon (Rhino's SDK): internal 3D line/arc segment used for Brep edges (not a Rhino type).
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>
    /// A straight line or a circular arc in 3D, parameterised over [0,1]. Arcs run from
    /// Center + Radius*X through Center + Radius*(cos a*X + sin a*Y), a in [0, Sweep], Sweep in (0, 2pi].
    /// </summary>
    internal sealed class Seg3
    {
        public bool IsArc;
        public Point3d P0, P1;
        public Point3d Center;
        public Vector3d X, Y;
        public double Radius, Sweep;

        public static Seg3 Line(Point3d a, Point3d b)
        {
            return new Seg3 { P0 = a, P1 = b };
        }

        /// <summary>An arc from angle 0 to sweep in the frame (center, x, y); x and y must be orthonormal.</summary>
        public static Seg3 Arc(Point3d center, Vector3d x, Vector3d y, double radius, double sweep)
        {
            var s = new Seg3 { IsArc = true, Center = center, X = x, Y = y, Radius = radius, Sweep = sweep };
            s.P0 = s.PointAt(0.0);
            s.P1 = s.PointAt(1.0);
            return s;
        }

        public Vector3d Normal => Vector3d.CrossProduct(X, Y);

        public bool IsClosed => IsArc && Sweep >= 2.0 * Math.PI - 1e-9;

        public double Length => IsArc ? Radius * Sweep : P0.DistanceTo(P1);

        public Point3d PointAt(double t)
        {
            if (!IsArc)
            {
                return P0 + (P1 - P0) * t;
            }
            double a = t * Sweep;
            return Center + X * (Radius * Math.Cos(a)) + Y * (Radius * Math.Sin(a));
        }

        /// <summary>Unit tangent in the direction of increasing parameter.</summary>
        public Vector3d TangentAt(double t)
        {
            Vector3d v;
            if (!IsArc)
            {
                v = P1 - P0;
            }
            else
            {
                double a = t * Sweep;
                v = X * (-Math.Sin(a)) + Y * Math.Cos(a);
            }
            v.Unitize();
            return v;
        }

        public Seg3 Copy()
        {
            return (Seg3)MemberwiseClone();
        }

        public Seg3 Reversed()
        {
            if (!IsArc)
            {
                return Line(P1, P0);
            }
            double c = Math.Cos(Sweep), s = Math.Sin(Sweep);
            return Arc(Center, X * c + Y * s, X * s - Y * c, Radius, Sweep);
        }

        /// <summary>The part of this segment over [t0, t1] (t0 &lt; t1).</summary>
        public Seg3 Sub(double t0, double t1)
        {
            if (!IsArc)
            {
                return Line(PointAt(t0), PointAt(t1));
            }
            double a = t0 * Sweep, c = Math.Cos(a), s = Math.Sin(a);
            return Arc(Center, X * c + Y * s, Y * c - X * s, Radius, (t1 - t0) * Sweep);
        }

        /// <summary>A closed arc starting at the point of the circle nearest to p.</summary>
        public Seg3 Reseamed(Point3d p)
        {
            double t = ClosestParameter(p);
            double a = t * Sweep, c = Math.Cos(a), s = Math.Sin(a);
            return Arc(Center, X * c + Y * s, Y * c - X * s, Radius, Sweep);
        }

        /// <summary>Applies a similarity transform (rotation, translation, uniform scale).</summary>
        public Seg3 Transformed(Transform xform)
        {
            if (!IsArc)
            {
                return Line(xform * P0, xform * P1);
            }
            Point3d c = xform * Center;
            Vector3d x = (xform * (Center + X)) - c;
            Vector3d y = (xform * (Center + Y)) - c;
            double scale = x.Length;
            x.Unitize();
            y = y - x * (y * x);
            y.Unitize();
            return Arc(c, x, y, Radius * scale, Sweep);
        }

        public double ClosestParameter(Point3d p)
        {
            if (!IsArc)
            {
                Vector3d d = P1 - P0;
                double l2 = d * d;
                if (l2 <= 0.0)
                {
                    return 0.0;
                }
                return Math.Max(0.0, Math.Min(1.0, ((p - P0) * d) / l2));
            }
            Vector3d w = p - Center;
            double a = Math.Atan2(w * Y, w * X);
            if (a < 0.0)
            {
                a += 2.0 * Math.PI;
            }
            if (a <= Sweep)
            {
                return a / Sweep;
            }
            // Outside the sweep: the nearer end wins.
            return p.DistanceTo(P0) <= p.DistanceTo(P1) ? 0.0 : 1.0;
        }

        public double DistanceTo(Point3d p)
        {
            return p.DistanceTo(PointAt(ClosestParameter(p)));
        }

        public BoundingBox GetBoundingBox()
        {
            var box = new BoundingBox(P0, P0);
            box.Union(P1);
            if (IsArc)
            {
                for (int k = 0; k < 3; k++)
                {
                    // Coordinate k is Center[k] + R*(cos a*X[k] + sin a*Y[k]); its extremes are at a* and a*+pi.
                    double a = Math.Atan2(Y[k], X[k]);
                    for (int j = 0; j < 2; j++, a += Math.PI)
                    {
                        double b = a % (2.0 * Math.PI);
                        if (b < 0.0)
                        {
                            b += 2.0 * Math.PI;
                        }
                        if (b <= Sweep)
                        {
                            box.Union(PointAt(b / Sweep));
                        }
                    }
                }
            }
            return box;
        }

        public Curve ToCurve()
        {
            if (!IsArc)
            {
                return new LineCurve(P0, P1);
            }
            var plane = new Plane(Center, X, Y);
            if (IsClosed)
            {
                return new ArcCurve(new Circle(plane, Radius));
            }
            return new ArcCurve(new Arc(plane, Radius, Sweep));
        }

        /// <summary>
        /// True when both segments cover the same points within tolerance; reversed tells whether they run
        /// in opposite directions.
        /// </summary>
        public bool Coincides(Seg3 other, double tolerance, out bool reversed)
        {
            reversed = false;
            if (IsArc != other.IsArc)
            {
                return false;
            }
            if (!IsArc || !IsClosed || !other.IsClosed)
            {
                bool same = P0.DistanceTo(other.P0) <= tolerance && P1.DistanceTo(other.P1) <= tolerance;
                bool opposite = P0.DistanceTo(other.P1) <= tolerance && P1.DistanceTo(other.P0) <= tolerance;
                if (!same && !opposite)
                {
                    return false;
                }
                reversed = !same;
                return !IsArc || PointAt(0.5).DistanceTo(other.PointAt(0.5)) <= tolerance;
            }
            if (Center.DistanceTo(other.Center) > tolerance || Math.Abs(Radius - other.Radius) > tolerance)
            {
                return false;
            }
            double dot = Normal * other.Normal;
            if (Math.Abs(dot) < 1.0 - 1e-9)
            {
                return false;
            }
            reversed = dot < 0.0;
            return true;
        }

        /// <summary>
        /// Splits a curve into line and arc segments. Segments that are neither are replaced by short lines.
        /// </summary>
        public static List<Seg3> FromCurve(Curve curve, double tolerance)
        {
            var result = new List<Seg3>();
            if (curve == null)
            {
                return result;
            }
            Curve[] pieces = curve.DuplicateSegments();
            if (pieces == null || pieces.Length == 0)
            {
                pieces = new[] { curve };
            }
            foreach (Curve piece in pieces)
            {
                Point3d a = piece.PointAtStart, b = piece.PointAtEnd;
                if (piece.IsLinear(tolerance))
                {
                    if (a.DistanceTo(b) > tolerance)
                    {
                        result.Add(Line(a, b));
                    }
                    continue;
                }
                Vector3d x, y;
                if (piece.IsClosed && piece.TryGetCircle(out Circle circle, tolerance))
                {
                    x = a - circle.Center;
                    x.Unitize();
                    y = piece.TangentAtStart;
                    y = y - x * (y * x);
                    y.Unitize();
                    result.Add(Arc(circle.Center, x, y, circle.Radius, 2.0 * Math.PI));
                    continue;
                }
                if (piece.TryGetArc(out Arc arc, tolerance))
                {
                    x = a - arc.Center;
                    x.Unitize();
                    y = piece.TangentAtStart;
                    y = y - x * (y * x);
                    y.Unitize();
                    result.Add(Arc(arc.Center, x, y, arc.Radius, arc.Angle));
                    continue;
                }
                // Not a line or an arc: approximated by lines.
                const int n = 64;
                Point3d prev = a;
                for (int i = 1; i <= n; i++)
                {
                    Point3d q = i == n ? b : piece.PointAtNormalizedLength(i / (double)n);
                    result.Add(Line(prev, q));
                    prev = q;
                }
            }
            return result;
        }
    }
}
