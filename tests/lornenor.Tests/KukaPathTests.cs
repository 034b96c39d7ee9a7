using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using lornenor.AllConfig;
using lornenor.FeatureEngine;
using lornenor.ToolDataModels;
using lornenor.ToolPathGenerator;
using lornenor.Types;
using lornenor.Utilities;
using Xunit;

namespace lornenor.Tests
{
    /// <summary>
    /// The Create KUKA Plane List job behind the licence check: each generator on its feature of the
    /// test part, with its home found and oriented and the path settings handed on, as the component
    /// does; and the moves between face homes.
    /// </summary>
    public class KukaPathTests
    {
        private static readonly Brep Part = TestPart.MakeBlock();
        private static readonly List<IFeatureBase> Features = Extract();
        private static readonly List<ToolDefinition> Library = ToolDefinition.LoadFromDirectory(TestPart.ToolsFolder).ToList();

        /// <summary>The stock the part is cut from: its box, 10 mm longer at the x = 100 end.</summary>
        private static readonly Brep Stock = new BoundingBox(new Point3d(0, 0, 0), new Point3d(110, 60, 50)).ToBrep();

        private static List<IFeatureBase> Extract()
        {
            var engine = new FeatureEngine.FeatureEngine(Part);
            engine.ExtractFeatures();
            return engine.ExtractedFeatures;
        }

        /// <summary>
        /// KUKA Config's output (PlaneInterval 4) as the Plane List reads it: through the config goo,
        /// copied as the host copies data.
        /// </summary>
        private static List<IConfigBase> PathSettings()
        {
            var goo = (GH_Config)new GH_Config(new PathConfig { PlaneInterval = 4 }).Duplicate();
            PathConfig config = null;
            Assert.True(goo.CastTo(ref config));
            return new List<IConfigBase> { config };
        }

        /// <summary>The home of a face, 100 off the stock along its normal, oriented as the component does.</summary>
        private static Plane Home(int face) =>
            ToolPathUtility.OrientHomePlane(MovePathUtility.SearchHomePositionForFace(Part.Faces[face], Stock, 100));

        private static void AssertPlane(Point3d origin, Vector3d z, Plane plane)
        {
            Assert.True(origin.DistanceTo(plane.Origin) < 1e-6, $"{origin} != {plane.Origin}");
            Assert.True((z - plane.ZAxis).Length < 1e-9, $"{z} != {plane.ZAxis}");
        }

        /// <summary>First and last targets are moves on the home plane, straight above the given points.</summary>
        private static void AssertApproachAndRetract(List<ToolPathPlaneModel> models, Plane home, Point3d first, Point3d last)
        {
            Assert.Equal(ToolPathType.Move, models[0].ToolPathType);
            Assert.Equal(ToolPathType.Move, models[models.Count - 1].ToolPathType);
            Assert.All(models.Skip(1).Take(models.Count - 2), m => Assert.NotEqual(ToolPathType.Move, m.ToolPathType));
            AssertPlane(home.ClosestPoint(first), home.ZAxis, models[0].ToolPathPlane);
            AssertPlane(home.ClosestPoint(last), home.ZAxis, models[models.Count - 1].ToolPathPlane);
        }

        [Fact]
        public void HoleIsPeckDrilledFromTheTopWithTheMarginBelow()
        {
            var hole = Features.OfType<HoleFeature>().Single();
            Plane home = Home(7);
            Assert.Equal(150.0, home.OriginZ, 9);

            // The shipped DRILL_8 fits the 8 mm hole and is preferred to the end mill.
            var gen = new HoleToolPathGenerator(hole, Library, new List<int>(), home) { allConfigs = PathSettings() };
            gen.GenerateToolPath();
            Assert.Empty(gen.errorMessages);
            Assert.Equal("DRILL_8", gen.toolIDUsed);
            Assert.All(gen.toolPathModels, m => Assert.Equal("DRILL_8", m.ToolID));
            Assert.All(gen.toolPathPlaneModels, m => Assert.Equal("DRILL_8", m.ToolID));
            Assert.Equal(new[] { 8 }, gen.currentProcessedFaces);

            // 40 deep plus the drill's margin of 2: pecks of 6.5, each backed off 10, then to z -2.
            var cuts = gen.toolPathModels.Where(m => m.ToolPathType == ToolPathType.LineCut).Select(m => m.ToolPathCurve).ToList();
            Assert.Equal(13, cuts.Count);
            Assert.Equal(new[] { 33.5, 43.5, 27.0, 37.0 }, cuts.Take(4).Select(c => Math.Round(c.PointAtEnd.Z, 9)));
            Assert.Equal(-2.0, cuts.Last().PointAtEnd.Z, 9);

            // Planes on the axis, every 4 along each peck, facing out of the hole (the tool points down).
            Assert.Equal(gen.planeList.Select(p => p.Origin), gen.toolPathPlaneModels.Select(m => m.ToolPathPlane.Origin));
            Assert.All(gen.planeList, p => AssertPlane(new Point3d(85, 45, p.OriginZ), Vector3d.ZAxis, p));
            Assert.Equal(new[] { 40.0, 36.0, 33.5, 37.5, 41.5, 43.5, 33.5 }, gen.planeList.Skip(1).Take(7).Select(p => Math.Round(p.OriginZ, 9)));
            AssertApproachAndRetract(gen.toolPathPlaneModels, home, new Point3d(85, 45, 40), new Point3d(85, 45, -2));

            // A drill too short for the 42 mm is refused with its message.
            var shortDrill = (ToolDefinition)Library.Single(t => t.ToolId == "DRILL_8").Clone();
            shortDrill.Physical.TotalLength = 41;
            var tooShort = new HoleToolPathGenerator((HoleFeature)hole.Clone(), new List<ToolDefinition> { shortDrill }, new List<int>(), home);
            tooShort.GenerateToolPath();
            Assert.Equal(new[] { "穴の深さ 42 はドリルの深さ 41 より大きい場合があります。" }, tooShort.errorMessages);
            Assert.Empty(tooShort.planeList);
            Assert.Equal("", tooShort.toolIDUsed);
            Assert.Empty(tooShort.currentProcessedFaces);
        }

