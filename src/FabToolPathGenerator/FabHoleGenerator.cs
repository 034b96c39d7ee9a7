using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using lornenor.FeatureEngine;
using lornenor.ToolDataModels;
using lornenor.Utilities;
using lornenor.DataModels;

namespace lornenor.FabToolPathGenerator
{
    /// <summary>
    /// Generates fabrication operations for a hole feature:
    /// - Drill tool: single DrillOp at hole center with depth = hole depth
    /// - EndMill tool: RouteOp along inward-offset hole boundary, depth-stepped down
    /// </summary>
    public class FabHoleGenerator
    {
        // inputs
        private HoleFeature feature;
        private List<ToolDefinition> tools;
        private double thickness;

        // selected tools
        private List<ToolDefinition> drillTools = new List<ToolDefinition>();
        private List<ToolDefinition> endMillTools = new List<ToolDefinition>();

        // outputs
        public List<string> errorMessages = new List<string>();
        public List<string> warningMessages = new List<string>();

        public FabHoleGenerator(
            HoleFeature feature,
            List<ToolDefinition> tools,
            double thickness)
        {
            this.feature = feature;
            this.tools = tools;
            this.thickness = thickness;
        }

        /// <summary>
        /// Generate all fabrication operations for this hole feature.
        /// </summary>
        public List<FabOperation> GenerateOperations()
        {
            List<FabOperation> ops = new List<FabOperation>();

            // tools must be non-null; an empty list returns with no warning.
            if (feature == null || tools.Count == 0) return ops;

            // classify tools into drill and endmill groups
            ClassifyTools();

            // Tools of any other type are ignored, so a saw-only list lands here.
            if (drillTools.Count == 0 && endMillTools.Count == 0)
            {
                warningMessages.Add($"No drill or endmill tools available for hole.");
                return ops;
            }

            Curve startCurve = feature.HoleStartCurve;
            Curve endCurve = feature.HoleEndCurve;

            if (startCurve == null)
            {
                warningMessages.Add($"Hole has no start curve.");
                return ops;
            }

            // compute hole depth and axis
            Vector3d holeAxis;
            double holeDepth;
            // The end curve may be null; the thickness is passed in for the depth.
            bool hasAxis = HoleUtility.ComputeHoleAxis(startCurve, endCurve, thickness, 0,
                out holeAxis, out holeDepth);

            if (!hasAxis)
            {
                warningMessages.Add($"Could not compute hole axis.");
                return ops;
            }

            // The machining direction is the computed hole axis, from the start curve to the end
            // curve. This cb is not used; CreateDrillOp recomputes it.
            var cb = CoordinateTransform.NormalToCB(holeAxis);

            // === Path A: Drill operation ===
            ToolDefinition matchingDrill = HoleUtility.FindMatchingDrill(startCurve, drillTools, out Point3d holeCenter);

            // === Path B: EndMill route ===
            if (matchingDrill != null)
            {
                // A matching drill takes priority over routing, and only one operation is made per
                // hole.
                DrillOp drillOp = CreateDrillOp(holeCenter, holeDepth, holeAxis, matchingDrill);
                ops.Add(drillOp);
            }
            else if (endMillTools.Count > 0)
            {
                RouteOp routeOp = CreateRouteOp(startCurve, holeDepth, holeAxis, endMillTools[0]);
                if (routeOp != null) ops.Add(routeOp);
            }
            else
            {
                warningMessages.Add($"No matching drill for hole diameter and no endmill available.");
            }

            return ops;
        }

        // ==============================================================
        // = Tool classification
        // ==============================================================

        private void ClassifyTools()
        {
            foreach (var tool in tools)
            {
                if (tool.Physical.Type == ToolType.Drill)
                    drillTools.Add(tool);
                else if (tool.Physical.Type == ToolType.Endmill)
                    endMillTools.Add(tool);
            }
        }

        // ==============================================================
        // = Drill Operations
        // ==============================================================

