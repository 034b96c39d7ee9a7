/*
 * Builds one contour routing operation from a single curve and an endmill definition.
 * SolveInstance reads the inputs, fills in depth passes when none are given, fits the curve to
 * arcs, and derives lead-in and lead-out offsets from the curve's end tangents. It then packs
 * everything into one RouteOp, wrapped as GH_FabOperation, and recomputes all of it on each solve.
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
    /// Creates curve route operations (contour machining).
    /// Accepts a curve, tool definition, and depth passes.
    /// </summary>
    public class FabRouteComponent : GH_Component
    {
        public FabRouteComponent()
            : base("Route", "Route",
                   "Create curve routing operations",
                   "TalvidorRobot", "03 Path") {}

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Machining curve", GH_ParamAccess.item);
            pManager.AddParameter(new Param_ToolDefinition(), "Tool", "T", "Endmill tool definition", GH_ParamAccess.item);
            pManager.AddNumberParameter("Depths", "D", "Depth passes (remaining thickness). Empty=auto", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Compensation", "Comp", "Tool compensation: 0=None, 1=Left, 2=Right", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Thickness", "Thk", "Panel thickness (mm)", GH_ParamAccess.item, 24.0);

            // Only the depth list may stay unconnected; an empty list is what triggers the
            // automatic passes below.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_FabOperation(), "Op", "Op", "Route operation", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // An unlicensed run posts the reason as an error and leaves the output empty.
            if (!License.LicenseManager.IsLicensed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, License.LicenseManager.InvalidReason);
                return;
            }

            Curve curve = null;
            ToolDefinition tool = null;
            List<double> depths = new List<double>();
            int compInt = 1;
            double thickness = 24.0;

            // Without a curve or a tool nothing is output; the other inputs keep their registered
            // defaults when unset.
            if (!DA.GetData(0, ref curve)) return;
            if (!DA.GetData(1, ref tool)) return;
            DA.GetDataList(2, depths);
            DA.GetData(3, ref compInt);
            DA.GetData(4, ref thickness);

            // Default depth passes if none provided
            if (depths.Count == 0)
            {
                // Passes step down from the top by the tool's StepDown, or 6.5 when that is not
                // positive, and a last pass goes 2 below zero. Thickness 24 with step 6.5 gives
                // 17.5, 11, 4.5, -2; a thickness at or under one step gives only -2.
                double stepDown = tool.Defaults.StepDown > 0 ? tool.Defaults.StepDown : 6.5;
                double marginBelow = 2.0;
                double current = thickness - stepDown;
                while (current > 0)
                {
                    depths.Add(current);
                    current -= stepDown;
                }
                depths.Add(-marginBelow);
            }

            // Fit curve to arcs
            List<ArcSegment> arcSegments = ArcFitting.FitCurve(curve, 0.01);

            // Build approach/retract
            Vector3d startTangent = curve.TangentAtStart;
            // Unit tangents keep each offset below exactly safeDistance long.
            startTangent.Unitize();
            Vector3d endTangent = curve.TangentAtEnd;
            endTangent.Unitize();

            // Lead-in sits one tool radius plus 1 behind the start against the start tangent, and
            // lead-out the same distance past the end along the end tangent; only X and Y are
            // used. A 12 tool with start tangent (1,0,0) gives approach (-7, 0).
            double safeDistance = tool.Physical.Diameter / 2.0 + 1.0;
            ApproachMove approach = new ApproachMove(
                -startTangent.X * safeDistance,
                -startTangent.Y * safeDistance);
            RetractMove retract = new RetractMove(
                endTangent.X * safeDistance,
                endTangent.Y * safeDistance);

            // Minus half the thickness minus 3.23, e.g. -15.23 for a 24 panel.
            double startZ = -(thickness / 2.0 + 3.23);

            ToolCompensation comp = ToolCompensation.None;
            // Codes other than 1 and 2, including 0 and out-of-range values, leave compensation at
            // None.
            switch (compInt)
            {
                case 1: comp = ToolCompensation.Left; break;
                case 2: comp = ToolCompensation.Right; break;
            }

            // The op stores tool.Clone() rather than the incoming instance, and its id is fixed,
            // so every op from this component is route_0.
            RouteOp op = new RouteOp
            {
                OperationId = "route_0",
                Tool = (ToolDefinition)tool.Clone(),
                SourceCurve = curve,
                ArcSegments = arcSegments,
                DepthPasses = depths,
                ToolCompensation = comp,
                Approach = approach,
                Retract = retract,
                StartZ = startZ,
            };

            DA.SetData(0, new GH_FabOperation(op));
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // A missing embedded resource yields no icon instead of an exception.
                var stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-fabroute.png");
                return stream != null ? new System.Drawing.Bitmap(stream) : null;
            }
        }

        public override Guid ComponentGuid => new Guid("686e8511-ed05-4d0e-9645-6cf6c09e68e9");
    }
}
