/*
 * Builds a test block, extracts its features, runs them through the fabrication generators and the
 * sorter, and writes the result with BiesseISOWriter, then checks operation values and exact
 * program text. Each test rebuilds the block through PartFeatures, so no geometry is shared; only
 * the tool Library is loaded once and shared. The order the tests follow is generate, sort, add to
 * a FabOperationList in that order, then call Generate on a writer built from the list. The writer
 * test builds its operations by hand, and the last test reaches a non-public component method
 * through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Rhino.Geometry;
using lornenor.Components.Path;
using lornenor.DataModels;
using lornenor.FabToolPathGenerator;
using lornenor.FeatureEngine;
using lornenor.ToolDataModels;
using lornenor.Utilities;
using lornenor.Writers;
using Xunit;

namespace lornenor.Tests
{
    /// <summary>
    /// The Biesse jobs behind the licence check: Create Biesse Operations on the test part (material
    /// box, generators, sorter) and Generate BiesseISO Code on its operations and on operations
    /// built as the Drill, Saw, Route, Pocket and 5-Axis components build them.
    /// </summary>
    public class BiesseTests
    {
        /// <summary>
        /// Loaded once for the class. Tests pick tools by position (Library[0] as the drill, [1] as
        /// the endmill, [2] as the saw), so a change in the folder's load order changes which tool
        /// each test gets.
        /// </summary>
        private static readonly List<ToolDefinition> Library = ToolDefinition.LoadFromDirectory(TestPart.ToolsFolder).ToList();

        /// <summary>Runs each feature through its generator, as Create Biesse Operations does.</summary>
        private static List<FabOperation> Generate(IEnumerable<IFeatureBase> features, List<ToolDefinition> tools,
            double thickness, List<string> messages)
        {
            // The local Add captures ops and messages. Each feature's errors are appended before
            // its warnings.
            var ops = new List<FabOperation>();
            void Add(List<FabOperation> made, List<string> errors, List<string> warnings)
            {
                ops.AddRange(made);
                messages.AddRange(errors.Concat(warnings));
            }
            foreach (var feature in features)
            {
                // A feature that matches none of the five cases is skipped with no operation and
                // no message. Every generator gets the same tool list and thickness.
                switch (feature)
                {
                    case FaceContourFeature c: { var g = new FabContourGenerator(c, tools, thickness); Add(g.GenerateOperations(), g.errorMessages, g.warningMessages); break; }
                    case HoleFeature h: { var g = new FabHoleGenerator(h, tools, thickness); Add(g.GenerateOperations(), g.errorMessages, g.warningMessages); break; }
                    case PocketFeature p: { var g = new FabPocketGenerator(p, tools, thickness); Add(g.GenerateOperations(), g.errorMessages, g.warningMessages); break; }
                    case BossFeature b: { var g = new FabBossGenerator(b, tools, thickness); Add(g.GenerateOperations(), g.errorMessages, g.warningMessages); break; }
                    case StepFeature t: { var g = new FabStepGenerator(t, tools, thickness); Add(g.GenerateOperations(), g.errorMessages, g.warningMessages); break; }
                }
            }
            return ops;
        }

        private static List<IFeatureBase> PartFeatures(out Brep block)
        {
            // ExtractFeatures must run before ExtractedFeatures is read. The block is handed back
            // so the caller can measure it.
            block = TestPart.MakeBlock();
            var engine = new lornenor.FeatureEngine.FeatureEngine(block, null);
            engine.ExtractFeatures();
            return engine.ExtractedFeatures;
        }

        /// <summary>Every "KEY=000000001234" pointer of a station header lands on its "[KEY0n]" section.</summary>
        private static void AssertPointers(string iso)
        {
            // Multiline lets ^ and $ match at each line. A pointer is a word key, '=' and exactly
            // twelve digits.
            var pointers = Regex.Matches(iso, @"^(\w+)=(\d{12})$", RegexOptions.Multiline);
            // The count is fixed for both programs tested here, so adding or dropping a header
            // pointer means updating this figure.
            Assert.Equal(55, pointers.Count);
            foreach (Match m in pointers)
            {
                // Searching backwards from the pointer finds the nearest preceding station header.
                // The 7 skips "[CENTRO" to read its two-character number. For example, UTENSILI=…
                // under "[CENTRO05]" must point at "[UTENSILI05]".
                int station = iso.LastIndexOf("[CENTRO", m.Index, StringComparison.Ordinal);
                string key = "[" + m.Groups[1].Value + iso.Substring(station + 7, 2) + "]";
                // The twelve-digit value is read as a character offset from the start of the whole
                // program text.
                Assert.StartsWith(key, iso.Substring(int.Parse(m.Groups[2].Value)));
            }
        }

        [Fact]
        public void PartGivesSawCutsHoleDrillAndPocketSpiralAndACompleteProgram()
        {
            var features = PartFeatures(out Brep block);
            // The material box comes from the block's bounding box, so width, length and thickness
            // are 100, 60 and 50.
            MaterialDef material = MaterialBoxAnalyzer.Analyze(block.GetBoundingBox(true).ToBrep(), 5);
            Assert.Equal((100.0, 60.0, 50.0), (material.Width, material.Length, material.Thickness));

            var messages = new List<string>();
            // Messages are compared after an ordinal sort, so the test does not depend on the
            // order the generators report in.
            var ops = FabOperationSorter.Sort(Generate(features, Library, material.Thickness, messages));

            // Boss and step have no job yet.
            Assert.Equal(new[] { "Boss feature fab generation is not yet implemented.", "Step feature fab generation is not yet implemented." },
                messages.OrderBy(m => m, StringComparer.Ordinal));

            // Saw cuts along the horizontal edges of the bottom and side faces first, then the drill, the pocket last.
            Assert.Equal(12, ops.Count);
            // The cast throws, and so fails the test, if any of the first ten operations is not a
            // SawOp.
            Assert.All(ops.Take(10), op => Assert.Equal(("SAW_300", 90.0), (op.Tool.ToolId, ((SawOp)op).BAngle)));
            // Single fails on zero or several matches, so the id must be unique.
            var bottomFront = ops.OfType<SawOp>().Single(s => s.OperationId == "contour_saw_2_0");
            Assert.Equal((new Point3d(0, 0, 0), new Point3d(100, 0, 0)), (bottomFront.CutLine.From, bottomFront.CutLine.To));
            Assert.Equal((180.0, -150.0, 0.0, -209.0, 400.0, 14.5),
                (bottomFront.CAngle, bottomFront.QX, bottomFront.QY, bottomFront.QZ, bottomFront.DDX, bottomFront.DepthPerPass));

            // The 8 mm through hole takes DRILL_8, straight down from the top face: B 0, not the head turned up.
            var hole = Assert.IsType<DrillOp>(ops[10]);
            Assert.Equal(("DRILL_8", new Point3d(85, 45, 40)), (hole.Tool.ToolId, hole.Position));
            // StartZ is rounded because it is computed in floating point. It follows the form used
            // for the drill in the writer test: -(50/2 + 3.08) = -28.08.
            Assert.Equal((0.0, 0.0, 40.0, -28.08, 6.5), (hole.CAngle, hole.BAngle, hole.Depth, Math.Round(hole.StartZ, 9), hole.PeckCycle.StepDown));

            var pocket = Assert.IsType<SurfaceOp>(ops[11]);
            Assert.Equal("ENDMILL_10", pocket.Tool.ToolId);
            Assert.Equal((0.0, 0.0, 5.0), (pocket.CAngle, pocket.BAngle, pocket.StepOver));
            Assert.Equal(new Point3d(32.5, 37.5, 25), pocket.StartPosition);
            // The two side lengths differ by 5.0, the step-over asserted above.
            Assert.Equal(new[] { 2.5, 7.5 }, pocket.Spirals.Select(s => s.SideLength));
            BoundingBox inset = pocket.Boundary.GetBoundingBox(true);
            // Rounding absorbs offset error. The inset boundary is a 15 by 15 square from (25, 30)
            // to (40, 45).
            Assert.Equal((25.0, 30.0, 40.0, 45.0), (Math.Round(inset.Min.X, 6), Math.Round(inset.Min.Y, 6), Math.Round(inset.Max.X, 6), Math.Round(inset.Max.Y, 6)));

            var list = new FabOperationList(material);
            ops.ForEach(list.Add);
            // The third argument appears under [ATTREZZAGGIO01]. The writer test omits it and gets
            // "%" there instead.
            string iso = new BiesseISOWriter(list, new MachineProfile(), "TP1=SAW_300").Generate();

            // Line endings are normalised so the prefix check holds with either separator.
            Assert.StartsWith("[COMMENTO]\n; PP(ROV MULTICENTRO) 3.0.7.624\n", iso.Replace("\r\n", "\n"));
            AssertPointers(iso);
            // LY and PLPZ carry the material length 60 and thickness 50.
            Assert.Contains("N10  G71 HC=1 LY=60.000 PLPZ=50.000 PCSG=0.000 PDM=0 PUOS=5 NFIL=2", iso);
            Assert.Contains("LZ=50.000 LX=100.000", iso);
            // The expected text mixes Environment.NewLine after the header with "\n" between tool
            // names, and the assertion depends on both.
            Assert.Contains("[UTENSILI05]" + Environment.NewLine + "SAW_300\nDRILL_8\nENDMILL_10", iso);
            Assert.Contains("[ATTREZZAGGIO01]" + Environment.NewLine + "TP1=SAW_300", iso);
            Assert.Contains("[ATTREZZAGGIO05]" + Environment.NewLine + "%", iso);

            // One tool change and one block per operation, with its coordinates.
            Assert.Equal(10, Regex.Matches(iso, "PAN=1 ST1=\"SAW_300\" ST2=\"NULL\" ST4=\"NULL\" L=PCUA").Count);
            // Cast turns the matches into a sequence for Single, which fails unless exactly one
            // ENDMILL_10 change exists.
            Assert.Single(Regex.Matches(iso, "PAN=1 ST1=\"ENDMILL_10\" ST2=\"NULL\" ST4=\"NULL\" L=PCUA").Cast<Match>());
            Assert.Equal(10, Regex.Matches(iso, "L=GPRELAMA5AX").Count);
            // The nine saw cuts after the first keep the blade and start the spindle the cleanup stopped.
            Assert.Equal(9, Regex.Matches(iso, "FX=100 FY=100 C=PANC B=90.0 M3 S=4500").Count);
            // These figures are the QX, QY, QZ and DDX values asserted on the bottom-front cut.
            Assert.Contains("QX=-150.000 QY=0.0 QZ=-209.0 QAX=-150.000 QAY=0.0 DDX=400.0", iso);
            Assert.Contains("G1 XI=400.0*PAA F=8.0", iso);
            Assert.Single(Regex.Matches(iso, "PAN=1 ST1=\"DRILL_8\" ST2=\"NULL\" ST4=\"NULL\" L=PCUA").Cast<Match>());
            Assert.Contains("ANC=0.00000 PAN=1 UT=0 ST1=\"\" L=GPREPTP", iso);
            Assert.Contains("X=85.000 Y=45.000 G1 G300 G280 B=0.00000", iso);
            // Singleline lets .*? span lines, and the lazy match stops at the first end marker
            // after the bore start, isolating the one drill block.
            string bore = Regex.Match(iso, "X=85.000 Y=45.000 Z=-28.080 G1 G300 ;.*?SPEGNIMENTO", RegexOptions.Singleline).Value;
            // The first plunge covers the 28.08 StartZ distance. Pecks then go 6.5 deeper each
            // time up to 39, and the last goes to the 40 depth, making seven downward moves at
            // feed 3.
            Assert.Equal(new[] { "28.080", "6.500", "13.000", "19.500", "26.000", "32.500", "39.000", "40.000" },
                Regex.Matches(bore, @"ZI=([\d.]+) FZ=3\.000").Cast<Match>().Select(m => m.Groups[1].Value));
            // Each of the seven downward moves has a matching retract at feed 10.
            Assert.Equal(7, Regex.Matches(bore, @"ZI=-[\d.]+ FZ=10\.000").Count);
            // The block ends by stopping the spindle and rising back the StartZ distance.
            Assert.EndsWith("G1 G300 M5 ZI=-28.080" + Environment.NewLine + " ; SPEGNIMENTO", bore);
            Assert.Contains("G1 G300 G280 X=32.500 Y=37.500 B=0.00000", iso);
            // Y is written from LPY: material length 60 minus start Y 37.5 gives LPY-22.500.
            Assert.Contains("G1 G300 X=32.500 Y=LPY-22.500 Z=14.000", iso);
            Assert.Contains("G1 XI=2.500 YI=0.003 F=4.800", iso);
            Assert.Contains("G1 G300 XI=-5.005 FX=116.324 YI=-5.250 FY=116.324", iso);
            // The program closes with M211, the axis line, a blank line and three "%" lines before
            // the [FORATURA05] section.
            Assert.Matches(@"M211\r?\nN\d+ AX=X,Y,Z\r?\n\r?\n%\r?\n%\r?\n%\r?\n\[FORATURA05\]", iso);
        }

        [Fact]
        public void PartContoursARouteWithoutASawAndHolesAndPocketsNeedAFittingTool()
        {
            var features = PartFeatures(out _);
            var messages = new List<string>();

            // Face 2 is the bottom face, whose saw cut is contour_saw_2_0 in the first test. With
            // only the drill and endmill offered, its contour becomes a route.
            var bottom = features.OfType<FaceContourFeature>().Single(c => c.BaseFaceIndex == 2);
            var route = Assert.IsType<RouteOp>(Assert.Single(Generate(new[] { bottom }, new List<ToolDefinition> { Library[0], Library[1] }, 50, messages)));
            Assert.Equal(ToolCompensation.Left, route.ToolCompensation);
            // For thickness 50 with step 5 the passes run 45, 40 … 5, then -2, the same pattern as
            // 19, 14, 9, 4, -2 for 24 in the writer test.
            Assert.Equal(new[] { 45.0, 40, 35, 30, 25, 20, 15, 10, 5, -2 }, route.DepthPasses);
            Assert.Equal(new[] { (-100.0, 0.0), (0.0, 60.0), (100.0, 0.0), (0.0, -60.0) },
                route.ArcSegments.Select(s => (Math.Round(s.DeltaX, 6), Math.Round(s.DeltaY, 6))));
            // Follows -(thickness/2 + 3.23), matching the -(12 + 3.23) route start in the writer
            // test.
            Assert.Equal(-(25 + 3.23), route.StartZ, 9);
            // messages stays shared from here on, so later calls add to it.
            Assert.Empty(messages);

            // A blind hole 10 deep in a 24 mm board, with no drill to fit it, is routed down to its bottom only.
            Curve Ring(double z) => new ArcCurve(new Circle(new Plane(new Point3d(50, 40, z), Vector3d.ZAxis), 10));
            // A radius-10 ring at the 24 mm top and at z 14, so the hole is 10 deep.
            var blind = new HoleFeature { HoleStartCurve = Ring(24), HoleEndCurve = Ring(14) };
            var blindRoute = Assert.IsType<RouteOp>(Assert.Single(Generate(new[] { blind }, Library, 24, messages)));
            // 24 - 5 = 19, then the second pass stops at 14, the hole's bottom, rather than going
            // through.
            Assert.Equal(new[] { 19.0, 14.0 }, blindRoute.DepthPasses);

            // An endmill wider than the 8 mm hole can't route it; saw-only tools leave holes and pockets with a message and no operation.
            Assert.Empty(Generate(features.OfType<HoleFeature>(), new List<ToolDefinition> { Library[1] }, 50, messages));
            // Only the saw is offered, so the hole and the pocket each add a message.
            Assert.Empty(Generate(features.Where(f => f is HoleFeature || f is PocketFeature), new List<ToolDefinition> { Library[2] }, 50, messages));
            // The three messages collected since the blind-hole call are sorted ordinally before
            // comparing.
            Assert.Equal(new[] { "Failed to offset hole curve for endmill routing.", "No drill or endmill tools available for hole.",
                "No drill or endmill tools available for pocket." }, messages.OrderBy(m => m, StringComparer.Ordinal));
        }

        [Fact]
        public void WriterWritesEachKindOfOperationBuiltAsTheComponentsBuildThem()
        {
            ToolDefinition drill = Library[0], mill = Library[1], saw = Library[2];
            // Same thickness (24) as the drill, route and pocket figures below assume.
            var list = new FabOperationList(new MaterialDef(800, 600, 24, 1));

            // Drill: points, default normal (0,0,-1), depth 20, thickness 24.
            var (dc, db) = CoordinateTransform.NormalToCB(new Vector3d(0, 0, -1));
            // StartZ = -(24/2 + 3.08) = -15.08, which the program shows as the first ZI=15.080
            // plunge.
            list.Add(new DrillOp { OperationId = "drill_0", Tool = drill, Position = new Point3d(50, 40, 0), Depth = 20,
                CAngle = dc, BAngle = db, StartZ = -(24 / 2.0 + 3.08), PeckCycle = new PeckCycle(drill.Defaults.StepDown) });

            // Saw: a 1000 mm line along X, overrun 150, vertical blade.
            list.Add(new SawOp { OperationId = "saw_0", Tool = saw, CutLine = new Line(0, 0, 0, 1000, 0, 0), CAngle = 180, BAngle = 90,
                DepthPerPass = 14.5, TravelDistance = 1300, QX = -150, QY = 0, QZ = -209, QAX = -150, QAY = 0, DDX = 1300 });

            // Route: a 40 x 20 rectangle, automatic passes for 24 mm with step 5, left compensation.
            Curve rect = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(40, 0, 0), new Point3d(40, 20, 0), new Point3d(0, 20, 0), new Point3d(0, 0, 0) });
            // Five depth passes give the five PLPZ-relative plunges counted below. Right
            // compensation shows up as G42 on the lead-in.
            list.Add(new RouteOp { OperationId = "route_0", Tool = mill, SourceCurve = rect, ArcSegments = ArcFitting.FitCurve(rect, 0.01),
                DepthPasses = new List<double> { 19, 14, 9, 4, -2 }, ToolCompensation = ToolCompensation.Right,
                Approach = new ApproachMove(-6, 0), Retract = new RetractMove(6, 0), StartZ = -(12 + 3.23) });

            // Pocket: a surface tilted 30 degrees, step-over 5 (half the 10 mm tool).
            var (sc, sb) = CoordinateTransform.NormalToCB(new Vector3d(0, -0.5, -Math.Sqrt(0.75)));
            // sb is in degrees. Each segment drops in Z by its Y travel times tan B, so -1.25 ·
            // tan 30° ≈ -0.722 and -0.0025 · tan 30° ≈ -0.001, as the program shows.
            double tanB = Math.Tan(sb * Math.PI / 180.0);
            var spiral = new SpiralPass(2.5);
            spiral.Segments.Add(new SpiralSegment(0, 1.25, -1.25 * tanB));
            spiral.Segments.Add(new SpiralSegment(2.5, 0.0025, -0.0025 * tanB));
            // Both spirals carry the same segments, so the ZI=-0.722 line appears twice.
            list.Add(new SurfaceOp { OperationId = "surface_0", Tool = mill, Spirals = new List<SpiralPass> { spiral, new SpiralPass(spiral) },
                StepOver = 5, CAngle = sc, BAngle = sb, StartPosition = new Point3d(100, 200, 0) });

            // 5-Axis: rails 10 mm apart in Y and Z, 2 divisions, 2 passes.
            var fiveAxis = new FiveAxisOp { OperationId = "fiveaxis_0", Tool = mill, StartPosition = new Point3d(0, 100, 10) };
            // Two passes of three points at x 0, 20 and 40. Only the first point carries feed 3.0,
            // and the output shows F=3.000 only there.
            for (int p = 0; p < 2; p++)
            {
                var pass = new FiveAxisPass();
                for (int i = 0; i <= 2; i++)
                {
                    // (0, 1, -1)/√2 is a unit direction 45° off vertical, written as C 0, B 45.
                    var (c, b) = CoordinateTransform.DirectionToCB(new Vector3d(0, 1, -1) / Math.Sqrt(2));
                    pass.Points.Add(new ToolpathPoint(new Point3d(20 * i, 605, 5), c, b, i == 0 ? 3.0 : (double?)null));
                }
                pass.ApproachStart = new ToolpathPoint(new Point3d(0, 605, 15), 0, 45, 3);
                pass.ApproachMid = new ToolpathPoint(new Point3d(0, 605, 10), 0, 45, null);
                fiveAxis.Passes.Add(pass);
            }
            // The operation's initial orientation is taken from the first point of the first pass.
            fiveAxis.InitialC = fiveAxis.Passes[0].Points[0].CAngle;
            fiveAxis.InitialB = fiveAxis.Passes[0].Points[0].BAngle;
            list.Add(fiveAxis);

            // No third argument, so [ATTREZZAGGIO01] holds "%".
            string iso = new BiesseISOWriter(list, new MachineProfile()).Generate();
            // The split accepts both separators because the output mixes them.
            string[] lines = iso.Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.None);
            string program = iso.Substring(iso.IndexOf("[CONTORNATURA05]", StringComparison.Ordinal));
            // Body drops the "N<number> " prefix. After takes the numbered lines following the
            // first line containing marker. From starts at the first body exactly equal to first.
            string Body(string line) => Regex.Replace(line, @"^N\d+ ", "");
            List<string> After(string marker, int count) =>
                lines.SkipWhile(l => !l.Contains(marker)).Skip(1).Where(l => l.StartsWith("N")).Take(count).Select(Body).ToList();
            List<string> From(string first, int count) =>
                lines.Where(l => l.StartsWith("N")).Select(Body).SkipWhile(l => l != first).Take(count).ToList();

            AssertPointers(iso);
            Assert.Contains("[UTENSILI05]" + Environment.NewLine + "SAW_300\nDRILL_8\nENDMILL_10", iso);
            // Five tool changes, one per operation, even though three operations in a row use the
            // same endmill.
            Assert.Equal(5, Regex.Matches(program, "CAMBIO UTENSILE").Count);
            Assert.Contains("[ATTREZZAGGIO01]" + Environment.NewLine + "%", iso);

            // Drill: vertical pecks of 6.5 down at the plunge rate and back at the retract rate, then the full depth.
            Assert.Contains("N140 ANC=0.00000 PAN=1 UT=0 ST1=\"\" L=GPREPTP", program);
            Assert.Contains("X=50.000 Y=40.000 G1 G300 G280 B=0.00000", program);
            // Skip(1) drops the first numbered line after the marker. Downward moves run at FZ 3
            // and returns at FZ 10.
            Assert.Equal(new[]
            {
                "G1 G300 ZI=15.080 FZ=3.000",
                "G1 G300 ZI=6.500 FZ=3.000", "G1 G300 ZI=-6.500 FZ=10.000",
                "G1 G300 ZI=13.000 FZ=3.000", "G1 G300 ZI=-13.000 FZ=10.000",
                "G1 G300 ZI=19.500 FZ=3.000", "G1 G300 ZI=-19.500 FZ=10.000",
                "G1 G300 ZI=20.000 FZ=3.000", "G1 G300 ZI=-20.000 FZ=10.000",
                "G1 G300 M5 ZI=-15.080"
            }, After("X=50.000 Y=40.000 Z=-15.080 G1 G300", 11).Skip(1));

            // Saw: the GPRELAMA5AX call with its start point and travel, two passes of 14.5.
            Assert.Contains("PAN=1 UT=0 ST1=\"\" QX=-150.000 QY=0.0 QZ=-209.0 QAX=-150.000 QAY=0.0 DDX=1300.0 DDY=0.0 PFAC=0 DDXR=1300.0", program);
            Assert.Contains("G1 G300 G280 X=QAX Y=QAY C=180.0 B=90.0", program);
            // Down 34 + 14.5 + 14.5 = 63, and back up 29 + 34 = 63, so the blade returns to where
            // it started.
            Assert.Equal(new[] { "G1 ZI=34.0 F=5.0", "G1 ZI=14.5", "G1 XI=1300.0*PAA F=8.0", "G1 ZI=14.5 F=5.0", "G1 XI=-1300.0*PAA F=8.0",
                "G1 G300 ZI=-29.0 FZ=5.0", "G1 G300 M5 ZI=-34.0" }, After("GEOMETRIA DEL TAGLIO", 7));

            // Route: lead-in with G42 (right compensation), one plunge per pass relative to PLPZ, the rectangle, lead-out with G40.
            Assert.Equal(new[] { "G1 G300 X=-6.000 Y=0.000 Z=-15.230", "M41", "G1 XI=6.000 YI=0.000 F=3.000 G42", "G1 ZI=15.230",
                "G1 ZI=(PLPZ-19.000)", "G1 XI=40.000 YI=0.000 F=6.000", "G1 XI=0.000 YI=20.000 F=6.000", "G1 XI=-40.000 YI=0.000 F=6.000",
                "G1 XI=0.000 YI=-20.000 F=6.000", "G1 ZI=-(PLPZ-19.000) F=3.000", "G1 ZI=-15.230", "G1 XI=6.000 YI=0.000 G40" },
                From("G1 G300 X=-6.000 Y=0.000 Z=-15.230", 12));
            Assert.Equal(5, Regex.Matches(program, @"ZI=\(PLPZ[-+]").Count);
            // The last pass, at -2, is written as PLPZ+2.000.
            Assert.Contains("G1 ZI=(PLPZ+2.000)", program);

            // Pocket: tilted, so C=PANC and the segment Z compensation; Y measured from LPY.
            Assert.Equal(new[] { "PANC=0.00000", "X=100.000 Y=200.000 G1 G300 G280 FX100 FY100 C=PANC B=30.00000" }, From("PANC=0.00000", 2));
            // Start Y 200 on the 600 material length is written as LPY-400.000.
            Assert.Contains("G1 G300 X=100.000 Y=LPY-400.000 Z=14.000", program);
            Assert.Equal(2, Regex.Matches(program, "G1 YI=1.250 ZI=-0.722 F=4.800").Count);
            Assert.Contains("G1 XI=2.500 YI=0.003 ZI=-0.001 F=4.800", program);

            // 5-Axis: initial orientation, entry at LPY, the points with C/B only where they are first written.
            Assert.Contains("G1 G300 G280 X=0.000 Y=100.000 C=0.00000 B=45.00000", program);
            Assert.Equal(new[] { "G1 G300 X=0.000 Y=LPY+5.000 Z=-(LPZ-14.000)", "M41", "G1 Z=15.000 F=3.000", "G1 X=0.000 Y=605.000 Z=10.000 G28",
                "G1 X=0.000 Y=605.000 Z=5.000 C=0.000 B=45.000 F=3.000", "G1 X=20.000 Y=605.000 Z=5.000", "G1 X=40.000 Y=605.000 Z=5.000",
                "G1 Z=-10.000", "G1 G300 X=0.000 FX=80 Y=605.000 FY=80 C=0.000 B=45.000" }, From("G1 G300 X=0.000 Y=LPY+5.000 Z=-(LPZ-14.000)", 9));
            // One entry line per pass.
            Assert.Equal(2, Regex.Matches(program, "Y=LPY\\+5.000").Count);

            // The last operation is a contouring one: it ends with M211 and the X, Y, Z axes.
            Assert.Matches(@"M211\r?\nN\d+ AX=X,Y,Z\r?\n\r?\n%\r?\n%\r?\n%", program);

            // A blade at B 0 plunges with no Y travel.
            var level = new FabOperationList(new MaterialDef(800, 600, 24, 1));
            level.Add(new SawOp { OperationId = "saw_1", Tool = saw, CutLine = new Line(0, 0, 0, 1000, 0, 0), CAngle = 180, BAngle = 0,
                DepthPerPass = 14.5, TravelDistance = 1300, QX = -150, QZ = -209, QAX = -150, DDX = 1300 });
            // With B 0 the plunge has YI=0.000 and ZI 34, the same depth as the vertical blade's
            // first plunge.
            Assert.Contains("G1 YI=0.000 ZI=34.000 F=5.0", new BiesseISOWriter(level, new MachineProfile()).Generate());
        }

        [Fact]
        public void CreateBiesseOperationsGeneratesABossOrStepOnceWhenItsFaceIsVisitedAgain()
        {
            var features = PartFeatures(out _);
            var logs = new List<string>();
            // The array must match ProcessChildFeatures' parameters in order and type. It is
            // reused for every call, so logs and the four sets persist between visits.
            object[] args = { 0, features.OfType<PocketFeature>().ToList(), features.OfType<HoleFeature>().ToList(),
                features.OfType<BossFeature>().ToList(), features.OfType<StepFeature>().ToList(), Library, 50.0,
                new List<FabOperation>(), logs, new HashSet<int>(), new HashSet<int>(), new HashSet<int>(), new HashSet<int>() };
            // GetMethod returns null if the method is renamed or its visibility changes. Errors
            // inside the method surface as TargetInvocationException from Invoke.
            var visit = typeof(BiesseAutoPathComponent).GetMethod("ProcessChildFeatures", BindingFlags.NonPublic | BindingFlags.Instance);
            var component = new BiesseAutoPathComponent();
            // The boss's top face 15 and the step's floor 5, each visited twice.
            foreach (int face in new[] { 15, 5, 15, 5 })
            {
                args[0] = face;
                visit.Invoke(component, args);
            }
            // Exactly one warning each proves the repeated visits to faces 15 and 5 log nothing
            // more.
            Assert.Equal(new[] { "Warning: Boss feature fab generation is not yet implemented.", "Warning: Step feature fab generation is not yet implemented." }, logs);
        }
    }
}
