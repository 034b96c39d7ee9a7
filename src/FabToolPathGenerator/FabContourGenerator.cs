using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using lornenor.FeatureEngine;
using lornenor.ToolDataModels;
using lornenor.Utilities;
using lornenor.DataModels;

namespace lornenor.FabToolPathGenerator
{
    /// <summary>
    /// Generates fabrication operations for a surface contour feature:
    /// 1. Saw operations along vertical edges (cutting front/back profile)
    /// 2. EndMill route operation along outer loop ground level
    /// </summary>
    public class FabContourGenerator
    {
        // inputs
        private FaceContourFeature feature;
        /// <summary>
        /// tools must be non-null: GenerateOperations reads tools.Count before any other check.
        /// </summary>
        private List<ToolDefinition> tools;
        private double thickness;

        // selected tools
        private List<ToolDefinition> sawTools = new List<ToolDefinition>();
        private List<ToolDefinition> endMillTools = new List<ToolDefinition>();

        // outputs
        public List<string> errorMessages = new List<string>();
        public List<string> warningMessages = new List<string>();

        public FabContourGenerator(
            FaceContourFeature feature,
            List<ToolDefinition> tools,
            double thickness)
        {
            this.feature = feature;
            this.tools = tools;
            this.thickness = thickness;
        }

        /// <summary>
        /// Generate all fabrication operations for this contour feature.
        /// </summary>
        public List<FabOperation> GenerateOperations()
        {
            List<FabOperation> ops = new List<FabOperation>();

            // Nothing is emitted when no tools are given, and unlike the hole generator no warning
            // is added.
            if (feature == null || tools.Count == 0) return ops;
            if (feature.BaseFace == null)
            {
                warningMessages.Add($"Contour has no base face.");
                return ops;
            }

            // classify tools
            ClassifyTools();

            // compute face normal for calibrated coordinate transform
            var face = feature.BaseFace.Faces[0];
            var uDomain = face.Domain(0);
            var vDomain = face.Domain(1);
            // The normal is taken at the untrimmed domain midpoint and is not unitized; NormalToCB
            // and the Z check below both use it.
            Vector3d faceNormal = face.NormalAt(uDomain.Mid, vDomain.Mid);

            // === Path A: Saw operations (if cuttable by saw) ===
            if (feature.IsCutableBySaw && sawTools.Count > 0)
            {
                // Only the first saw in list order is used. Saw and route are exclusive: the route
                // runs only when the saw path is not taken.
                var sawOps = CreateSawOps(face, faceNormal, sawTools[0]);
                ops.AddRange(sawOps);
            }
            // === Path B: EndMill route operation ===
            else if (endMillTools.Count > 0)
            {
                var routeOp = CreateContourRouteOp(face, faceNormal, endMillTools[0]);
                if (routeOp != null)
                {
                    ops.Add(routeOp);
                }
            }

            return ops;
        }

        // ==============================================================
        // = Tool classification
        // ==============================================================

        private void ClassifyTools()
        {
            // The lists are appended, not cleared, so a second GenerateOperations call would add
            // duplicate tools; order stays as in the input.
            foreach (var tool in tools)
            {
                if (tool.Physical.Type == ToolType.Saw)
                    sawTools.Add(tool);
                else if (tool.Physical.Type == ToolType.Endmill)
                    endMillTools.Add(tool);
            }
        }

        // ==============================================================
        // = Saw Operations
        // ==============================================================