        [Fact]
        public void PocketIsMilledInRingsLayerByLayer()
        {
            var pocket = Features.OfType<PocketFeature>().Single();
            Plane home = Home(7);
            var gen = new PocketToolPathGenerator(pocket, Library, new List<int>(), home) { allConfigs = PathSettings() };
            gen.GenerateToolPath();
            Assert.Empty(gen.errorMessages);
            Assert.Equal("ENDMILL_10", gen.toolIDUsed);
            Assert.All(gen.toolPathPlaneModels, m => Assert.Equal("ENDMILL_10", m.ToolID));
            Assert.Equal(new[] { 13 }, gen.currentProcessedFaces);

            // The 25 x 25 pocket, 15 deep: one ring a tool radius in from the walls on each 5 mm layer,
            // with lifts to 5 above the opening between layers.
            var rings = gen.toolPathModels.Select(m => m.ToolPathCurve).Where(c => c.IsClosed).ToList();
            Assert.Equal(new[] { 35.0, 30.0, 25.0 }, rings.Select(r => Math.Round(r.PointAtStart.Z, 9)));
            Assert.All(rings, r =>
            {
                var box = r.GetBoundingBox(true);
                Assert.Equal((25.0, 30.0, 40.0, 45.0), (Math.Round(box.Min.X, 9), Math.Round(box.Min.Y, 9), Math.Round(box.Max.X, 9), Math.Round(box.Max.Y, 9)));
            });
            Assert.Equal(45.0, gen.planeList.Skip(1).Take(gen.planeList.Count - 2).Max(p => p.OriginZ), 9);

            // Planes every 4 along the passes, all facing out of the pocket.
            Assert.All(gen.planeList, p => Assert.True((p.ZAxis - Vector3d.ZAxis).Length < 1e-9));
            var firstRing = gen.planeList.Skip(1).TakeWhile(p => Math.Abs(p.OriginZ - 35) < 1e-9).ToList();
            Assert.Equal(16, firstRing.Count);
            Assert.All(firstRing.Zip(firstRing.Skip(1), (a, b) => a.Origin.DistanceTo(b.Origin)), d => Assert.True(d <= 4 + 1e-9));
            Assert.Equal(new[] { 25.0, 29.0, 33.0, 37.0 }, firstRing.Take(4).Select(p => Math.Round(p.OriginX, 9)));
            AssertApproachAndRetract(gen.toolPathPlaneModels, home, new Point3d(25, 30, 35), new Point3d(25, 30, 25));

            // A pocket whose floor an earlier feature has cut is left out.
            var again = new PocketToolPathGenerator(pocket, Library, gen.currentProcessedFaces, home);
            again.GenerateToolPath();
            Assert.Empty(again.planeList);
        }

