/*
 * Runs ArcFitting.FitCurve on an outline joined from lines and arcs, on its reverse, on a
 * three-quarter arc and on a reversed circle, and runs OffsetHoleCurveInward on a circle in both
 * directions. FitCurve returns segments holding a Type, relative DeltaX and DeltaY, and a signed
 * Radius: counter-clockwise arcs carry a negative radius and clockwise arcs a positive one.
 */
using System.Linq;
using lornenor.DataModels;
using lornenor.Utilities;
using Rhino.Geometry;
using Xunit;

namespace lornenor.Tests
{
    /// <summary>
    /// The plug-in's curve utilities on outlines of lines and arcs.
    /// </summary>
    public class CurveUtilityTests
    {
        [Fact]
        public void FitCurveGivesTheSegmentsTheBiesseWriterWrites()
        {
            // A 40 x 20 outline with two rounded corners of radius 5, counter-clockwise.
            var arc1 = new Arc(new Point3d(35, 0, 0), new Point3d(35 + 5 * System.Math.Sqrt(0.5), 5 - 5 * System.Math.Sqrt(0.5), 0), new Point3d(40, 5, 0));
            // The second corner runs from (40, 15) through its 45° midpoint to (35, 20) around the
            // centre (35, 15).
            var arc2 = new Arc(new Point3d(40, 15, 0), new Point3d(35 + 5 * System.Math.Sqrt(0.5), 15 + 5 * System.Math.Sqrt(0.5), 0), new Point3d(35, 20, 0));
            Curve[] pieces =
            {
                new LineCurve(new Point3d(0, 0, 0), new Point3d(35, 0, 0)), new ArcCurve(arc1),
                new LineCurve(new Point3d(40, 5, 0), new Point3d(40, 15, 0)), new ArcCurve(arc2),
                new LineCurve(new Point3d(35, 20, 0), new Point3d(0, 20, 0)), new LineCurve(new Point3d(0, 20, 0), new Point3d(0, 0, 0)),
            };
            // Single throws unless the six pieces join into one curve, so each piece must start
            // where the one before it ends.
            Curve outline = Curve.JoinCurves(pieces).Single();
            Assert.True(outline.IsClosed);

            var segments = ArcFitting.FitCurve(outline);
            Assert.Equal(new[] { ArcSegmentType.Line, ArcSegmentType.CCW, ArcSegmentType.Line, ArcSegmentType.CCW, ArcSegmentType.Line, ArcSegmentType.Line },
                segments.Select(s => s.Type).ToArray());
            // The first arc goes from (35, 0) to (40, 5), so both deltas are 5, and it turns
            // counter-clockwise, which gives a radius of −5.
            Assert.Equal(5.0, segments[1].DeltaX, 6);
            Assert.Equal(5.0, segments[1].DeltaY, 6);
            Assert.Equal(-5.0, segments[1].Radius, 6);
            // Segment 4 is the top line from (35, 20) to (0, 20), so its DeltaX is −35.
            Assert.Equal(-35.0, segments[4].DeltaX, 6);
            // On a closed outline the relative moves cancel out: in x, 35 + 5 + 0 − 5 − 35 + 0 =
            // 0, and in y, 0 + 5 + 10 + 5 + 0 − 20 = 0.
            Assert.Equal(0.0, segments.Sum(s => s.DeltaX), 6);
            Assert.Equal(0.0, segments.Sum(s => s.DeltaY), 6);

            // Run the other way round, the arcs turn clockwise with a positive radius.
            var reversed = outline.DuplicateCurve();
            reversed.Reverse();
            var back = ArcFitting.FitCurve(reversed);
            // After reversing, both corners are clockwise with a radius of +5, and the count of 2
            // rules out extra arcs.
            Assert.Equal(2, back.Count(s => s.Type == ArcSegmentType.CW && System.Math.Abs(s.Radius - 5) < 1e-6));

            // An arc of more than half a turn, and a whole circle run clockwise, keep their direction.
            var threeQuarters = ArcFitting.FitCurve(new ArcCurve(new Arc(new Circle(Plane.WorldXY, 5), new Interval(0, 1.5 * System.Math.PI)))).Single();
            // This is a 270° counter-clockwise arc on WorldXY, and its radius is rounded so that
            // the tuple compares exactly.
            Assert.Equal((ArcSegmentType.CCW, -5.0), (threeQuarters.Type, System.Math.Round(threeQuarters.Radius, 6)));
            Curve circle = new ArcCurve(new Circle(Plane.WorldXY, 5));
            circle.Reverse();
            // A circle on WorldXY runs counter-clockwise, so reversing it must produce a single CW
            // segment.
            Assert.Equal(ArcSegmentType.CW, ArcFitting.FitCurve(circle).Single().Type);
        }

        [Fact]
        public void OffsetHoleCurveInwardGivesTheToolCentreCircle()
        {
            // Both orientations are run to show that the inward offset does not depend on the
            // direction of the circle.
            foreach (bool reversed in new[] { false, true })
            {
                Curve hole = new ArcCurve(new Circle(new Plane(new Point3d(85, 45, 40), Vector3d.ZAxis), 5));
                if (reversed) hole.Reverse();
                Curve centre = hole.OffsetHoleCurveInward(2);
                Assert.True(centre.TryGetCircle(out Circle circle));
                // The circle of radius 5 offset inward by 2 gives radius 3 with the same centre.
                Assert.Equal(3.0, circle.Radius, 6);
                Assert.Equal(0.0, circle.Center.DistanceTo(new Point3d(85, 45, 40)), 6);
            }
        }
    }
}
