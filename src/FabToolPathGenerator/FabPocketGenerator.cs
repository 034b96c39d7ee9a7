/*
 * Turns one pocket feature into at most one fabrication operation, using a drill if one fits and
 * otherwise a spiral pocket cut with an end mill. GenerateOperations checks its inputs and splits
 * the tools into drills and end mills. It then takes the plane of the first face of the first base
 * brep and works out the depth and the tool angles from the negated face normal. PocketUtility is
 * asked for a drill that fits the face's outer loop; a match goes to CreateDrillOp, and otherwise
 * the first end mill goes to CreateSurfaceOp. Problems are added to warningMessages and an empty
 * list is returned; nothing is thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using lornenor.FeatureEngine;
using lornenor.Utilities;
using lornenor.ToolDataModels;

namespace lornenor.FabToolPathGenerator
{
    public class FabPocketGenerator
    {
        private PocketFeature feature;
        private List<ToolDefinition> tools;
        private double thickness;
        /// <summary>
        /// Both tool lists are replaced by the out lists from ClassifyTools each time
        /// GenerateOperations runs.
        /// </summary>
        private List<ToolDefinition> drillTools = new List<ToolDefinition>();
        private List<ToolDefinition> endMillTools = new List<ToolDefinition>();

        // Error/warning collection
        public List<string> errorMessages = new List<string>();
        public List<string> warningMessages = new List<string>();

        public FabPocketGenerator(PocketFeature feature, List<ToolDefinition> tools, double thickness)
        {
            this.feature = feature;
            this.tools = tools;
            this.thickness = thickness;
        }

        /// <summary>
        /// Generate fabrication operations for this pocket.
        /// Tries drill first, falls back to endmill spiral.
        /// </summary>
        public List<DataModels.FabOperation> GenerateOperations()
        {
            var operations = new List<DataModels.FabOperation>();

            // A null feature or an empty tool list returns an empty list without adding a warning.
            if (feature == null || tools.Count == 0) return operations;

            if (feature.BaseFaces.Count == 0)
            {
                warningMessages.Add("Pocket has no base faces.");
                return operations;
            }

            // Classify tools
            PocketUtility.ClassifyTools(tools, out drillTools, out endMillTools);

            if (drillTools.Count == 0 && endMillTools.Count == 0)
            {
                warningMessages.Add("No drill or endmill tools available for pocket.");
                return operations;
            }

            // Determine pocket orientation from the first base face
            Brep faceBrep = feature.BaseFaces[0];
            // Only the first base brep and its first face are used; other base faces are not read.
            if (faceBrep == null || faceBrep.Faces.Count == 0) return operations;

            BrepFace bottomFace = faceBrep.Faces[0];
            Rhino.Geometry.Plane facePlane;
            // A face that is not planar falls back to a plane through the point and normal at the
            // middle of its U and V domains.
            if (!bottomFace.TryGetPlane(out facePlane))
            {
                facePlane = new Rhino.Geometry.Plane(
                    bottomFace.PointAt(bottomFace.Domain(0).Mid, bottomFace.Domain(1).Mid),
                    bottomFace.NormalAt(bottomFace.Domain(0).Mid, bottomFace.Domain(1).Mid));
            }

            // Compute pocket depth
            double pocketDepth = PocketUtility.ComputePocketDepth(bottomFace, feature.PocketEdgeLoopCurve);
            // The normal is negated before it becomes C and B angles. CreateDrillOp receives this
            // same vector, and CreateSurfaceOp negates the plane normal itself, so both paths use
            // one direction.
            Vector3d normal = -facePlane.Normal;
            var (cAngle, bAngle) = CoordinateTransform.NormalToCB(normal);

            // Try drill first
            Point3d drillCenter;
            // The search gets the face's outer loop as a curve. On a match it also returns the
            // center used as the drill position.
            ToolDefinition? bestDrill = PocketUtility.FindMatchingDrill(
                bottomFace.OuterLoop.To3dCurve(),
                bottomFace,
                drillTools,
                out drillCenter);

            if (bestDrill != null)
            {
                operations.Add(CreateDrillOp(drillCenter, pocketDepth, normal, bestDrill));
            }
            else if (endMillTools.Count > 0)
            {
                // Fall back to endmill spiral
                var surfaceOp = CreateSurfaceOp(faceBrep, bottomFace, facePlane,
                    pocketDepth, endMillTools[0]);
                // CreateSurfaceOp returns a nullable type, so its result is checked before it is
                // added.
                if (surfaceOp != null)
                {
                    operations.Add(surfaceOp);
                }
            }
            else
            {
                warningMessages.Add("No matching drill for pocket and no endmill available.");
            }

            return operations;
        }

        /// <summary>
        /// Create a drill operation with a peck cycle taken from the tool defaults.
        /// </summary>
        private DataModels.DrillOp CreateDrillOp(Point3d center, double depth,
            Vector3d normal, ToolDefinition drillTool)
        {
            var (cAngle, bAngle) = CoordinateTransform.NormalToCB(normal);

            // A step-down of zero or less in the tool defaults falls back to 6.5, the same value
            // PeckCycle uses by default.
            double depthPerPass = drillTool.Defaults.StepDown > 0 ?
                drillTool.Defaults.StepDown : 6.5;

            // StartZ = -(half the board thickness + 3.08 mm clearance)
            double startZ = -(thickness / 2.0 + 3.08);

            // Example: a 24 mm board gives StartZ = -(12 + 3.08) = -15.08. The tool is cloned so
            // the operation holds its own copy.
            return new DataModels.DrillOp
            {
                OperationId = $"pocket_drill_{feature.Index}",
                Tool = (ToolDefinition)drillTool.Clone(),
                Position = center,
                Depth = depth,
                CAngle = cAngle,
                BAngle = bAngle,
                StartZ = startZ,
                PeckCycle = new DataModels.PeckCycle(
                    stepDown: depthPerPass,
                    retractMode: DataModels.RetractMode.FullRetract)
            };
        }

        /// <summary>
        /// Create a SurfaceOp with spiral pocketing for an endmill.
        /// Computes spiral parameters from pocket geometry and tool properties.
        /// </summary>
        private DataModels.SurfaceOp? CreateSurfaceOp(Brep baseFaceBrep, BrepFace baseFace,
            Rhino.Geometry.Plane facePlane, double pocketDepth, ToolDefinition endMillTool)
        {
            // Step-over is a multiple of the diameter. A 10 mm tool with a default factor of 0.4
            // gives 4 mm; a factor of zero or less gives 20 mm.
            double toolDiam = endMillTool.Physical.Diameter;
            double toolRadius = toolDiam / 2.0;

            var (cAngle, bAngle) = CoordinateTransform.NormalToCB(-facePlane.Normal);

            // Compute step-over: use tool definition or default to 2x tool diameter
            double stepOver = endMillTool.Defaults.StepOver > 0 ?
                endMillTool.Physical.Diameter * endMillTool.Defaults.StepOver :
                endMillTool.Physical.Diameter * 2;

            // Compute boundary curve by insetting by tool radius.
            Curve boundary = CurveUtility.OffsetCurveInward(baseFace.OuterLoop.To3dCurve(), facePlane, toolRadius);

            // Compute bounding box for spiral generation
            BoundingBox bb;
            // If the inward offset gives null, the box of the whole base brep is used instead, so
            // spiral sizing still follows the pocket.
            if (boundary != null)
            {
                bb = boundary.GetBoundingBox(true);
            }
            else
            {
                bb = baseFaceBrep.GetBoundingBox(true);
            }
            double boundingWidth = bb.Max.X - bb.Min.X;
            double boundingLength = bb.Max.Y - bb.Min.Y;
            // Uses the box's world X and Y extents; the larger of the two limits how far the
            // spirals grow.
            double maxDimension = Math.Max(boundingWidth, boundingLength);

            // Generate concentric square spirals from center outward.
            // ziY() applies B-angle compensation:
            //   zi = (bAngle > 0.01) ? (-(yi * tanB)) : 0
            // For tilted tools (B≠0), the spiral Z must account for the B-angle tilt.
            double tanB = Math.Tan(bAngle * Math.PI / 180.0);
            // Example: at B = 45, tanB is 1, so a segment moving +5 in Y gets a Z change of -5. At
            // B of 0.01 or less every segment stays flat.
            double ziY(double yi) => (bAngle > 0.01) ? (-yi * tanB) : 0;

            var spirals = new List<DataModels.SpiralPass>();
            double sideLength = stepOver / 2.0; // Start small, grow outward
            // Side lengths start at half the step-over and grow by one step-over while they stay
            // within 60 percent of the larger extent. Example: a step-over of 4 and a 50 mm extent
            // allow sides 2, 6, 10 and so on up to 30, which is eight passes.
            while (sideLength <= maxDimension * 0.6)
            {
                var spiral = new DataModels.SpiralPass(sideLength);

                double half = sideLength / 2.0;
                // Square spiral: 4 sides + small closing return.
                spiral.Segments.Add(new DataModels.SpiralSegment(0, half, ziY(half)));
                // Segments are relative moves. The 0.001 side-length offsets on the cross axis
                // cancel each other, so the five deltas add up to zero in X and Y and each pass
                // ends where it started.
                spiral.Segments.Add(new DataModels.SpiralSegment(sideLength, sideLength * 0.001, ziY(sideLength * 0.001)));
                spiral.Segments.Add(new DataModels.SpiralSegment(sideLength * 0.001, -sideLength, ziY(-sideLength)));
                spiral.Segments.Add(new DataModels.SpiralSegment(-sideLength, -sideLength * 0.001, ziY(-sideLength * 0.001)));
                spiral.Segments.Add(new DataModels.SpiralSegment(-sideLength * 0.001, half, ziY(half)));

                spirals.Add(spiral);
                sideLength += stepOver; // Concentric spacing = stepOver
            }

            // Compute start position at face center
            var startPos = new Point3d((bb.Min.X + bb.Max.X) / 2, (bb.Min.Y + bb.Max.Y) / 2, (bb.Min.Z + bb.Max.Z) / 2);

            // SourceSurface points at the caller's brep itself rather than a duplicate, while the
            // tool is cloned. StartPosition is the center of the same box used for sizing,
            // including its middle Z.
            return new DataModels.SurfaceOp
            {
                OperationId = $"pocket_surface_{feature.Index}",
                Tool = (ToolDefinition)endMillTool.Clone(),
                SourceSurface = baseFaceBrep,
                Boundary = boundary,
                PocketStrategy = DataModels.PocketStrategy.Spiral,
                Spirals = spirals,
                StepOver = stepOver,
                CAngle = cAngle,
                BAngle = bAngle,
                StartPosition = startPos
            };
        }
    }
}
