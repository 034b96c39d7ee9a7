/*
 * Extracts features from the test block with FeatureEngine and checks the type, face indices,
 * curves and log lines of each hole, pocket, boss, step and contour feature. It then copies every
 * extracted feature through GH_Feature.CastTo and checks that the fields read downstream come
 * across and that lists and curves are not shared with the original. Finally, it builds
 * HoleFeatures by hand and checks how DetermineProperties classifies them from their start and end
 * curves. ExtractFromBlock is the shared setup and runs ExtractFeatures before returning the
 * engine.
 */
using System.Collections.Generic;
using System.Linq;
using lornenor.FeatureEngine;
using lornenor.Types;
using Rhino.Geometry;
using Xunit;

namespace lornenor.Tests
{
    /// <summary>
    /// Behind the licence check of Extract Brep Features, the Create and the Check components:
    /// FeatureEngine on the test block, the features' DetermineProperties and their copies.
    /// Faces of the block: 0,1 sides, 2 bottom, 3 back, 4 front, 5 step floor, 6 step wall, 7 top,
    /// 8 hole, 9-12 pocket walls, 13 pocket floor, 14 boss wall, 15 boss top.
    /// </summary>
    public class FeatureEngineTests
    {
        /// <summary>
        /// A new engine and block are made on each call, so when one test changes a feature (such
        /// as setting HasIsland) this cannot affect another test.
        /// </summary>
        private static FeatureEngine.FeatureEngine ExtractFromBlock()
        {
            // As ExtractBFeaturesComponent does: the target brep and a null intersection brep.
            var engine = new FeatureEngine.FeatureEngine(TestPart.MakeBlock(), null);
            engine.ExtractFeatures();
            return engine;
        }

        /// <summary>
        /// This fails the test unless the curve is exactly a circle, and it returns that circle for
        /// radius and centre checks.
        /// </summary>
        private static Circle CircleOf(Curve curve)
        {
            Assert.True(curve.TryGetCircle(out Circle circle));
            return circle;
        }

