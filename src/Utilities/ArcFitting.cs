/*
 * Converts a Rhino curve into a flat list of ArcSegment records. Each record holds the XY
 * displacement from a piece's start to its end, plus a signed radius that is zero for straight
 * pieces. FitCurve splits a poly curve into its pieces and emits lines and exact arcs directly.
 * Any other piece goes to FitFreeformCurve, which asks Rhino for an arcs-and-lines approximation
 * and classifies the result the same way. Whatever still fits neither shape is sampled into short
 * straight steps by FitAsPolyline. Z differences are dropped throughout, so the list is a chain of
 * relative XY moves in curve order.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using lornenor.DataModels;

namespace lornenor.Utilities
{
    /// <summary>
    /// Utility class for converting Rhino curves into arc and line segments.
    /// </summary>
    public static class ArcFitting
    {
        /// <summary>
        /// A null curve yields an empty list. The same tolerance drives line and arc recognition
        /// here and the approximation further down.
        /// </summary>
        public static List<ArcSegment> FitCurve(Curve curve, double tolerance = 0.01)
        {
            var segments = new List<ArcSegment>();

            if (curve == null) return segments;

            // Split poly curves into their segments
            Curve[] subCurves = null;
            if (curve is PolyCurve pCurve)
            {
                // Flattening nested poly curves means each SegmentCurve below is a leaf curve
                // rather than another poly curve. It changes the caller's poly curve in place.
                pCurve.RemoveNesting();
                subCurves = new Curve[pCurve.SegmentCount];
                for (int i = 0; i < pCurve.SegmentCount; i++)
                {
                    subCurves[i] = pCurve.SegmentCurve(i);
                }
            }
            else
            {
                subCurves = new Curve[] { curve };
            }

            foreach (var subCurve in subCurves)
            {
                if (subCurve.IsLinear(tolerance))
                {
                    Point3d start = subCurve.PointAtStart;
                    Point3d end = subCurve.PointAtEnd;
                    // Only the start-to-end delta is kept, with radius 0 marking a line. For
                    // example, (0,0,5) to (30,40,0) becomes (30, 40, 0), and the Z drop is
                    // discarded.
                    segments.Add(new ArcSegment(ArcSegmentType.Line, end.X - start.X, end.Y - start.Y, 0.0));
                }
                else if (subCurve.TryGetArc(out Arc arc, tolerance))
                {
                    AddArcSegment(segments, arc);
                }
                else
                {
                    // For non-arc, non-linear curves, we approximate with arcs
                    FitFreeformCurve(segments, subCurve, tolerance);
                }
            }

            return segments;
        }

        /// <summary>
        /// Appends one arc as its chord delta with a signed radius: clockwise arcs get +radius and
        /// counter-clockwise arcs get -radius. For example, a radius 5 arc whose plane normal
        /// points to (0,0,-1) gives CW with 5, and one pointing up gives CCW with -5.
        /// </summary>
        private static void AddArcSegment(List<ArcSegment> segments, Arc arc)
        {
            Point3d start = arc.StartPoint;
            Point3d end = arc.EndPoint;
            double xi = end.X - start.X;
            double yi = end.Y - start.Y;
            double radius = arc.Radius;
            
            // Determine CW or CCW by checking curve orientation: an arc turns counter-clockwise
            // about its plane's normal, so a normal pointing down (negative Z) means a clockwise
            // turn in the XY plane, whatever the sweep.
            double normalZ = arc.Plane.ZAxis.Z;
            
            // A normal lying exactly in the XY plane (Z == 0) also lands in the counter-clockwise
            // branch.
            if (normalZ < 0)
            {
                // Clockwise
                segments.Add(new ArcSegment(ArcSegmentType.CW, xi, yi, radius));
            }
            else
            {
                // Counter-Clockwise
                segments.Add(new ArcSegment(ArcSegmentType.CCW, xi, yi, -radius));
            }
        }

        /// <summary>
        /// Approximates a freeform curve with an angle tolerance of 0.1 and zero minimum and
        /// maximum lengths. The resulting pieces are classified like FitCurve's. If Rhino returns
        /// no approximation, the whole curve is sampled instead.
        /// </summary>
        private static void FitFreeformCurve(List<ArcSegment> segments, Curve curve, double tolerance)
        {
            // Let's use Rhino's native approximation if available
            PolyCurve polyCurve = curve.ToArcsAndLines(tolerance, 0.1, 0.0, 0.0);
            
            if (polyCurve != null)
            {
                for (int i = 0; i < polyCurve.SegmentCount; i++)
                {
                    Curve seg = polyCurve.SegmentCurve(i);
                    if (seg.IsLinear(tolerance))
                    {
                        Point3d st = seg.PointAtStart;
                        Point3d en = seg.PointAtEnd;
                        segments.Add(new ArcSegment(ArcSegmentType.Line, en.X - st.X, en.Y - st.Y, 0.0));
                    }
                    else if (seg.TryGetArc(out Arc arc, tolerance))
                    {
                        AddArcSegment(segments, arc);
                    }
                    else
                    {
                        // A piece of the approximation that is still neither a line nor an arc is
                        // sampled.
                        FitAsPolyline(segments, seg, tolerance);
                    }
                }
            }
            else
            {
                FitAsPolyline(segments, curve, tolerance);
            }
        }

        private static void FitAsPolyline(List<ArcSegment> segments, Curve curve, double tolerance)
        {
            // The step count is the length divided by tolerance, with at least 10 steps. For
            // example, length 2 with tolerance 0.01 gives 200 steps, while length 0.05 gives 5,
            // which is raised to 10.
            int count = Math.Max(10, (int)(curve.GetLength() / tolerance));
            // Reparameterizes a copy so that i/count walks from start to end; the caller's curve
            // keeps its domain.
            curve = curve.DuplicateCurve();
            curve.Domain = new Interval(0.0, 1.0);
            Point3d lastPt = curve.PointAtStart;
            for (int i = 1; i <= count; i++)
            {
                double t = i / (double)count;
                Point3d pt = curve.PointAt(t);
                double dx = pt.X - lastPt.X;
                double dy = pt.Y - lastPt.Y;
                // Steps with both deltas within 1e-6 are skipped. lastPt still advances below, so
                // a skipped step's tiny displacement is not carried into the next segment.
                if (Math.Abs(dx) > 1e-6 || Math.Abs(dy) > 1e-6)
                {
                    segments.Add(new ArcSegment(ArcSegmentType.Line, dx, dy, 0.0));
                }
                lastPt = pt;
            }
        }
    }
}
