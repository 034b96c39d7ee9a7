/*
 * Builds robot tool paths for one hole feature. GenerateToolPath skips the hole when input is
 * missing or all of its faces were already processed, applies config overrides, and sorts the
 * tools into end mills and drills. For straight or inclined holes it then cuts with a matching
 * drill in pecks, or else steps an inward-offset end-mill outline down the hole. Cut curves
 * receive planes, approach paths and robot orientation. All of these results are written into the
 * shared public lists. The hole's faces are recorded as processed only when at least one cut curve
 * exists.
 */
using lornenor.AllConfig;
using lornenor.DataModels;
using lornenor.FeatureEngine;
using lornenor.ToolDataModels;
using lornenor.Utilities;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using static lornenor.ToolDataModels.ToolDefinitionList;

namespace lornenor.ToolPathGenerator
{
    public class HoleToolPathGenerator
    {
        // ---------- Properties - for debugging ----------
        public List<ToolPathPlaneModel> toolPathPlaneModels = new List<ToolPathPlaneModel>();
        public List<Plane> planeList = new List<Plane>(); // 生成したプレーンのリスト
        public List<ToolPathCurveModel> toolPathModels = new List<ToolPathCurveModel>();
        public List<Curve> toolPathCurve = new List<Curve>(); // 生成したカーブのリスト

        public string toolIDUsed = string.Empty; // 使用したツールID
        /// <summary>
        /// Filled by MarkFacesAsProcessed with this hole's face indices, without duplicates, so
        /// callers can merge it into the set passed to the next generator.
        /// </summary>
        public List<int> currentProcessedFaces = new List<int>();
        /// <summary>
        /// Holds the caller's list itself, as the constructor assigns the reference;
        /// GenerateToolPath returns early when every face of the hole is already in it.
        /// </summary>
        public List<int> previouslyProcessedFaces = new List<int>();
        public List<string> errorMessages = new List<string>();
        public List<string> warningMessages = new List<string> ();

        // ---------- Properties - for Config ----------
        private double PlaneInterval = 5.0;

        /// <summary>
        /// Only PlaneInterval is requested from these configs, and ApplyConfigs receives its name
        /// through nameof.
        /// </summary>
        public List<IConfigBase> allConfigs { get; set; } = new List<IConfigBase>();

        // ---------- Variables ----------
        private HoleFeature holeFeature;
        private List<ToolDefinition> tools = new List<ToolDefinition>();
        private Plane homePosition = Plane.Unset;

        private List<ToolDefinition> endMillTools = new List<ToolDefinition>();
        private List<ToolDefinition> drillTools = new List<ToolDefinition>();
        /// <summary>
        /// Reference point high on +Z used to order the hole curves: with centroids at z=10 and
        /// z=0, the z=10 curve is nearer, so it becomes the start curve.
        /// </summary>
        private Point3d farPoint = new Point3d(0, 0, 999999);

        // ---------- Public methods ----------
        public HoleToolPathGenerator(
            HoleFeature _holeFeature,
            List<ToolDefinition> _tools,
            List<int> _processedFaces,
            Plane _homePosition

        )
        {
            holeFeature = _holeFeature;
            tools = _tools;
            previouslyProcessedFaces = _processedFaces;
            homePosition = _homePosition;
        }

        public void GenerateToolPath()
        {
            // With no hole or no tools nothing is produced and no faces are marked.
            if(holeFeature == null || tools.Count == 0)
            {
                return;
            }

            // The Count check keeps a hole with no face indices from being skipped, since All over
            // an empty list is true.
            if(holeFeature.FaceIndices.Count > 0 && holeFeature.FaceIndices.All(fi => previouslyProcessedFaces.Contains(fi)))
            {
                return;
            }

            if(allConfigs.Count > 0)
            {
                ConfigGetter.ApplyConfigs(this, allConfigs, new List<string>() { nameof(PlaneInterval) });
            }

            ClassifyTools();

            // Tools that are neither end mills nor drills are ignored, so a list holding only such
            // tools yields nothing.
            if(endMillTools.Count == 0 && drillTools.Count == 0)
            {
                return;
            }

            // Other hole types produce no cut paths; their faces are then not marked.
            if (
                holeFeature.HoleType == HoleType.straight ||
                holeFeature.HoleType == HoleType.inclined
            )
            {
                GenerateStraightOrInclinedHolePath();
            }

            // Runs even when no cut curve was made, working on the lists as they stand.
            AddApproachPaths();
            
            // Orientation comes after approach paths so that approach planes are oriented along
            // with the cut planes.
            ToolPathUtility.OrientPlanesForRobot(homePosition, planeList, toolPathPlaneModels);
            // Only a hole that got a cut path counts as done.
            if (toolPathModels.Count > 0)
                MarkFacesAsProcessed();
        }

