/*
 * Turns each input line into its own saw cut operation, all sharing one tool, overrun, cut-plane
 * normal and depth per pass. The B angle is computed once from the normal. The C angle, start
 * point and travel length are derived per line from its direction and endpoints. The results are
 * output in input order as a list of GH_FabOperation.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using lornenor.DataModels;
using lornenor.Types;
using lornenor.Params;
using lornenor.ToolDataModels;
using lornenor.Utilities;
using lornenor.License;

namespace lornenor.Components.Path
{
    /// <summary>
    /// Creates saw operations from lines.
    /// Accepts lines, tool, and parameters to output SawOp.
    /// </summary>
    public class FabSawComponent : GH_Component
    {
        public FabSawComponent()
            : base("Saw", "Saw",
                   "Create saw cutting operations from lines",
                   "TalvidorRobot", "03 Path") {}

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddLineParameter("Lines", "L", "Cut lines", GH_ParamAccess.list);
            pManager.AddParameter(new Param_ToolDefinition(), "Tool", "T", "Saw tool definition", GH_ParamAccess.item);
            pManager.AddNumberParameter("Overrun", "OR", "Overrun distance (mm)", GH_ParamAccess.item, 150.0);
            pManager.AddVectorParameter("Normal", "N", "Cut plane normal (for angled cuts)", GH_ParamAccess.item, new Vector3d(0, 0, -1));
            pManager.AddNumberParameter("Thickness", "Thk", "Panel thickness (mm)", GH_ParamAccess.item, 24.0);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_FabOperation(), "Ops", "Ops", "Saw operations", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!License.LicenseManager.IsLicensed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, License.LicenseManager.InvalidReason);
                return;
            }

            List<Line> lines = new List<Line>();
            ToolDefinition tool = null;
            double overrun = 150.0;
            Vector3d normal = new Vector3d(0, 0, -1);
            double thickness = 24.0;

            // An empty or unconnected line list or a missing tool ends the solve with no output.
            if (!DA.GetDataList(0, lines)) return;
            if (!DA.GetData(1, ref tool)) return;
            DA.GetData(2, ref overrun);
            DA.GetData(3, ref normal);
            // Normalized first so the straight-down test below compares a unit Z component.
            normal.Unitize();
            DA.GetData(4, ref thickness);

            // Falls back to 14.5 when the tool has no positive StepDown.
            double depthPerPass = tool.Defaults.StepDown > 0 ? tool.Defaults.StepDown : 14.5;

            // Derive B-axis angle for angled cuts
            var cbAngles = CoordinateTransform.NormalToCB(normal);
            double bAngle = cbAngles.Item2;
            // A normal pointing straight down replaces the B angle from NormalToCB with 90; only
            // Item2 of that result is used, since C comes from each line.
            if (Math.Abs(normal.Z + 1.0) < 1e-6)
                bAngle = 90.0; // Vertical blade

            List<GH_FabOperation> results = new List<GH_FabOperation>();
            for (int i = 0; i < lines.Count; i++)
            {
                Line line = lines[i];
                Vector3d dir = line.Direction;
                dir.Unitize();
                // C is the line heading measured clockwise from +X, turned by 180 and wrapped into
                // [0, 360): direction (1,0) gives 180, (0,1) gives 90, and (-1,0) gives 360, which
                // wraps to 0.
                double cAngle = Math.Atan2(-dir.Y, dir.X) * 180.0 / Math.PI + 180.0;
                if (cAngle >= 360.0) cAngle -= 360.0;

                // The cut runs from overrun before From to overrun past To, so a 1000 line with
                // overrun 150 travels 1300 and starts 150 back from From along the direction; QZ
                // is the constant -209.
                double travelDist = line.Length + 2 * overrun;
                double qx = line.From.X - dir.X * overrun;
                double qy = line.From.Y - dir.Y * overrun;
                double qz = -209.0;

                // Ids follow the input index, so saw_0 is the first line; passes are fixed at 2,
                // QAX/QAY repeat the start point and DDX repeats the travel length.
                SawOp op = new SawOp
                {
                    OperationId = $"saw_{i}",
                    Tool = (ToolDefinition)tool.Clone(),
                    CutLine = line,
                    CutDirection = dir,
                    Overrun = overrun,
                    TravelDistance = travelDist,
                    NumPasses = 2,
                    CAngle = cAngle,
                    BAngle = bAngle,
                    DepthPerPass = depthPerPass,
                    QX = qx, QY = qy, QZ = qz,
                    QAX = qx, QAY = qy,
                    DDX = travelDist,
                };

                results.Add(new GH_FabOperation(op));
            }

            DA.SetDataList(0, results);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                var stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-fabsaw.png");
                return stream != null ? new System.Drawing.Bitmap(stream) : null;
            }
        }

        public override Guid ComponentGuid => new Guid("aa68275d-de41-4091-b5de-a00987cb438c");
    }
}
