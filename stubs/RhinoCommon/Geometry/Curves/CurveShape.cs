// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Curve shape tests (linear, planar, polyline, circle,
// arc, ellipse), answered exactly from the curve's line / arc pieces.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public abstract partial class Curve
    {
        public bool IsLinear()
        {
            return IsLinear(RhinoMath.ZeroTolerance);
        }

        /// <summary>True when the whole curve lies within tolerance of the line from its start to its end, running forward.</summary>
        public bool IsLinear(double tolerance)
        {
            List<CurveSegment> segs = NonDegenerate(GetSegments());
            if (segs.Count == 0) return false;
            Point3d start = segs[0].From, end = segs[segs.Count - 1].To;
            Vector3d u = end - start;
            double chord = u.Length;
            if (chord <= tolerance) return false;
            u /= chord;
            foreach (CurveSegment s in segs)
            {
                if (!s.IsArc)
                {
                    if ((s.To - s.From) * u <= 0.0) return false;
                    if (DistanceToLine(s.To, start, u) > tolerance) return false;
                }
                else if (MaxArcDistanceToLine(s, start, u) > tolerance)
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsPlanar()
        {
            return TryGetPlane(out Plane _, RhinoMath.ZeroTolerance);
        }

        public bool TryGetPlane(out Plane plane)
        {
            return TryGetPlane(out plane, RhinoMath.ZeroTolerance);
        }

        /// <summary>
        /// The plane of a planar curve. Arcs and circles give their own plane; a closed curve gives a
        /// plane whose normal follows the curve by the right-hand rule, at its start point.
        /// </summary>
        public bool TryGetPlane(out Plane plane, double tolerance)
        {
            plane = Plane.Unset;
            List<CurveSegment> segs = NonDegenerate(GetSegments());
            if (segs.Count == 0) return false;
            Point3d origin = segs[0].From;

            if (CoCircular(segs, tolerance, out double _))
            {
                CurveSegment a = segs[0];
                plane = new Plane(a.Center, a.XAxis, a.YAxis);
                return true;
            }

            Vector3d normal = Vector3d.Zero;
            double size = BoxOf(segs).Diagonal.Length;
            if (IsClosed)
            {
                Vector3d area = VectorArea(segs);
                if (area.Length > 1e-12 * size * size) normal = area;
            }
            if (normal.IsZero)
            {
                foreach (CurveSegment s in segs)
                {
                    if (s.IsArc)
                    {
                        normal = s.Normal;
                        break;
                    }
                }
            }
            if (normal.IsZero)
            {
                // Lines only: the point farthest from the start, then the point farthest from that chord.
                Point3d far = origin;
                foreach (CurveSegment s in segs)
                {
                    if (s.To.DistanceTo(origin) > far.DistanceTo(origin)) far = s.To;
                }
                Vector3d chord = far - origin;
                chord.Unitize();
                Point3d off = origin;
                double offDist = 0.0;
                foreach (CurveSegment s in segs)
                {
                    double d = DistanceToLine(s.To, origin, chord);
                    if (d > offDist)
                    {
                        offDist = d;
                        off = s.To;
                    }
                }
                if (offDist <= tolerance)
                {
                    // A straight curve: any plane through it.
                    Vector3d x = chord;
                    Vector3d y = Vector3d.CrossProduct(Vector3d.ZAxis, x);
                    if (y.Length < 0.5) y = Vector3d.CrossProduct(x, Vector3d.XAxis);
                    y.Unitize();
                    plane = new Plane(origin, x, y);
                    return true;
                }
                normal = Vector3d.CrossProduct(chord, off - origin);
            }
            normal.Unitize();

            foreach (CurveSegment s in segs)
            {
                if (s.IsArc)
                {
                    if (Vector3d.CrossProduct(s.Normal, normal).Length * s.Radius > tolerance) return false;
                    if (Math.Abs((s.Center - origin) * normal) > tolerance) return false;
                }
                else if (Math.Abs((s.To - origin) * normal) > tolerance)
                {
                    return false;
                }
            }

            Vector3d xAxis = segs[0].TangentAt(0.0);
            xAxis -= (xAxis * normal) * normal;
            xAxis.Unitize();
            plane = new Plane(origin, xAxis, Vector3d.CrossProduct(normal, xAxis));
            return true;
        }

        /// <summary>True when the curve is made only of lines.</summary>
        public bool TryGetPolyline(out Polyline polyline)
        {
            polyline = null;
            List<CurveSegment> segs = NonDegenerate(GetSegments());
            if (segs.Count == 0) return false;
            var points = new List<Point3d> { segs[0].From };
            foreach (CurveSegment s in segs)
            {
                if (s.IsArc) return false;
                points.Add(s.To);
            }
            polyline = new Polyline(points);
            return true;
        }

        public bool TryGetCircle(out Circle circle)
        {
            return TryGetCircle(out circle, RhinoMath.ZeroTolerance);
        }

        /// <summary>True for a closed curve of arcs on one circle (a closed arc curve, or co-circular arcs).</summary>
        public bool TryGetCircle(out Circle circle, double tolerance)
        {
            circle = Circle.Unset;
            List<CurveSegment> segs = NonDegenerate(GetSegments());
            if (!CoCircular(segs, tolerance, out double sweep)) return false;
            if (sweep < 2.0 * Math.PI - 1e-9 || sweep > 2.0 * Math.PI + 1e-9) return false;
            circle = new Circle(CircleFrame(segs), segs[0].Radius);
            return true;
        }

        public bool TryGetArc(out Arc arc)
        {
            return TryGetArc(out arc, RhinoMath.ZeroTolerance);
        }

        /// <summary>True for a single arc, or arcs on one circle following each other (a circle included).</summary>
        public bool TryGetArc(out Arc arc, double tolerance)
        {
            arc = Arc.Unset;
            List<CurveSegment> segs = NonDegenerate(GetSegments());
            if (!CoCircular(segs, tolerance, out double sweep)) return false;
            if (sweep > 2.0 * Math.PI + 1e-9) return false;
            if (segs.Count == 1)
            {
                CurveSegment a = segs[0];
                arc = new Arc(new Circle(new Plane(a.Center, a.XAxis, a.YAxis), a.Radius), new Interval(a.A0, a.A1));
                return true;
            }
            arc = new Arc(new Circle(CircleFrame(segs), segs[0].Radius), new Interval(0.0, Math.Min(sweep, 2.0 * Math.PI)));
            return true;
        }

        /// <summary>True for circles (a circle is an ellipse with equal radii).</summary>
        public bool TryGetEllipse(out Ellipse ellipse)
        {
            ellipse = new Ellipse();
            if (!TryGetCircle(out Circle circle)) return false;
            ellipse = new Ellipse(circle.Plane, circle.Radius, circle.Radius);
            return true;
        }

        // ---- helpers ----

        internal static List<CurveSegment> NonDegenerate(List<CurveSegment> segs)
        {
            var result = new List<CurveSegment>(segs.Count);
            foreach (CurveSegment s in segs)
            {
                if (s.Length > 0.0) result.Add(s);
            }
            return result;
        }

        /// <summary>True when all pieces are arcs of one circle travelled the same way; sweep is their total angle.</summary>
        internal static bool CoCircular(List<CurveSegment> segs, double tolerance, out double sweep)
        {
            sweep = 0.0;
            if (segs.Count == 0) return false;
            CurveSegment first = segs[0];
            if (!first.IsArc) return false;
            Vector3d n = first.Normal;
            foreach (CurveSegment s in segs)
            {
                if (!s.IsArc) return false;
                if (s.Center.DistanceTo(first.Center) > tolerance) return false;
                if (Math.Abs(s.Radius - first.Radius) > tolerance) return false;
                if ((s.Normal - n).Length * first.Radius > tolerance) return false;
                sweep += s.Sweep;
            }
            return true;
        }

        /// <summary>The plane of co-circular pieces: the first arc's plane for a single arc, else X toward the start point.</summary>
        private static Plane CircleFrame(List<CurveSegment> segs)
        {
            CurveSegment a = segs[0];
            if (segs.Count == 1) return new Plane(a.Center, a.XAxis, a.YAxis);
            Vector3d x = a.From - a.Center;
            x.Unitize();
            return new Plane(a.Center, x, Vector3d.CrossProduct(a.Normal, x));
        }

        internal static double DistanceToLine(Point3d p, Point3d origin, Vector3d unitDirection)
        {
            Vector3d v = p - origin;
            return (v - (v * unitDirection) * unitDirection).Length;
        }

        /// <summary>The largest distance of an arc from a line (found by sampling, then refined to round-off).</summary>
        private static double MaxArcDistanceToLine(CurveSegment arc, Point3d origin, Vector3d unitDirection)
        {
            const int n = 64;
            int bestIndex = 0;
            double best = -1.0;
            for (int i = 0; i <= n; i++)
            {
                double d = DistanceToLine(arc.PointAt(i / (double)n), origin, unitDirection);
                if (d > best)
                {
                    best = d;
                    bestIndex = i;
                }
            }
            double lo = Math.Max(0.0, (bestIndex - 1) / (double)n), hi = Math.Min(1.0, (bestIndex + 1) / (double)n);
            for (int k = 0; k < 60; k++)
            {
                double m1 = lo + (hi - lo) / 3.0, m2 = hi - (hi - lo) / 3.0;
                if (DistanceToLine(arc.PointAt(m1), origin, unitDirection) < DistanceToLine(arc.PointAt(m2), origin, unitDirection)) lo = m1;
                else hi = m2;
            }
            return Math.Max(best, DistanceToLine(arc.PointAt(0.5 * (lo + hi)), origin, unitDirection));
        }

        /// <summary>Half the integral of p x dp over the pieces: for a closed planar curve, normal times signed area.</summary>
        internal static Vector3d VectorArea(List<CurveSegment> segs)
        {
            if (segs.Count == 0) return Vector3d.Zero;
            Point3d o = segs[0].From;
            Vector3d sum = Vector3d.Zero;
            foreach (CurveSegment s in segs)
            {
                if (s.IsArc)
                {
                    sum += Vector3d.CrossProduct(s.Center - o, s.To - s.From) + (s.Radius * s.Radius * s.Sweep) * s.Normal;
                }
                else
                {
                    sum += Vector3d.CrossProduct(s.From - o, s.To - o);
                }
            }
            return 0.5 * sum;
        }
    }
}