        // ---------- Utility stuff ----------

        private void ClassifyTools()
        {
            // Appends to the classified lists; each tool lands in at most one of them.
            foreach (var tool in tools)
            {
                if (tool.Physical.Type == ToolType.Endmill)
                {
                    endMillTools.Add(tool);
                }
                else if (tool.Physical.Type == ToolType.Drill)
                {
                    drillTools.Add(tool);
                }
            }
        }

        /// <summary>
        /// Predicts the tool type the path step would choose: Drill only when a drill matches the
        /// start curve, otherwise Endmill. It reads HoleStartCurve as given, without the near/far
        /// reordering applied during generation.
        /// </summary>
        public static ToolType MatchTool(HoleFeature feature, List<ToolDefinition> tools)
        {
            // Null input falls back to Endmill rather than failing.
            if(feature == null || tools == null)
            {
                return ToolType.Endmill;
            }
                
            if (feature.HoleType != HoleType.straight && feature.HoleType != HoleType.inclined)
            {
                return ToolType.Endmill;
            }

            var drills = tools.Where(t => t.Physical.Type == ToolType.Drill).ToList();

            if (drills.Count > 0 && feature.HoleStartCurve != null)
            {
                var matched = HoleUtility.FindMatchingDrill(feature.HoleStartCurve, drills, out Point3d _);
                if (matched != null)
                    return ToolType.Drill; // preferred
            }

            return ToolType.Endmill; // fallback
        }

        // ---------- Private methods ----------


        private void GenerateStraightOrInclinedHolePath()
        {
            // Must run first, because drill matching, the pecking origin and the hole axis are all
            // taken from the start curve.
            RearrangeStartAndEndCurves(); // Ensure the start curve is near and the end curve is far
            Curve startCurve = holeFeature.HoleStartCurve;
            Curve endCurve = holeFeature.HoleEndCurve;

            // Besides the drill, this yields the start curve's center, which becomes the origin of
            // every pecking segment.
            ToolDefinition matchedDrill = HoleUtility.FindMatchingDrill(startCurve, drillTools, out Point3d startPointCenter);
            if (matchedDrill != null)
            {
                // If pecking fails validation, no end-mill path is tried, so the hole gets no cut
                // curves.
                GeneratePeckingCurves(startPointCenter, matchedDrill); // drill first
            }
            else
            {
                GenerateEndMillHolePath(startCurve, endCurve);
            }

            // Planes are built from whatever cut curves exist at this point, possibly none.
            GeneratePlanesFromCurves();

        }

        private void GenerateEndMillHolePath(Curve startCurve, Curve endCurve)
        {
            if (endMillTools.Count == 0)
            {
                return;
            }

            // The first end mill in list order is always used; its diameter is not compared with
            // the hole.
            var tool = endMillTools[0];
            var toolRadius = tool.Physical.Diameter / 2.0;

            toolIDUsed = tool.ToolId; // Use the ID of the end mill

            // Offsetting by the radius keeps the tool's edge on the hole wall, e.g. a 6 mm end
            // mill offsets the outline 3 mm inward.
            Curve offsetStart = startCurve != null ? startCurve.OffsetHoleCurveInward(toolRadius) : null;
            Curve offsetEnd = endCurve != null ? endCurve.OffsetHoleCurveInward(toolRadius) : null;

            // Without an inward start outline there are no passes; a null end outline is allowed
            // here.
            if (offsetStart != null)
            {
                GenerateDepthStepCurves(offsetStart, offsetEnd, tool);
            }
        }

        /// <summary>
        /// Adds each face once even if the hole lists it twice.
        /// </summary>
        private void MarkFacesAsProcessed()
        {
            foreach (var f in holeFeature.FaceIndices)
            {
                if (!currentProcessedFaces.Contains(f))
                {
                    currentProcessedFaces.Add(f);
                }
            }
        }

        private void AddApproachPaths()
        {
            ToolPathUtility.AddApproachPaths(
                planeList, toolPathPlaneModels, 
                toolPathCurve, toolPathModels, 
                homePosition, false);
        }

