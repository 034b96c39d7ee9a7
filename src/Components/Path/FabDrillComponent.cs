/*
 * Turns a list of points into one peck-drill operation per point. All operations share the same
 * depth, start Z, peck cycle, and C and B angles, which come from a single drill normal. A depth
 * of zero or less becomes a through-drill: the panel thickness plus 2.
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
    /// Creates Biesse drilling operations.
    /// Uses peck drilling with the tool's step-down.
    /// Derives the C and B orientation angles from the normal direction.
    /// </summary>
    public class FabDrillComponent : GH_Component
    {
        public FabDrillComponent()
            : base("Drill", "Drill",
                "Create drill operations from points",
                "TalvidorRobot", "03 Path") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "Pts", "Hole positions", GH_ParamAccess.list);
            pManager.AddParameter(new Params.Param_ToolDefinition(), "Tool", "T",
                "Drill tool definition", GH_ParamAccess.item);
            pManager.AddNumberParameter("Depth", "D", "Hole depth (mm). 0=panel thickness",
                GH_ParamAccess.item, 0.0);
            pManager.AddVectorParameter("Normal", "N", "Drill direction normal",
                GH_ParamAccess.item, new Vector3d(0, 0, -1));
            pManager.AddNumberParameter("Thickness", "Thk", "Panel thickness for start Z calculation",
                GH_ParamAccess.item, 24.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Params.Param_FabOperation(), "Ops", "Ops",
                "Drill operations", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!LicenseManager.IsLicensed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, LicenseManager.InvalidReason);
                return;
            }
            var points = new List<Point3d>();
            ToolDefinition tool = null;
            double depth = 0;
            Vector3d normal = new Vector3d(0, 0, -1);
            double thickness = 24.0;

            // Points and tool are required, and a failure to read either ends the solve silently.
            // Depth, normal and thickness fall back to the values set above.
            if (!DA.GetDataList(0, points)) return;
            if (!DA.GetData(1, ref tool)) return;
            DA.GetData(2, ref depth);
            DA.GetData(3, ref normal);
            // The normal is unitized before the angle conversion; a zero vector stays zero,
            // because Unitize leaves it unchanged.
            normal.Unitize();
            DA.GetData(4, ref thickness);

            // Default depth to through-drill if 0
            if (depth <= 0) depth = thickness + 2.0;

            // The normal is a single item, so the angles are computed once and every operation
            // shares them.
            var (cAngle, bAngle) = CoordinateTransform.NormalToCB(normal);

            // A tool step-down of zero or less falls back to 6.5. Each drill gets a full-retract
            // peck cycle with this step.
            double stepDown = tool.Defaults.StepDown > 0 ? tool.Defaults.StepDown : 6.5;
            // Example: with thickness 24, startZ = -(12 + 3.08) = -15.08.
            double startZ = -(thickness / 2.0 + 3.08);

            var ops = new List<GH_FabOperation>();
            // IDs follow input order (drill_0, drill_1, …), so they match the point list index by
            // index.
            for (int i = 0; i < points.Count; i++)
            {
                // Each operation stores its own Clone() of the tool rather than the shared input
                // instance.
                var drill = new DrillOp
                {
                    OperationId = $"drill_{i}",
                    Tool = (ToolDefinition)tool.Clone(),
                    Position = points[i],
                    Depth = depth,
                    CAngle = cAngle,
                    BAngle = bAngle,
                    StartZ = startZ,
                    PeckCycle = new PeckCycle(stepDown, RetractMode.FullRetract),
                };
                ops.Add(new GH_FabOperation(drill));
            }

            DA.SetDataList(0, ops);
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override Bitmap Icon
        {
            get
            {
                var stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-fabdrill.png");
                if (stream == null) return null;
                return new Bitmap(stream);
            }
        }

        public override Guid ComponentGuid => new Guid("aa6c612f-8ba2-4765-8d19-f5fe0d8fadff");
    }
}
