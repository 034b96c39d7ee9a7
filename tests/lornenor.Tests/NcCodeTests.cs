/*
 * Checks that the NC generator and the GCode to prc reader agree. A tree of tool path planes is
 * turned into GCode models through the generator's non-public methods, reached by reflection. Each
 * model's position and A/B/C angles are then fed back to rebuild a plane. The same tree is also
 * written as NC text under a comma-decimal culture and parsed back, and both passes run with and
 * without singularity fixing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Grasshopper.Kernel.Data;
using lornenor.Components.Generate;
using lornenor.ToolPathGenerator;
using lornenor.Types;
using Rhino.Geometry;
using Xunit;

namespace lornenor.Tests
{
    /// <summary>
    /// Generate KUKA.CNC Code and GCode to prc behind the licence check: the A/B/C angles written
    /// for each plane give back that plane when GCode to prc rebuilds it.
    /// </summary>
    public class NcCodeTests
    {
        /// <summary>
        /// Finds a non-public static method by name and invokes it with no instance; if the name
        /// does not match, GetMethod returns null and the call fails with a NullReferenceException
        /// rather than a clear message.
        /// </summary>
        private static T Call<T>(Type type, string method, params object[] args) =>
            (T)type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

        [Fact]
        public void AnglesRebuildTheSamePlanes()
        {
            // The Y input (0, 1, 1) is normalized and Z comes out as X × Y = (0, -1, 1)/√2, so the
            // tool axis leans 45° between -Y and +Z, between the B = 0 and B = ±90 cases below.
            var tilted = new Plane(new Point3d(0, 0, 50), new Vector3d(1, 0, 0), new Vector3d(0, 1, 1));
            var planes = new[]
            {
                new Plane(new Point3d(100, 30, 20), new Vector3d(0, 1, 0), new Vector3d(0, 0, 1)), // facing +X: B = 0
                new Plane(new Point3d(50, 0, 20), new Vector3d(-1, 0, 0), new Vector3d(0, 0, 1)),  // facing -Y: B = 0
                tilted,
                Plane.WorldXY,                                                                      // Z up: B = 90
                new Plane(new Point3d(0, 0, 80), new Vector3d(1, 1, 0), new Vector3d(-1, 1, 0)),    // Z up, turned: B = 90
                new Plane(new Point3d(0, 0, 80), new Vector3d(1, 1, 0), new Vector3d(1, -1, 0)),    // Z down, turned: B = -90
            };
            foreach (bool fixSingularities in new[] { false, true })
            {
                var tree = new GH_Structure<GH_ToolPathPlane>();
                foreach (var plane in planes)
                    tree.Append(new GH_ToolPathPlane(new ToolPathPlaneModel(plane, ToolPathType.LineCut, "T")), new GH_Path(0));
                // The tree holds only path {0}, so it yields one list and Single holds; the models
                // are matched to the planes by index.
                var models = Call<List<List<GCodeModel>>>(typeof(NCGeneratorComponent), "BuildAndPostProcessModelTree", tree, fixSingularities).Single();

                for (int i = 0; i < planes.Length; i++)
                {
                    var m = models[i];
                    // Only the X and Z axes are compared; a 1e-9 gap on unit vectors means the
                    // angles lose nothing beyond rounding.
                    var rebuilt = Call<KUKAprcCore.Geometry.Plane>(typeof(GCodeToPRCComponent), "KukaAbcToPlane", m.X, m.Y, m.Z, m.A, m.B, m.C);
                    Assert.True(Distance(rebuilt.XAxis, planes[i].XAxis) < 1e-9, $"X of plane {i} (fix {fixSingularities})");
                    Assert.True(Distance(rebuilt.ZAxis, planes[i].ZAxis) < 1e-9, $"Z of plane {i} (fix {fixSingularities})");
                }

                // On a system with comma decimals the NC text keeps dots, and GCode to prc reads it back.
                CultureInfo culture = CultureInfo.CurrentCulture;
                try
                {
                    // de-DE writes 1.5 as 1,5, so any number formatted or parsed with the current
                    // culture would break the round trip.
                    CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                    string nc = Call<StringBuilder>(typeof(NCGeneratorComponent), "WriteGCodeStringsFromToolPathPlaneModel", tree, fixSingularities).ToString();
                    var read = Call<List<GCodeModel>>(typeof(GCodeToPRCComponent), "ParseNCLines", nc);
                    Assert.Equal(models.Count, read.Count);
                    double[] Values(GCodeModel m) => new[] { m.X, m.Y, m.Z, m.A, m.B, m.C };
                    // For each model pair, the largest of the six absolute differences must stay
                    // under 1e-4, which is looser than above because the values pass through text.
                    Assert.All(models.Zip(read, (m, r) => Values(m).Zip(Values(r), (a, b) => Math.Abs(a - b)).Max()), d => Assert.True(d < 1e-4));
                }
                finally
                {
                    // Runs even when an assertion fails, so later tests on this thread keep the
                    // original culture.
                    CultureInfo.CurrentCulture = culture;
                }
            }
        }

        private static double Distance(KUKAprcCore.Geometry.Vector3d a, Vector3d b) =>
            Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2) + Math.Pow(a.Z - b.Z, 2));
    }
}