        [Fact]
        public void ExtractFeaturesFindsHolePocketBossStepAndContoursOfTheBlock()
        {
            var engine = ExtractFromBlock();
            var features = engine.ExtractedFeatures;

            // Assert.Single with a predicate requires exactly one hole feature, and IsType both
            // checks and casts it.
            var hole = Assert.IsType<HoleFeature>(Assert.Single(features, f => f.FeatureType == FeatureType.Hole));
            Assert.Equal(new[] { 8 }, hole.FaceIndices);
            Assert.Equal(HoleType.straight, hole.HoleType);
            Assert.Equal(HoleShape.Circular, hole.HoleShape);
            Circle start = CircleOf(hole.HoleStartCurve), end = CircleOf(hole.HoleEndCurve);
            Assert.Equal(4, start.Radius, 6);
            Assert.Equal(4, end.Radius, 6);
            Assert.True(start.Center.DistanceTo(new Point3d(85, 45, 40)) < 1e-6);
            // Both ends have radius 4, one at the top z = 40 and one at the bottom z = 0, which
            // makes a straight through-hole 40 deep.
            Assert.True(end.Center.DistanceTo(new Point3d(85, 45, 0)) < 1e-6);
            // The hole opens onto the bottom face 2 and the top face 7; the indices are sorted
            // because their order is not part of the check.
            Assert.Equal(new[] { 2, 7 }, hole.ParentFaceIndices.OrderBy(i => i));

            var pocket = Assert.IsType<PocketFeature>(Assert.Single(features, f => f.FeatureType == FeatureType.Pocket));
            Assert.Equal(PocketType.straight, pocket.PocketType);
            Assert.Equal(PocketShape.Rectangular, pocket.PocketShape);
            Assert.Equal(PocketBaseShape.Flat, pocket.PocketBaseShape);
            Assert.Equal(new[] { 13 }, pocket.BaseFacesIndices);
            Assert.Equal(new[] { 9, 10, 11, 12 }, pocket.OtherFacesIndices.OrderBy(i => i));
            Assert.Equal(7, pocket.ParentFaceIndex);
            // The parent face is the top, so its area matches the graph test: 4500 − 625 − 80π.
            Assert.Equal(100 * 45 - 25 * 25 - System.Math.PI * (16 + 64), pocket.ParentFace.GetArea(), 3);
            Assert.True(pocket.PocketEdgeLoopCurve.IsClosed);
            // The opening loop is the 25 x 25 square, so its length is 4 × 25 = 100.
            Assert.Equal(100, pocket.PocketEdgeLoopCurve.GetLength(), 6);

            var boss = Assert.IsType<BossFeature>(Assert.Single(features, f => f.FeatureType == FeatureType.Boss));
            Assert.Equal(BossShape.Circular, boss.BossShape);
            Assert.Equal(BossType.straight, boss.BossType);
            Assert.Equal(7, boss.BaseFaceIndex);
            Assert.Equal(new[] { 14 }, boss.WallFacesIndices);
            Assert.Equal(new[] { 15 }, boss.TopFacesIndices);
            Assert.Equal(new[] { 15 }, boss.ParentFaceIndices);
            Circle foot = CircleOf(boss.BossBaseCurve);
            Assert.Equal(8, foot.Radius, 6);
            // The boss foot lies on the top face at z = 40, with radius 8 and centre (60, 32).
            Assert.True(foot.Center.DistanceTo(new Point3d(60, 32, 40)) < 1e-6);
            // The top face's other inner loops are the boss's siblings: the hole and the pocket.
            Assert.Equal(new IFeatureBase[] { hole, pocket }, boss.BossSiblingFeatures.Values);

            var step = Assert.IsType<StepFeature>(Assert.Single(features, f => f.FeatureType == FeatureType.Step));
            Assert.Equal(new[] { 5, 6 }, step.FaceIndices);
            Assert.Equal(5, step.BaseFaceIndex);
            Assert.Equal(new[] { 6 }, step.WallFacesIndices);

            // The outer faces and the boss's top are contours; the top face carries the boss.
            var contours = features.OfType<FaceContourFeature>().ToList();
            // Faces 0 to 4 and the boss top 15 are contours, while the top face 7 is not.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 15 }, contours.Select(c => c.BaseFaceIndex).OrderBy(i => i));
            Assert.All(contours, c => Assert.Equal(FaceContourType.Planar, c.OuterContourType));
            var bottom = contours.Single(c => c.BaseFaceIndex == 2);
            // The bottom's single access vector must be +Z to within 1e-9, which is the reverse of
            // that face's −Z normal.
            Assert.True((Assert.Single(bottom.FaceAccessVectors).AccessVector - Vector3d.ZAxis).Length < 1e-9);
            // Hole, pocket, boss and step make 4 features, and with 6 contours that gives 10, so
            // nothing else may be extracted.
            Assert.Equal(4 + contours.Count, features.Count);

            var logs = engine.Logs;
            // The log lines are matched as whole strings, so any change to their wording or counts
            // breaks these checks.
            Assert.Contains("Inner loop creates a Hole (walls connect to 1 other surface(s))", logs);
            Assert.Contains("Inner loop creates a Pocket with 1 base face(s) and 4 wall face(s)", logs);
            Assert.Contains("Face 7 creates a Boss with 1 wall face(s)", logs);
            Assert.Contains("Total Planar Surface Contours Found: 6", logs);
            Assert.Contains("Creating StepFeature with 2 connected faces: [5, 6]", logs);
        }