        [Fact]
        public void ContourSawsOnlyTheFaceLeftInsideTheStockAndMillsRoundFaces()
        {
            var settings = PathSettings();
            foreach (var contour in Features.OfType<FaceContourFeature>())
            {
                var gen = new ContourToolPathGenerator(contour, Library, new List<int>(), Home(contour.BaseFaceIndex), Stock) { allConfigs = settings };
                gen.GenerateToolPath();
                Assert.Empty(gen.errorMessages);
                // The faces lying on the stock need no cut.
                if (contour.BaseFaceIndex != 1)
                {
                    Assert.Empty(gen.planeList);
                    continue;
                }

                // The end face x = 100, 10 mm inside the 110 mm stock: passes of the saw along the
                // face, 10 past the stock at each end, each 14.5 deeper than the one before, the blade
                // set off the face by its thickness and facing out of the part.
                Assert.Equal("SAW_300", gen.toolIDUsed);
                Assert.Equal(new[] { 1 }, gen.currentProcessedFaces);
                Assert.All(gen.toolPathPlaneModels, m => Assert.Equal("SAW_300", m.ToolID));
                var cuts = gen.toolPathPlaneModels.Skip(1).Take(gen.toolPathPlaneModels.Count - 2).Select(m => m.ToolPathPlane).ToList();
                Assert.Equal(12, cuts.Count);
                Assert.All(cuts, p => Assert.True(Math.Abs(Math.Abs(p.OriginX - 100) - 4) < 1e-9 && (p.ZAxis - Vector3d.XAxis).Length < 1e-9));
                Assert.All(cuts, p => Assert.Contains(Math.Round(p.OriginY, 9), new[] { -10.0, 70.0 }));
                // Blade centre 150 above the cut line: the first pass grazes the stock top, the
                // deepest reaches below its bottom.
                var heights = cuts.Select(p => Math.Round(p.OriginZ - 150, 9)).Distinct().ToList();
                Assert.Equal(new[] { 50.0, 35.5, 21.0, 6.5, -8.0, -22.5 }, heights);
                Plane home = Home(1);
                Assert.Equal(210.0, home.OriginX, 9);
                AssertApproachAndRetract(gen.toolPathPlaneModels, home, cuts[0].Origin, cuts[cuts.Count - 1].Origin);
            }

            // A round end face, bounded by one closed edge, still gives the two horizontal sides of its box, higher first.
            Brep disc = Brep.CreatePlanarBreps(new Curve[] { new ArcCurve(new Circle(new Plane(new Point3d(0, 30, 20), Vector3d.XAxis), 10)) }, TestPart.Tol)[0];
            var sides = ContourUtility.SelectSawCutLinesBoundingBox(disc.Faces[0], disc, disc);
            Assert.Equal(new[] { 30.0, 10.0 }, sides.Select(l => Math.Round(l.From.Z, 9)));
            Assert.All(sides, l => Assert.Equal(20.0, l.Length, 9));

            // A round face 10 high, which no saw cuts, is milled in passes one step-over (5) apart across its height.
            var arc = new ArcCurve(new Arc(new Circle(Plane.WorldXY, 20), new Interval(-Math.PI / 2, Math.PI / 2)));
            var round = new FaceContourFeature { BaseFace = Surface.CreateExtrusion(arc, new Vector3d(0, 0, 10)).ToBrep() };
            round.DetermineProperties();
            var mill = new ContourToolPathGenerator(round, Library, new List<int>(), new Plane(new Point3d(120, 0, 5), Vector3d.XAxis), null);
            mill.GenerateToolPath();
            Assert.Equal("ENDMILL_10", mill.toolIDUsed);
            Assert.Equal(new[] { 0.0, 5.0 }, mill.planeList.Skip(1).Take(mill.planeList.Count - 2).Select(p => Math.Round(p.OriginZ, 9)).Distinct());
        }

        [Fact]
        public void MoveBetweenFaceHomesGoesAroundThePart()
        {
            // The contour faces that serve as homes: the Plane List drops those facing down.
            var faces = Features.OfType<FaceContourFeature>().Where(f => f.BaseFaceIndex != 2).ToList();
            Plane front = Home(4), back = Home(3);
            AssertPlane(new Point3d(50, -100, 12.5), -Vector3d.YAxis, front);
            AssertPlane(new Point3d(50, 160, 20), Vector3d.YAxis, back);
            Assert.True(Hits(new[] { front.Origin, back.Origin }));

            int backIndex = faces.FindIndex(f => f.BaseFaceIndex == 3);
            var moves = MovePathUtility.FaceHomeToFaceHomeSmoothMovement(front, back, backIndex, Stock, faces);
            Assert.All(moves, p => Assert.True(p.IsValid));
            // It leaves with the front's pose and arrives at the back's home with its pose.
            AssertPlane(front.Origin, front.ZAxis, moves[0]);
            AssertPlane(back.Origin, back.ZAxis, moves[moves.Count - 1]);
            Assert.False(Hits(moves.Select(p => p.Origin).Append(back.Origin).ToArray()));

            bool Hits(Point3d[] route)
            {
                var legs = route.Zip(route.Skip(1), (a, b) => (a, b)).Where(l => l.a.DistanceTo(l.b) > 1e-9);
                return legs.Any(l => Intersection.CurveBrep(new LineCurve(l.a, l.b), Stock, 0.001, out Curve[] overlaps, out Point3d[] points)
                    && (overlaps.Length > 0 || points.Length > 0));
            }
        }
    }
}