        /// <summary>
        /// Create saw operations for each vertical edge.
        /// </summary>
        private List<FabOperation> CreateSawOps(BrepFace baseFace, Vector3d faceNormal, ToolDefinition sawTool)
        {
            List<FabOperation> ops = new List<FabOperation>();

            // overrun extends each cut before its start, and travel adds it at both ends. Depth
            // falls back to 14.5 when StepDown is zero or negative.
            double overrun = 150.0;
            double depthPerPass = sawTool.Defaults.StepDown > 0 ? sawTool.Defaults.StepDown : 14.5;

            // compute BAngle from normal (CalibratedX handles its own coordinate transform)
            var cb = CoordinateTransform.NormalToCB(faceNormal);
            // NormalToCB output is overridden below for a face pointing straight down (Z within
            // 1e-6 of -1).
            double bAngle = cb.b;

            // handle special case: face pointing straight down
            if (Math.Abs(faceNormal.Z + 1.0) < 1e-6) bAngle = 90.0;

            // get saw cut lines
            var cutLines = ContourUtility.SelectSawCutLines(baseFace, feature.BaseFace);
            // When no cut lines are found, an empty list is returned with no warning.
            if (cutLines.Count == 0) return ops;

            // find the maximum edge height among all cut lines
            double maxHeight = 0;
            foreach (var cutLine in cutLines)
            {
                if (cutLine.Length > maxHeight)
                    maxHeight = cutLine.Length;
            }

            // travel distance for the saw - max height + 2 * overrun
            double travelDistance = maxHeight + 2 * overrun;

            for (int i = 0; i < cutLines.Count; i++)
            {
                var cutLine = cutLines[i];

                // Get the cut direction from the cut line
                Vector3d direction = cutLine.Direction; direction.Unitize();

                // compute C angle from the cut line
                double cAngle = Math.Atan2(-direction.Y, direction.X) * 180.0 / Math.PI + 180;
                // Keeps C in [0, 360). Example: direction (1,0) gives 0 + 180 = 180; direction
                // (-1,0) gives 180 + 180 = 360, which wraps to 0.
                if (cAngle >= 360) cAngle -= 360;

                // compute start position
                double qx = cutLine.From.X - direction.X * overrun;
                double qy = cutLine.From.Y - direction.Y * overrun;
                double qz = -209.0;

                // The tool is cloned so each operation owns its own copy.
                var sawOp = new SawOp
                {
                    OperationId = $"contour_saw_{feature.Index}_{i}",
                    Tool = (ToolDefinition)sawTool.Clone(),
                    CutLine = cutLine,
                    CutDirection = direction,
                    Overrun = overrun,
                    TravelDistance = travelDistance,
                    NumPasses = 2,
                    CAngle = cAngle,
                    BAngle = bAngle,
                    DepthPerPass = depthPerPass,
                    QX = qx,
                    QY = qy,
                    QZ = qz,
                    QAX = qx,
                    QAY = qy,
                    DDX = travelDistance
                };

                ops.Add(sawOp);
            }

            return ops;
        }

        // ==============================================================
        // = EndMill Route Operations
        // ==============================================================

        /// <summary>
        /// Create an EndMill route operation along the outer loop.
        /// </summary>
        private RouteOp CreateContourRouteOp(BrepFace baseFace, Vector3d faceNormal, ToolDefinition endMillTool)
        {
            // get the outer loop as a 3D curve
            Curve outerCurve = baseFace.OuterLoop.To3dCurve();

            // Only the outer loop is routed; holes in the face are left to hole features.
            if (outerCurve == null)
            {
                warningMessages.Add($"Could not extract outer loop curve from contour face.");
                return null;
            }

            // compute depth passes
            List<double> depthPasses = new List<double>();
            double stepDown = endMillTool.Defaults.StepDown > 0
                ? endMillTool.Defaults.StepDown
                : 6.5;

            double currentZ = thickness - stepDown;
            // Passes run from thickness - stepDown downward while above 0. Example: thickness 20
            // and step 6.5 give 13.5, 7.0, 0.5, then -2.0. If thickness <= stepDown, only the -2.0
            // pass is made.
            while (currentZ > 0)
            {
                depthPasses.Add(currentZ);
                currentZ -= stepDown;
            }
            // The final pass at -2.0 is always added and goes below the base.
            depthPasses.Add(-2.0); // final pass always goes to base + 2mm

            // fit the curve with arcs
            var arcSegments = ArcFitting.FitCurve(outerCurve, 0.01);

            // compute approach/retract
            Vector3d tangentStart = outerCurve.TangentAtStart; tangentStart.Unitize();
            // For a closed loop, start and end share a point, so approach and retract lie on one
            // tangent line.
            Vector3d tangentEnd = outerCurve.TangentAtEnd; tangentEnd.Unitize();

            // The approach starts half a diameter plus 1 back along the start tangent, so the tool
            // starts clear of the curve. Example: diameter 10 gives 6.
            double approachDistance = endMillTool.Physical.Diameter * 0.5 + 1.0;
            var approach = new ApproachMove(
                -tangentStart.X * approachDistance,
                -tangentStart.Y * approachDistance);

            var retract = new RetractMove(
                tangentEnd.X * approachDistance,
                tangentEnd.Y * approachDistance);

            // The route's start Z depends on half the thickness, not on the passes; a hole drill
            // uses 3.08 instead of 3.23.
            double startZ = -(thickness / 2.0 + 3.23);

            var routeOp = new RouteOp
            {
                OperationId = $"contour_route_{feature.Index}",
                Tool = (ToolDefinition)endMillTool.Clone(),
                SourceCurve = outerCurve,
                ArcSegments = arcSegments,
                DepthPasses = depthPasses,
                ToolCompensation = ToolCompensation.Left,
                Approach = approach,
                Retract = retract,
                StartZ = startZ
            };

            return routeOp;
        }
    }
}
