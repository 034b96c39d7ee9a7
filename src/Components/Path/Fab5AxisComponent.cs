/*
 * Builds one simultaneous 5-axis operation from two rails. Both rails are sampled at the same
 * normalised parameters, the tool point is placed at the midpoint of each sample pair, and it is
 * oriented along the A-to-B direction, converted to C and B angles. The same sampling is repeated
 * NumPasses times, and each pass gets two approach points above its first point. The first pass's
 * first angles become the operation's initial angles, and rail A's start becomes its start
 * position.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using lornenor.Types;
using lornenor.License;
using lornenor.ToolDataModels;
using lornenor.DataModels;
using lornenor.Utilities;

namespace lornenor.Components.Path
{
    /// <summary>
    /// Creates a simultaneous 5-axis operation for Biesse CNC.
    /// Interpolates between two guide curves, generating
    /// per-point C and B orientation angles.
    /// </summary>
    public class Fab5AxisComponent : GH_Component
    {
        public Fab5AxisComponent()
            : base("5-Axis", "5Ax",
                "Create simultaneous 5-axis operations from curve pairs",
                "TalvidorRobot", "03 Path") { }

        /// <summary>
        /// Defaults: 100 divisions, 3 passes and 24 thickness, used whenever those inputs are left
        /// unconnected.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("RailA", "A",
                "Guide curve A (top/left edge)", GH_ParamAccess.item);
            pManager.AddCurveParameter("RailB", "B",
                "Guide curve B (bottom/right edge)", GH_ParamAccess.item);
            pManager.AddParameter(new Params.Param_ToolDefinition(), "Tool", "T",
                "Endmill tool definition", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Divisions", "Div",
                "Number of divisions along curves", GH_ParamAccess.item, 100);
            pManager.AddIntegerParameter("NumPasses", "NP",
                "Number of passes", GH_ParamAccess.item, 3);
            pManager.AddNumberParameter("Thickness", "Thk",
                "Panel thickness (mm)", GH_ParamAccess.item, 24.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Params.Param_FabOperation(), "Op", "Op",
                "5-axis operation", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!LicenseManager.IsLicensed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, LicenseManager.InvalidReason);
                return;
            }
            Curve railA = null;
            Curve railB = null;
            ToolDefinition tool = null;
            int divisions = 100;
            int numPasses = 3;
            double thickness = 24.0;

            // A missing rail or tool ends the solve without an output or a runtime message.
            if (!DA.GetData(0, ref railA)) return;
            if (!DA.GetData(1, ref railB)) return;
            if (!DA.GetData(2, ref tool)) return;
            DA.GetData(3, ref divisions);
            DA.GetData(4, ref numPasses);
            DA.GetData(5, ref thickness);

            // t divides by the divisions, so fewer than one gives no usable point.
            if (divisions < 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Divisions must be at least 1.");
                return;
            }

            // Copies of both rails are reparameterised to 0..1, so the same t picks the same
            // fraction of each rail's domain and the input curves keep theirs.
            railA = railA.DuplicateCurve();
            railB = railB.DuplicateCurve();
            railA.Domain = new Interval(0, 1);
            railB.Domain = new Interval(0, 1);

            // A tool default of zero or less is replaced by 6.0 for feed and 5.0 for plunge.
            double feedRate = tool.Defaults.FeedRate > 0 ? tool.Defaults.FeedRate : 6.0;
            double plungeRate = tool.Defaults.PlungeRate > 0 ? tool.Defaults.PlungeRate : 5.0;

            var passes = new List<FiveAxisPass>();

            // Nothing in the point loop depends on p, so every pass gets the same points. A
            // NumPasses of zero or less leaves Passes empty, and the initial angles stay 0.
            for (int p = 0; p < numPasses; p++)
            {
                var pass = new FiveAxisPass();

                // This gives divisions + 1 points. With 100 divisions, t runs 0, 0.01, …, 1.
                for (int i = 0; i <= divisions; i++)
                {
                    // Example: with 4 divisions, t takes the values 0, 0.25, 0.5, 0.75 and 1,
                    // giving 5 points.
                    double t = (double)i / divisions;
                    var ptA = railA.PointAt(t);
                    var ptB = railB.PointAt(t);
                    var midPt = new Point3d(
                        (ptA.X + ptB.X) / 2.0,
                        (ptA.Y + ptB.Y) / 2.0,
                        (ptA.Z + ptB.Z) / 2.0);

                    // Direction: from A to B determines orientation
                    var dir = ptB - ptA;
                    // Where the rails meet at t, dir is a zero vector; Unitize then returns false,
                    // leaves it unchanged, and DirectionToCB receives it as is.
                    dir.Unitize();
                    var (cAngle, bAngle) = CoordinateTransform.DirectionToCB(dir);

                    // Only point 0 (plunge) and point 3 (feed) carry a rate; all other points
                    // carry null. With fewer than 3 divisions, no point gets the feed rate.
                    double? feed = null;
                    if (i == 0) feed = plungeRate;
                    else if (i == 3) feed = feedRate;

                    pass.Points.Add(new ToolpathPoint(midPt, cAngle, bAngle, feed));
                }

                // Given the divisions check above, every pass has at least two points, so this
                // branch always runs.
                if (pass.Points.Count > 0)
                {
                    var firstPt = pass.Points[0];
                    // Both approach points are offset in world Z (+10 and +5) regardless of the
                    // tool angles, and they keep the first point's C and B. Only the higher point
                    // carries the plunge rate.
                    pass.ApproachStart = new ToolpathPoint(
                        new Point3d(firstPt.Position.X, firstPt.Position.Y, firstPt.Position.Z + 10),
                        firstPt.CAngle, firstPt.BAngle, plungeRate);
                    pass.ApproachMid = new ToolpathPoint(
                        new Point3d(firstPt.Position.X, firstPt.Position.Y, firstPt.Position.Z + 5),
                        firstPt.CAngle, firstPt.BAngle, null);
                }

                passes.Add(pass);
            }

            double initC = 0, initB = 0;
            if (passes.Count > 0 && passes[0].Points.Count > 0)
            {
                initC = passes[0].Points[0].CAngle;
                initB = passes[0].Points[0].BAngle;
            }

            // The start position is rail A's start point, not the midpoint where the first
            // toolpath point lies.
            var startPos = railA.PointAtStart;
            var op = new FiveAxisOp
            {
                OperationId = "fiveaxis_0",
                Tool = (ToolDefinition)tool.Clone(),
                Passes = passes,
                InitialC = initC,
                InitialB = initB,
                StartPosition = startPos,
            };

            DA.SetData(0, new GH_FabOperation(op));
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override Bitmap Icon
        {
            get
            {
                var stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-fab5axis.png");
                if (stream == null) return null;
                return new Bitmap(stream);
            }
        }

        public override Guid ComponentGuid => new Guid("d3d7ccf5-6323-488e-93cf-e9df487f0619");
    }
}