        [Fact]
        public void FeatureCastsCloneEveryFieldTheirUsersRead()
        {
            foreach (var feature in ExtractFromBlock().ExtractedFeatures)
            {
                // As Grasshopper hands a feature on: the goo casts it to IFeatureBase.
                IFeatureBase copy = null;
                // CastTo must succeed and must fill copy with a separate object carrying the same
                // face indices.
                Assert.True(new GH_Feature(feature).CastTo(ref copy));
                Assert.NotSame(feature, copy);
                Assert.Equal(feature.FaceIndices, copy.FaceIndices);
                switch (feature)
                {
                    case BossFeature boss:
                        var bossCopy = (BossFeature)copy;
                        Assert.Equal(boss.ParentFaceIndices, bossCopy.ParentFaceIndices);
                        // Only the sibling dictionary keys are compared; the sibling values are
                        // not checked here.
                        Assert.Equal(boss.BossSiblingFeatures.Keys, bossCopy.BossSiblingFeatures.Keys);
                        Assert.Equal(boss.BossShape, bossCopy.BossShape);
                        break;
                    case HoleFeature hole:
                        var holeCopy = (HoleFeature)copy;
                        Assert.Equal(hole.ParentFaceIndices, holeCopy.ParentFaceIndices);
                        // The start curve must be a separate object, while the end curve must keep
                        // its length to within 9 places.
                        Assert.NotSame(hole.HoleStartCurve, holeCopy.HoleStartCurve);
                        Assert.Equal(hole.HoleEndCurve.GetLength(), holeCopy.HoleEndCurve.GetLength(), 9);
                        break;
                    case PocketFeature pocket:
                        var pocketCopy = (PocketFeature)copy;
                        Assert.Equal(pocket.ParentFaceIndex, pocketCopy.ParentFaceIndex);
                        Assert.NotNull(pocketCopy.ParentFace);
                        Assert.Equal(pocket.BaseFacesIndices, pocketCopy.BaseFacesIndices);
                        Assert.Equal(pocket.PocketEdgeLoopIndices, pocketCopy.PocketEdgeLoopIndices);
                        // Adding −1 to the copy's list and then checking the original proves that
                        // the two lists are not the same object.
                        pocketCopy.PocketEdgeLoopIndices.Add(-1);
                        Assert.DoesNotContain(-1, pocket.PocketEdgeLoopIndices);
                        // HasIsland is set on the original only after the cast, and then Clone
                        // must carry it over.
                        pocket.HasIsland = true;
                        Assert.True(((PocketFeature)pocket.Clone()).HasIsland);
                        break;
                    case StepFeature step:
                        var stepCopy = (StepFeature)copy;
                        Assert.Equal(step.BaseFaceIndex, stepCopy.BaseFaceIndex);
                        Assert.Equal(step.BaseAccessVectors.Keys, stepCopy.BaseAccessVectors.Keys);
                        break;
                }
            }
        }

        [Fact]
        public void HandMadeHoleIsClassifiedFromItsEndCurves()
        {
            // As Create Hole Feature builds one: the wall faces plus start and end curves.
            Brep block = TestPart.MakeBlock();
            // This mimics Create Hole Feature: it copies face 8 as the only wall, sets the given
            // end curves and calls DetermineProperties.
            HoleFeature Hole(Curve start, Curve end)
            {
                var hole = new HoleFeature { AllFaces = new List<Brep> { block.Faces[8].DuplicateFace(false) }, HoleStartCurve = start, HoleEndCurve = end };
                hole.DetermineProperties();
                return hole;
            }
            // Ring makes a circle of the given radius around the centre, in the plane normal to
            // the vector.
            Curve Ring(Point3d centre, Vector3d normal, double radius) => new ArcCurve(new Circle(new Plane(centre, normal), radius));
            Point3d top = new Point3d(85, 45, 40), bottom = new Point3d(85, 45, 0);

            // The start has radius 5 and the end radius 4, which makes the hole tapered.
            var tapered = Hole(Ring(top, Vector3d.ZAxis, 5), Ring(bottom, Vector3d.ZAxis, 4));
            Assert.Equal((HoleType.tapered, HoleShape.Circular), (tapered.HoleType, tapered.HoleShape));

            var tilted = new Vector3d(1, 0, 1);
            // Both rings have radius 5 but lie normal to (1, 0, 1), which is 45° off Z, so the
            // hole is inclined.
            var inclined = Hole(Ring(top, tilted, 5), Ring(bottom, tilted, 5));
            Assert.Equal((HoleType.inclined, HoleShape.Circular), (inclined.HoleType, inclined.HoleShape));

            // The polyline is a closed 10 x 10 square at z = 0, around the hole axis.
            var square = new PolylineCurve(new[] { new Point3d(80, 40, 0), new Point3d(90, 40, 0), new Point3d(90, 50, 0), new Point3d(80, 50, 0), new Point3d(80, 40, 0) });
            // A circular start with a square end is classified as other in both type and shape.
            var mixed = Hole(Ring(top, Vector3d.ZAxis, 5), square);
            Assert.Equal((HoleType.other, HoleShape.Other), (mixed.HoleType, mixed.HoleShape));

            // With no end curve the type is None, while the square start still makes the shape
            // Rectangular.
            var blind = Hole(square, null);
            Assert.Equal((HoleType.None, HoleShape.Rectangular), (blind.HoleType, blind.HoleShape));
        }
    }
}