        /// <summary>
        /// Create a single DrillOp at the hole center.
        /// </summary>
        private DrillOp CreateDrillOp(Point3d center, double depth, Vector3d normal, ToolDefinition drillTool)
        {
            var cb = CoordinateTransform.NormalToCB(normal);
            double cAngle = cb.c;
            double bAngle = cb.b;

            double stepDown = drillTool.Defaults.StepDown > 0
                ? drillTool.Defaults.StepDown
                : 6.5;
            // The drill uses 3.08, while routes use 3.23.
            double startZ = -(thickness / 2.0 + 3.08);

            var drillOp = new DrillOp
            {
                OperationId = $"hole_drill_{feature.Index}",
                Tool = (ToolDefinition)drillTool.Clone(),
                Position = center,
                Depth = depth,
                CAngle = cAngle,
                BAngle = bAngle,
                StartZ = startZ,
                PeckCycle = new PeckCycle(stepDown, RetractMode.FullRetract)
            };

            return drillOp;
        }

        // ==============================================================
        // = EndMill Route Operations
        // ==============================================================

        /// <summary>
        /// Create an EndMill route operation along an inward-offset hole boundary.
        /// </summary>
        private RouteOp CreateRouteOp(Curve startCurve, double depth, Vector3d normal, ToolDefinition endMillTool)
        {
            // offset curve inward by half endmill diameter
            double offsetDist = endMillTool.Physical.Diameter / 2.0;
            // The path is inset by the tool radius so the cut edge lands on the hole wall;
            // compensation is then None below.
            Curve offsetCurve = CurveUtility.OffsetHoleCurveInward(startCurve, offsetDist);

            if (offsetCurve == null)
            {
                warningMessages.Add($"Failed to offset hole curve for endmill routing.");
                return null;
            }

            // compute depth passes
            List<double> depthPasses = new List<double>();
            double stepDown = endMillTool.Defaults.StepDown > 0
                ? endMillTool.Defaults.StepDown
                : 6.5;

            // A hole shallower than the board ends at its bottom; a through hole goes to base + 2mm.
            double bottomZ = depth < thickness - 0.001 ? thickness - depth : -2.0;
            double currentZ = thickness - stepDown;
            // Passes are stepped down from thickness. Example: thickness 20 with step 6.5 gives
            // 13.5, 7.0, 0.5, -2.0 through, and 13.5, 10.0 for a hole 10 deep.
            while (currentZ > Math.Max(bottomZ, 0.0))
            {
                depthPasses.Add(currentZ);
                currentZ -= stepDown;
            }
            depthPasses.Add(bottomZ);

            // fit the offset curve with arcs
            var arcSegments = ArcFitting.FitCurve(offsetCurve, 0.01);

            // compute approach/retract vectors (tangent at start/end, extended radially)
            Vector3d tangentStart = offsetCurve.TangentAtStart; tangentStart.Unitize();
            Vector3d tangentEnd = offsetCurve.TangentAtEnd; tangentEnd.Unitize();

            // Example: diameter 8 gives an approach of 5 along the reversed start tangent, in XY
            // only.
            double approachDistance = endMillTool.Physical.Diameter * 0.5 + 1.0;
            var approach = new ApproachMove(
                -tangentStart.X * approachDistance,
                -tangentStart.Y * approachDistance);

            var retract = new RetractMove(
                tangentEnd.X * approachDistance,
                tangentEnd.Y * approachDistance);

            double startZ = -(thickness / 2.0 + 3.23);

            var routeOp = new RouteOp
            {
                OperationId = $"hole_route_{feature.Index}",
                Tool = (ToolDefinition)endMillTool.Clone(),
                SourceCurve = offsetCurve,
                ArcSegments = arcSegments,
                DepthPasses = depthPasses,
                ToolCompensation = ToolCompensation.None,
                Approach = approach,
                Retract = retract,
                StartZ = startZ
            };

            return routeOp;
        }
    }
}