        /// <summary>
        /// Leaves the order unchanged unless both curves exist and both centroids can be computed.
        /// </summary>
        private void RearrangeStartAndEndCurves()
        {
            if (holeFeature.HoleStartCurve == null || holeFeature.HoleEndCurve == null)
            {
                return;
            }
                
            var mass1 = AreaMassProperties.Compute(holeFeature.HoleStartCurve);
            var mass2 = AreaMassProperties.Compute(holeFeature.HoleEndCurve);
            if(mass1 == null || mass2 == null)
            {
                return;
            }
                
            Point3d centroid1 = mass1.Centroid;
            Point3d centroid2 = mass2.Centroid;
            // Swaps when the start centroid is farther from farPoint, so the start ends up on the
            // higher side.
            if (centroid1.DistanceTo(farPoint) > centroid2.DistanceTo(farPoint))
            {
                (holeFeature.HoleEndCurve, holeFeature.HoleStartCurve) = 
                    (holeFeature.HoleStartCurve, holeFeature.HoleEndCurve);
            }
        }

        /// <summary>
        /// Example with depth 10 and step 3: numSegments is ceil(10/3)=4, so the loop cuts lines
        /// from the start to 3, 3 to 6 and 6 to 9, and the final segment runs 9 to 10. With depth 9
        /// the loop stops at 6 and the final segment runs 6 to 9.
        /// </summary>
        private void GeneratePeckingCurves(Point3d startPointCenter, ToolDefinition drillTool)
        {
            // The drill's margin height is added to the hole depth.
            if (!HoleUtility.ComputeHoleAxis(
                holeFeature.HoleStartCurve,
                holeFeature.HoleEndCurve,
                0, drillTool.Defaults.MarginHeight,
                out Vector3d holeAxis, out double depth))
            {
                return;
            }

            // Step1: Validate drill depth
            if (depth > drillTool.Physical.TotalLength)
            {
                errorMessages.Add($"穴の深さ {depth} はドリルの深さ {drillTool.Physical.TotalLength} より大きい場合があります。");
                return;
            }

            // Step1.2: Validate hole and drill depth
            if (depth <= 0 || drillTool.Defaults.StepDown <= 0)
            {
                errorMessages.Add($"穴の深さ  {depth} とドリルの深さ {drillTool.Physical.TotalLength} は０以上必要です。");
                return;
            }

            toolIDUsed = drillTool.ToolId; // Use the ID of the matched drill

            // Step2: Generate pecking curves
            // This is a simple implementation that generates a series of small lines along the hole depth
            Point3d lastPoint = startPointCenter;
            int numSegments = (int)Math.Ceiling(depth / drillTool.Defaults.StepDown);
            for (int i = 1; i < numSegments; i++)
            {
                double t = i * drillTool.Defaults.StepDown;

                // Stops the loop early if floating-point rounding puts a step at or past full
                // depth, leaving that part to the final segment.
                if (t >= depth) break;

                Point3d p = startPointCenter + (holeAxis * t);
                Curve segment = new LineCurve(lastPoint, p);
                toolPathCurve.Add(segment);
                toolPathModels.Add(new ToolPathCurveModel(segment, ToolPathType.LineCut, drillTool.ToolId)); // Add to path models

                // Add retract if defined
                if (drillTool.Defaults.RetractRate > 0.0)
                {
                    // The retract is a separate short line backing out along the axis; the next
                    // cut still starts from p, not from the retract point.
                    Point3d retractPoint = p + (-holeAxis * drillTool.Defaults.RetractRate);
                    Curve retract = new LineCurve(p, retractPoint);
                    toolPathCurve.Add(retract);
                    toolPathModels.Add(new ToolPathCurveModel(retract, ToolPathType.LineCut, drillTool.ToolId));
                }

                lastPoint = p;
            }
            // Final segment to reach full depth
            Point3d finalPoint = startPointCenter + (holeAxis * depth);
            Curve lastSegment = new LineCurve(lastPoint, finalPoint);
            toolPathCurve.Add(lastSegment);
            // Always added after validation, so any valid depth gives at least one segment.
            toolPathModels.Add(new ToolPathCurveModel(lastSegment, ToolPathType.LineCut, drillTool.ToolId)); // Add to path models

        }

