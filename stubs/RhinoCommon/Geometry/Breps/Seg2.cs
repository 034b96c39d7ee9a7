// Stand-in for RhinoCommon (Rhino's SDK): internal 2D line/arc segment used for Brep trims (not a Rhino type).
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>
    /// A line or a circular arc in a face's (u,v) parameter plane, parameterised over [0,1]. Arcs have a
    /// signed sweep: positive runs counter-clockwise.
    /// </summary>
    internal sealed class Seg2
    {
        public bool IsArc;
        public double X0, Y0, X1, Y1;
        public double Cx, Cy, R, A0, Sweep;

        public static Seg2 Line(double x0, double y0, double x1, double y1)
        {
            return new Seg2 { X0 = x0, Y0 = y0, X1 = x1, Y1 = y1 };
        }

        public static Seg2 Arc(double cx, double cy, double r, double a0, double sweep)
        {
            var s = new Seg2 { IsArc = true, Cx = cx, Cy = cy, R = r, A0 = a0, Sweep = sweep };
            s.X0 = cx + r * Math.Cos(a0);
            s.Y0 = cy + r * Math.Sin(a0);
            s.X1 = cx + r * Math.Cos(a0 + sweep);
            s.Y1 = cy + r * Math.Sin(a0 + sweep);
            return s;
        }

        public bool IsClosed => IsArc && Math.Abs(Sweep) >= 2.0 * Math.PI - 1e-9;

        public void PointAt(double t, out double x, out double y)
        {
            if (!IsArc)
            {
                x = X0 + (X1 - X0) * t;
                y = Y0 + (Y1 - Y0) * t;
                return;
            }
            double a = A0 + t * Sweep;
            x = Cx + R * Math.Cos(a);
            y = Cy + R * Math.Sin(a);
        }

        public Seg2 Reversed()
        {
            return IsArc ? Arc(Cx, Cy, R, A0 + Sweep, -Sweep) : Line(X1, Y1, X0, Y0);
        }

        /// <summary>Maps (x,y) to (sx*x + ox, sy*y + oy); arcs need |sx| == |sy|.</summary>
        public Seg2 Mapped(double sx, double ox, double sy, double oy)
        {
            if (!IsArc)
            {
                return Line(sx * X0 + ox, sy * Y0 + oy, sx * X1 + ox, sy * Y1 + oy);
            }
            double a0 = Math.Atan2(sy * Math.Sin(A0), sx * Math.Cos(A0));
            double sweep = Math.Sign(sx) * Math.Sign(sy) * Sweep;
            return Arc(sx * Cx + ox, sy * Cy + oy, Math.Abs(sx) * R, a0, sweep);
        }

        public Curve ToCurve()
        {
            if (!IsArc)
            {
                return new LineCurve(new Point3d(X0, Y0, 0), new Point3d(X1, Y1, 0));
            }
            var x = new Vector3d(Math.Cos(A0), Math.Sin(A0), 0);
            var y = new Vector3d(-Math.Sin(A0), Math.Cos(A0), 0) * Math.Sign(Sweep);
            return Seg3.Arc(new Point3d(Cx, Cy, 0), x, y, R, Math.Abs(Sweep)).ToCurve();
        }

        public double DistanceTo(double px, double py)
        {
            if (!IsArc)
            {
                double dx = X1 - X0, dy = Y1 - Y0, l2 = dx * dx + dy * dy;
                double t = l2 > 0.0 ? Math.Max(0.0, Math.Min(1.0, ((px - X0) * dx + (py - Y0) * dy) / l2)) : 0.0;
                return Hypot(px - (X0 + t * dx), py - (Y0 + t * dy));
            }
            if (AngleOnArc(Math.Atan2(py - Cy, px - Cx)) >= 0.0)
            {
                return Math.Abs(Hypot(px - Cx, py - Cy) - R);
            }
            return Math.Min(Hypot(px - X0, py - Y0), Hypot(px - X1, py - Y1));
        }

        /// <summary>The normalised parameter of angle a on this arc, or -1 when a is outside the sweep.</summary>
        public double AngleOnArc(double a)
        {
            return AngleOnArc(a, A0, Sweep);
        }

        /// <summary>The normalised parameter of angle a on the arc from angle a0 over the signed sweep, or -1 outside it.</summary>
        public static double AngleOnArc(double a, double a0, double sweep)
        {
            double d = (a - a0) * Math.Sign(sweep);
            double twoPi = 2.0 * Math.PI;
            d %= twoPi;
            if (d < 0.0)
            {
                d += twoPi;
            }
            double span = Math.Abs(sweep);
            if (d <= span + 1e-12)
            {
                return Math.Min(1.0, d / span);
            }
            if (twoPi - d <= 1e-12)
            {
                return 0.0;
            }
            return -1.0;
        }

        /// <summary>Signed angle this segment sweeps as seen from (px,py).</summary>
        public double WindingAngle(double px, double py)
        {
            double chord = Math.Atan2((X0 - px) * (Y1 - py) - (Y0 - py) * (X1 - px),
                (X0 - px) * (X1 - px) + (Y0 - py) * (Y1 - py));
            if (!IsArc)
            {
                return chord;
            }
            if (Hypot(px - Cx, py - Cy) >= R)
            {
                return chord;
            }
            if (IsClosed)
            {
                return 2.0 * Math.PI * Math.Sign(Sweep);
            }
            // Inside the circle: the arc adds a full turn when the point lies in the segment between arc and chord.
            double mx, my;
            PointAt(0.5, out mx, out my);
            double side = (X1 - X0) * (py - Y0) - (Y1 - Y0) * (px - X0);
            double midSide = (X1 - X0) * (my - Y0) - (Y1 - Y0) * (mx - X0);
            if (side * midSide > 0.0)
            {
                return chord + 2.0 * Math.PI * Math.Sign(Sweep);
            }
            return chord;
        }

        /// <summary>
        /// Line integrals for Green's theorem over the region to the left of the segment:
        /// area = int u dv, mu = int u^2/2 dv, mv = -int v^2/2 du, ic = int sin(u) dv, isn = -int cos(u) dv.
        /// </summary>
        public void Integrals(out double area, out double mu, out double mv, out double ic, out double isn)
        {
            if (!IsArc)
            {
                double du = X1 - X0, dv = Y1 - Y0;
                area = dv * (X0 + du / 2.0);
                mu = dv / 2.0 * (X0 * X0 + X0 * du + du * du / 3.0);
                mv = -du / 2.0 * (Y0 * Y0 + Y0 * dv + dv * dv / 3.0);
                if (Math.Abs(du) > 1e-12)
                {
                    ic = dv * (Math.Cos(X0) - Math.Cos(X1)) / du;
                    isn = -dv * (Math.Sin(X1) - Math.Sin(X0)) / du;
                }
                else
                {
                    ic = dv * Math.Sin(X0);
                    isn = -dv * Math.Cos(X0);
                }
                return;
            }
            double t0 = A0, t1 = A0 + Sweep, r = R;
            double s0 = Math.Sin(t0), s1 = Math.Sin(t1), c0 = Math.Cos(t0), c1 = Math.Cos(t1);
            double intC = s1 - s0;
            double intS = -(c1 - c0);
            double intC2 = (t1 - t0) / 2.0 + (Math.Sin(2 * t1) - Math.Sin(2 * t0)) / 4.0;
            double intS2 = (t1 - t0) / 2.0 - (Math.Sin(2 * t1) - Math.Sin(2 * t0)) / 4.0;
            double intC3 = (s1 - s1 * s1 * s1 / 3.0) - (s0 - s0 * s0 * s0 / 3.0);
            double intS3 = (-c1 + c1 * c1 * c1 / 3.0) - (-c0 + c0 * c0 * c0 / 3.0);
            area = Cx * r * intC + r * r * intC2;
            mu = 0.5 * r * (Cx * Cx * intC + 2.0 * Cx * r * intC2 + r * r * intC3);
            mv = 0.5 * r * (Cy * Cy * intS + 2.0 * Cy * r * intS2 + r * r * intS3);
            // Only lines occur in a cylinder's parameter plane; arcs get these by quadrature.
            ic = 0.0;
            isn = 0.0;
            const int n = 256;
            for (int i = 0; i < n; i++)
            {
                double a = t0 + (i + 0.5) / n * (t1 - t0);
                double u = Cx + r * Math.Cos(a);
                double dv = r * Math.Cos(a) * (t1 - t0) / n;
                ic += Math.Sin(u) * dv;
                isn -= Math.Cos(u) * dv;
            }
        }

        /// <summary>Parameters on this segment where it meets the other (crossings and overlap ends).</summary>
        public void Intersect(Seg2 other, double tolerance, List<double> result)
        {
            if (!IsArc && !other.IsArc)
            {
                double dx = X1 - X0, dy = Y1 - Y0, ex = other.X1 - other.X0, ey = other.Y1 - other.Y0;
                double len = Hypot(dx, dy);
                double den = dx * ey - dy * ex;
                if (Math.Abs(den) > 1e-12 * len * Hypot(ex, ey))
                {
                    double t = ((other.X0 - X0) * ey - (other.Y0 - Y0) * ex) / den;
                    double s = ((other.X0 - X0) * dy - (other.Y0 - Y0) * dx) / den;
                    double ts = tolerance / Math.Max(len, 1e-300), ss = tolerance / Math.Max(Hypot(ex, ey), 1e-300);
                    if (t >= -ts && t <= 1 + ts && s >= -ss && s <= 1 + ss)
                    {
                        result.Add(Math.Max(0.0, Math.Min(1.0, t)));
                    }
                    return;
                }
                // Parallel: overlap ends count when the lines coincide.
                AddNear(other.X0, other.Y0, tolerance, result);
                AddNear(other.X1, other.Y1, tolerance, result);
                return;
            }
            // Point samples of the other segment's ends that lie on this one.
            AddNear(other.X0, other.Y0, tolerance, result);
            AddNear(other.X1, other.Y1, tolerance, result);
            if (!IsArc)
            {
                foreach (double t in LineCircle(X0, Y0, X1, Y1, other.Cx, other.Cy, other.R, tolerance))
                {
                    double px, py;
                    PointAt(t, out px, out py);
                    if (other.AngleOnArc(Math.Atan2(py - other.Cy, px - other.Cx)) >= 0.0)
                    {
                        result.Add(t);
                    }
                }
                return;
            }
            if (!other.IsArc)
            {
                foreach (double s in LineCircle(other.X0, other.Y0, other.X1, other.Y1, Cx, Cy, R, tolerance))
                {
                    double px, py;
                    other.PointAt(s, out px, out py);
                    double t = AngleOnArc(Math.Atan2(py - Cy, px - Cx));
                    if (t >= 0.0)
                    {
                        result.Add(t);
                    }
                }
                return;
            }
            // Arc against arc.
            double d = Hypot(other.Cx - Cx, other.Cy - Cy);
            if (d < tolerance && Math.Abs(R - other.R) < tolerance)
            {
                return;
            }
            if (d > R + other.R + tolerance || d < Math.Abs(R - other.R) - tolerance || d <= 0.0)
            {
                return;
            }
            double along = (d * d + R * R - other.R * other.R) / (2 * d);
            double h = Math.Sqrt(Math.Max(0.0, R * R - along * along));
            double ux = (other.Cx - Cx) / d, uy = (other.Cy - Cy) / d;
            for (int k = -1; k <= 1; k += 2)
            {
                double px = Cx + along * ux - k * h * uy, py = Cy + along * uy + k * h * ux;
                double t = AngleOnArc(Math.Atan2(py - Cy, px - Cx));
                if (t >= 0.0 && other.AngleOnArc(Math.Atan2(py - other.Cy, px - other.Cx)) >= 0.0)
                {
                    result.Add(t);
                }
            }
        }

        private void AddNear(double px, double py, double tolerance, List<double> result)
        {
            if (DistanceTo(px, py) > tolerance)
            {
                return;
            }
            if (!IsArc)
            {
                double dx = X1 - X0, dy = Y1 - Y0, l2 = dx * dx + dy * dy;
                result.Add(l2 > 0 ? Math.Max(0.0, Math.Min(1.0, ((px - X0) * dx + (py - Y0) * dy) / l2)) : 0.0);
                return;
            }
            double t = AngleOnArc(Math.Atan2(py - Cy, px - Cx));
            result.Add(t >= 0.0 ? t : (Hypot(px - X0, py - Y0) < Hypot(px - X1, py - Y1) ? 0.0 : 1.0));
        }

        /// <summary>Parameters in [0,1] of the line (x0,y0)-(x1,y1) where it meets the circle.</summary>
        private static IEnumerable<double> LineCircle(double x0, double y0, double x1, double y1, double cx, double cy, double r, double tolerance)
        {
            double dx = x1 - x0, dy = y1 - y0;
            double a = dx * dx + dy * dy;
            if (a <= 0.0)
            {
                yield break;
            }
            double fx = x0 - cx, fy = y0 - cy;
            double b = 2 * (fx * dx + fy * dy), c = fx * fx + fy * fy - r * r;
            double disc = b * b - 4 * a * c;
            double len = Math.Sqrt(a);
            if (disc < 0.0)
            {
                // Tangent within tolerance.
                double t = -b / (2 * a);
                double px = x0 + t * dx - cx, py = y0 + t * dy - cy;
                if (Math.Abs(Hypot(px, py) - r) <= tolerance && t >= -tolerance / len && t <= 1 + tolerance / len)
                {
                    yield return Math.Max(0.0, Math.Min(1.0, t));
                }
                yield break;
            }
            double sq = Math.Sqrt(disc);
            foreach (double t in new[] { (-b - sq) / (2 * a), (-b + sq) / (2 * a) })
            {
                if (t >= -tolerance / len && t <= 1 + tolerance / len)
                {
                    yield return Math.Max(0.0, Math.Min(1.0, t));
                }
            }
        }

        public static double Hypot(double x, double y)
        {
            return Math.Sqrt(x * x + y * y);
        }
    }
}
