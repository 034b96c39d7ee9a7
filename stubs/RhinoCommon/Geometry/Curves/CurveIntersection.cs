// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Intersect.Intersection.CurveCurve with CurveIntersections
// and IntersectionEvent (the Brep developer adds CurveBrep / BrepBrep / RayShoot in another file of the class).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Geometry.Intersect
{
    public static partial class Intersection
    {
        /// <summary>
        /// Points where the curves come within tolerance, and stretches where they run together
        /// (overlaps, within overlapTolerance), sorted along curveA.
        /// </summary>
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            if (curveA == null || curveB == null) return null;
            double tol = tolerance > 0.0 ? tolerance : RhinoMath.ZeroTolerance;
            double overlapTol = Math.Max(tol, overlapTolerance);
            List<CurveSegment> segsA = Curve.NonDegenerate(curveA.GetSegments());
            List<CurveSegment> segsB = Curve.NonDegenerate(curveB.GetSegments());

            var points = new List<IntersectionEvent>();
            var overlaps = new List<IntersectionEvent>();
            var boxesB = new List<BoundingBox>(segsB.Count);
            foreach (CurveSegment b in segsB) boxesB.Add(Curve.BoxOf(new List<CurveSegment> { b }));
            foreach (CurveSegment a in segsA)
            {
                BoundingBox boxA = Curve.BoxOf(new List<CurveSegment> { a });
                for (int k = 0; k < segsB.Count; k++)
                {
                    CurveSegment b = segsB[k];
                    if (!BoxesNear(boxA, boxesB[k], overlapTol)) continue;
                    foreach (SegmentHit hit in SegmentIntersector.Intersect(a, b, tol))
                    {
                        var e = new IntersectionEvent
                        {
                            IsOverlap = hit.IsOverlap,
                            ParameterA = a.ParameterAt(hit.A),
                            ParameterB = b.ParameterAt(hit.B),
                            PointA = a.PointAt(hit.A),
                            PointB = b.PointAt(hit.B)
                        };
                        if (hit.IsOverlap)
                        {
                            e.OverlapA = new Interval(e.ParameterA, a.ParameterAt(hit.A2));
                            e.OverlapB = new Interval(e.ParameterB, b.ParameterAt(hit.B2));
                            overlaps.Add(e);
                        }
                        else
                        {
                            e.OverlapA = new Interval(e.ParameterA, e.ParameterA);
                            e.OverlapB = new Interval(e.ParameterB, e.ParameterB);
                            points.Add(e);
                        }
                    }
                }
            }

            // Overlaps of consecutive pieces that continue each other become one overlap.
            overlaps.Sort((x, y) => x.ParameterA.CompareTo(y.ParameterA));
            var merged = new List<IntersectionEvent>();
            foreach (IntersectionEvent e in overlaps)
            {
                IntersectionEvent last = merged.Count > 0 ? merged[merged.Count - 1] : null;
                if (last != null && curveA.PointAt(last.OverlapA.T1).DistanceTo(e.PointA) <= tol
                    && curveB.PointAt(last.OverlapB.T1).DistanceTo(e.PointB) <= tol)
                {
                    last.OverlapA = new Interval(last.OverlapA.T0, e.OverlapA.T1);
                    last.OverlapB = new Interval(last.OverlapB.T0, e.OverlapB.T1);
                }
                else
                {
                    merged.Add(e);
                }
            }

            var result = new CurveIntersections();
            result.Events.AddRange(merged);
            foreach (IntersectionEvent e in points)
            {
                bool known = false;
                foreach (IntersectionEvent o in result.Events)
                {
                    if (o.IsOverlap ? InOverlap(curveA, o, e.PointA, tol) : o.PointA.DistanceTo(e.PointA) <= tol)
                    {
                        known = true;
                        break;
                    }
                }
                if (!known) result.Events.Add(e);
            }
            result.Events.Sort((x, y) => x.ParameterA.CompareTo(y.ParameterA));
            return result;
        }

        private static bool InOverlap(Curve curveA, IntersectionEvent overlap, Point3d p, double tolerance)
        {
            Curve piece = curveA.TrimToInterval(overlap.OverlapA.Min, overlap.OverlapA.Max);
            return piece != null && piece.ClosestPoint(p, out double t) && piece.PointAt(t).DistanceTo(p) <= tolerance;
        }

        private static bool BoxesNear(BoundingBox a, BoundingBox b, double tolerance)
        {
            return a.Min.X <= b.Max.X + tolerance && b.Min.X <= a.Max.X + tolerance
                && a.Min.Y <= b.Max.Y + tolerance && b.Min.Y <= a.Max.Y + tolerance
                && a.Min.Z <= b.Max.Z + tolerance && b.Min.Z <= a.Max.Z + tolerance;
        }
    }

    /// <summary>The result of a curve intersection: a list of events.</summary>
    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        internal CurveIntersections()
        {
        }

        internal List<IntersectionEvent> Events { get; } = new List<IntersectionEvent>();

        /// <summary>
        /// Only Count and enumeration are offered here; RhinoCommon's CurveIntersections can also
        /// be indexed as events[i], which code built against this stub can't do.
        /// </summary>
        public int Count => Events.Count;

        public IEnumerator<IntersectionEvent> GetEnumerator()
        {
            return Events.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>One intersection: a point, or an overlap (then ParameterA/B and PointA/B are where it starts).</summary>
    public class IntersectionEvent
    {
        internal IntersectionEvent()
        {
        }

        /// <summary>
        /// RhinoCommon's event also has IsPoint, PointA2 and PointB2; this stub has none of them,
        /// so the far end of an overlap can only be read from OverlapA and OverlapB.
        /// </summary>
        public bool IsOverlap { get; internal set; }

        public Point3d PointA { get; internal set; }

        public Point3d PointB { get; internal set; }

        public double ParameterA { get; internal set; }

        public double ParameterB { get; internal set; }

        public Interval OverlapA { get; internal set; }

        public Interval OverlapB { get; internal set; }
    }
}
