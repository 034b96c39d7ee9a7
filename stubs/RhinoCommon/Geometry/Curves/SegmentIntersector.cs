// Stand-in for RhinoCommon (Rhino's SDK): internal exact intersection of two line / arc pieces in 3-D, used by
// Intersection.CurveCurve and by the planar-region code.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>A meeting of two pieces: fractions on each (and, for an overlap, the fractions where it ends).</summary>
    internal struct SegmentHit
    {
        public double A;
        public double B;
        public bool IsOverlap;
        public double A2;
        public double B2;
        public double Distance;
    }

    internal static class SegmentIntersector
    {
        /// <summary>All points (and overlaps) where the pieces come within tolerance of each other.</summary>
        public static List<SegmentHit> Intersect(CurveSegment a, CurveSegment b, double tolerance)
        {
            var hits = new List<SegmentHit>();
            if (MayOverlap(a, b, tolerance))
            {
                Overlaps(a, b, tolerance, hits);
                if (hits.Count > 0) return hits;
            }

            var candidates = new List<Point3d> { a.From, a.To, b.From, b.To };
            if (!a.IsArc && !b.IsArc)
            {
                LineLine(a, b, candidates);
            }
            else if (a.IsArc && b.IsArc)
            {
                ArcArc(a, b, tolerance, candidates);
            }
            else
            {
                CurveSegment line = a.IsArc ? b : a;
                CurveSegment arc = a.IsArc ? a : b;
                LineArc(line, arc, tolerance, candidates);
            }

            foreach (Point3d p in candidates)
            {
                double fa = a.ClosestFraction(p);
                Point3d pa = a.PointAt(fa);
                double fb = b.ClosestFraction(pa);
                Point3d pb = b.PointAt(fb);
                // One more alternation tightens the pair for points found near the pieces.
                fa = a.ClosestFraction(pb);
                pa = a.PointAt(fa);
                double d = pa.DistanceTo(pb);
                if (d > tolerance) continue;
                bool merged = false;
                for (int i = 0; i < hits.Count; i++)
                {
                    if (a.PointAt(hits[i].A).DistanceTo(pa) <= tolerance)
                    {
                        merged = true;
                        if (d < hits[i].Distance) hits[i] = new SegmentHit { A = fa, B = fb, Distance = d };
                        break;
                    }
                }
                if (!merged) hits.Add(new SegmentHit { A = fa, B = fb, Distance = d });
            }
            return hits;
        }

        /// <summary>Parallel lines, or arcs on one circle: the only pairs that can overlap.</summary>
        private static bool MayOverlap(CurveSegment a, CurveSegment b, double tolerance)
        {
            if (a.IsArc != b.IsArc) return false;
            if (!a.IsArc)
            {
                Vector3d u = a.To - a.From;
                double len = u.Length;
                if (len <= tolerance || b.Length <= tolerance) return false;
                u /= len;
                return Curve.DistanceToLine(b.From, a.From, u) <= tolerance && Curve.DistanceToLine(b.To, a.From, u) <= tolerance;
            }
            return a.Center.DistanceTo(b.Center) <= tolerance && Math.Abs(a.Radius - b.Radius) <= tolerance
                && Vector3d.CrossProduct(a.Normal, b.Normal).Length * a.Radius <= tolerance;
        }

        /// <summary>Overlaps of lines on one line or arcs on one circle, from the end points of each on the other.</summary>
        private static void Overlaps(CurveSegment a, CurveSegment b, double tolerance, List<SegmentHit> hits)
        {
            var fractions = new List<double> { 0.0, 1.0 };
            foreach (Point3d p in new[] { b.From, b.To })
            {
                double f = a.ClosestFraction(p);
                if (a.PointAt(f).DistanceTo(p) <= tolerance) fractions.Add(f);
            }
            fractions.Sort();
            double runStart = -1.0, runEnd = -1.0;
            for (int i = 0; i + 1 < fractions.Count; i++)
            {
                double f0 = fractions[i], f1 = fractions[i + 1];
                Point3d mid = a.PointAt(0.5 * (f0 + f1));
                bool on = (f1 - f0) * a.Length > tolerance && b.PointAt(b.ClosestFraction(mid)).DistanceTo(mid) <= tolerance;
                if (on)
                {
                    if (runStart < 0.0) runStart = f0;
                    runEnd = f1;
                }
                if ((!on || i + 2 == fractions.Count) && runStart >= 0.0)
                {
                    hits.Add(new SegmentHit
                    {
                        A = runStart,
                        B = b.ClosestFraction(a.PointAt(runStart)),
                        IsOverlap = true,
                        A2 = runEnd,
                        B2 = b.ClosestFraction(a.PointAt(runEnd))
                    });
                    runStart = -1.0;
                }
            }
        }

        private static void LineLine(CurveSegment a, CurveSegment b, List<Point3d> candidates)
        {
            // Closest points of the two infinite lines.
            Vector3d u = a.To - a.From, v = b.To - b.From, w = a.From - b.From;
            double uu = u * u, uv = u * v, vv = v * v, uw = u * w, vw = v * w;
            double den = uu * vv - uv * uv;
            if (den <= 1e-14 * uu * vv) return;
            double s = (uv * vw - vv * uw) / den;
            double r = (uu * vw - uv * uw) / den;
            candidates.Add(a.From + Clamp(s) * u);
            candidates.Add(b.From + Clamp(r) * v);
        }

        private static void LineArc(CurveSegment line, CurveSegment arc, double tolerance, List<Point3d> candidates)
        {
            Vector3d n = arc.Normal;
            Vector3d d = line.To - line.From;
            Vector3d w0 = line.From - arc.Center;
            double z0 = w0 * n, z1 = (line.To - arc.Center) * n;
            if (Math.Abs(z0) <= tolerance && Math.Abs(z1) <= tolerance)
            {
                // In the arc's plane: line against circle.
                double x0 = w0 * arc.XAxis, y0 = w0 * arc.YAxis;
                double dx = d * arc.XAxis, dy = d * arc.YAxis;
                double qa = dx * dx + dy * dy;
                if (qa <= 0.0) return;
                double qb = 2.0 * (x0 * dx + y0 * dy);
                double qc = x0 * x0 + y0 * y0 - arc.Radius * arc.Radius;
                double disc = qb * qb - 4.0 * qa * qc;
                if (disc < 0.0)
                {
                    // A near miss may still be a touch within tolerance: take the closest approach.
                    candidates.Add(line.PointAt(Clamp(-qb / (2.0 * qa))));
                    return;
                }
                double root = Math.Sqrt(disc);
                candidates.Add(line.PointAt(Clamp((-qb - root) / (2.0 * qa))));
                candidates.Add(line.PointAt(Clamp((-qb + root) / (2.0 * qa))));
                return;
            }
            if (z0 != z1)
            {
                double s = z0 / (z0 - z1);
                if (s >= -1e-9 && s <= 1.0 + 1e-9) candidates.Add(line.PointAt(Clamp(s)));
            }
        }

        private static void ArcArc(CurveSegment a, CurveSegment b, double tolerance, List<Point3d> candidates)
        {
            Vector3d na = a.Normal, nb = b.Normal;
            bool parallel = Vector3d.CrossProduct(na, nb).Length * Math.Max(a.Radius, b.Radius) <= tolerance;
            if (parallel)
            {
                if (Math.Abs((b.Center - a.Center) * na) > tolerance) return;
                // Circle against circle in a's plane.
                Vector3d cc = b.Center - a.Center;
                double bx = cc * a.XAxis, by = cc * a.YAxis;
                double dist = Math.Sqrt(bx * bx + by * by);
                if (dist <= 0.0) return;
                if (dist > a.Radius + b.Radius + tolerance || dist < Math.Abs(a.Radius - b.Radius) - tolerance) return;
                double x = (dist * dist + a.Radius * a.Radius - b.Radius * b.Radius) / (2.0 * dist);
                double h2 = a.Radius * a.Radius - x * x;
                double h = h2 > 0.0 ? Math.Sqrt(h2) : 0.0;
                double ux = bx / dist, uy = by / dist;
                foreach (double sign in new[] { -1.0, 1.0 })
                {
                    double px = x * ux - sign * h * uy, py = x * uy + sign * h * ux;
                    candidates.Add(a.Center + px * a.XAxis + py * a.YAxis);
                }
                return;
            }
            AddCircleOnPlane(a, b.Center, nb, candidates);
            AddCircleOnPlane(b, a.Center, na, candidates);
        }

        /// <summary>Points of the full circle of arc that lie on the plane through origin with normal n.</summary>
        private static void AddCircleOnPlane(CurveSegment arc, Point3d origin, Vector3d n, List<Point3d> candidates)
        {
            double alpha = arc.Radius * (arc.XAxis * n), beta = arc.Radius * (arc.YAxis * n);
            double gamma = -((arc.Center - origin) * n);
            double rho = Math.Sqrt(alpha * alpha + beta * beta);
            if (rho <= 0.0) return;
            double c = gamma / rho;
            if (c < -1.0 || c > 1.0) return;
            double phase = Math.Atan2(beta, alpha), spread = Math.Acos(c);
            foreach (double angle in new[] { phase - spread, phase + spread })
            {
                candidates.Add(arc.Center + arc.Radius * (Math.Cos(angle) * arc.XAxis + Math.Sin(angle) * arc.YAxis));
            }
        }

        private static double Clamp(double s)
        {
            return s < 0.0 ? 0.0 : (s > 1.0 ? 1.0 : s);
        }
    }
}