        /// <summary>
        /// Used when stepping is impossible: the offset outlines are emitted as-is, at their
        /// original positions, as cut curves.
        /// </summary>
        private void AddFallbackCurves(Curve offsetStart, Curve offsetEnd)
        {
            if (endMillTools.Count == 0)
            {
                return;
            }

            toolPathCurve.Add(offsetStart);
            toolPathModels.Add(new ToolPathCurveModel(offsetStart, ToolPathType.LineCut, endMillTools[0].ToolId));

            if (offsetEnd != null)
            {
                toolPathCurve.Add(offsetEnd);
                toolPathModels.Add(new ToolPathCurveModel(offsetEnd, ToolPathType.LineCut, endMillTools[0].ToolId));
            }
        }


        /// <summary>
        /// Uses the same stepping as pecking, but each pass is a copy of the offset start outline
        /// moved t along the axis; depth 10 with step 3 gives passes at 3, 6, 9 and a final pass at
        /// 10.
        /// </summary>
        private void GenerateDepthStepCurves(Curve offsetStart, Curve offsetEnd, ToolDefinition endMillTool)
        {
            if (!HoleUtility.ComputeHoleAxis(
                holeFeature.HoleStartCurve, 
                holeFeature.HoleEndCurve, 
                0, 
                endMillTool.Defaults.MarginHeight, 
                out Vector3d holeAxis, out double depth))
            {
                // An axis that cannot be computed still yields the unstepped outlines.
                AddFallbackCurves(offsetStart, offsetEnd);
                return;
            }

            // Unlike the other failures, an over-deep hole gives an error and no fallback curves.
            if (depth > endMillTool.Physical.TotalLength)
            {
                errorMessages.Add("穴の深さはエンドミルの深さより大きい場合があります。");
                return;
            }

            if (depth <= 0 || endMillTool.Defaults.StepDown <= 0)
            {
                AddFallbackCurves(offsetStart, offsetEnd);
                return;
            }

            int numSegments = (int)Math.Ceiling(depth / endMillTool.Defaults.StepDown);
            for (int z = 1; z < numSegments; z++) // Start at 1 to avoid zero translation
            {
                double t = z * endMillTool.Defaults.StepDown;
                if (t >= depth) break;

                // Duplicating keeps the offset outline unmoved for later passes and the final
                // curve.
                Curve translated = offsetStart.DuplicateCurve();
                translated.Translate(holeAxis * t);
                toolPathCurve.Add(translated);
                toolPathModels.Add(new ToolPathCurveModel(translated, ToolPathType.LineCut, endMillTool.ToolId)); // Add to path models

                // Add retract if defined
                if (endMillTool.Defaults.RetractRate > 0.0)
                {
                    // Backs out from the end point of the translated pass by RetractRate along the
                    // axis.
                    Point3d retractPoint = translated.PointAtEnd + (-holeAxis * endMillTool.Defaults.RetractRate);
                    Curve retract = new LineCurve(translated.PointAtEnd, retractPoint);
                    toolPathCurve.Add(retract);
                    toolPathModels.Add(new ToolPathCurveModel(retract, ToolPathType.LineCut, endMillTool.ToolId)); // Add retract to path models
                }
            }

            // Final segment to reach full depth
            Curve finalCurve = offsetStart.DuplicateCurve();
            finalCurve.Translate(holeAxis * depth);
            toolPathCurve.Add(finalCurve);
            toolPathModels.Add(new ToolPathCurveModel(finalCurve, ToolPathType.LineCut, endMillTool.ToolId)); // Add final curve to path models
        }


        /// <summary>
        /// Recomputes the axis with zero margin, since only its direction is used here; the
        /// returned depth is ignored.
        /// </summary>
        private void GeneratePlanesFromCurves()
        {
            // If the hole axis cannot be computed, abort
            if (!HoleUtility.ComputeHoleAxis(
                holeFeature.HoleStartCurve,
                holeFeature.HoleEndCurve,
                0, 0, 
                out Vector3d holeAxis, out double depth))
            {
                return;
            }

            // Flip Z-axis to ensure approach from top for milling tools
            holeAxis = -holeAxis;

            // Gets the reversed axis and PlaneInterval, which the configs may have overridden.
            ToolPathUtility.GeneratePlanesFromToolPathModels(toolPathModels, planeList, toolPathPlaneModels, 
                holeAxis, PlaneInterval);
        }
    }
}
