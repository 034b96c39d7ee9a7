/*
 * Generates CNC tool paths that clear the planar face around a boss. GenerateToolPath filters the
 * input and picks a tool. For a straight boss it turns the face's inner loops into closed rings
 * offset outward from the boss wall until they reach the face's outer edge. Helpers offset curves,
 * clip rings against the face boundary, subtract the rings grown around other inner loops, and
 * drop small areas. For end mills with a step-down, the rings are copied to several heights and
 * linked on a safe plane, then ToolPathUtility turns the curves into planes, adds approach paths
 * and orients them for the robot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using lornenor.DataModels;
using lornenor.ToolDataModels;
using lornenor.FeatureEngine;
using lornenor.AllConfig;

namespace lornenor.ToolPathGenerator
{
    /// <summary>
    /// Each GenerateToolPath call appends to the public output lists and to the private tool lists,
    /// and nothing here clears them, so an instance is meant for one run.
    /// </summary>
    public class BossToolPathGenerator
    {
        /// <summary>
        /// Supplies the base face, the boss type, the boss base curve and a map of sibling features
        /// keyed by inner loop position.
        /// </summary>
        private BossFeature bossFeature;
        private List<ToolDefinition> tools = new List<ToolDefinition>();
        private Plane homePosition = Plane.Unset;
        private List<ToolDefinition> endMillTools = new List<ToolDefinition>();
        private List<ToolDefinition> routerTools = new List<ToolDefinition>();
        /// <summary>
        /// Output planes and their models, filled by ToolPathUtility from toolPathModels in
        /// GeneratePlanesFromCurves and then extended with approach paths.
        /// </summary>
        public List<ToolPathPlaneModel> toolPathPlaneModels = new List<ToolPathPlaneModel>();
        public List<Plane> planeList = new List<Plane>();
        /// <summary>
        /// Every curve added here is also added to toolPathCurve in the same order, so the two
        /// lists stay parallel.
        /// </summary>
        public List<ToolPathCurveModel> toolPathModels = new List<ToolPathCurveModel>();
        public List<Curve> toolPathCurve = new List<Curve>();
        /// <summary>
        /// Set to the id of the chosen tool before any geometry check, so it can be filled even
        /// when no path is produced.
        /// </summary>
        public string toolIDUsed = string.Empty;
        public List<IConfigBase> allConfigs { get; set; } = new List<IConfigBase>();
        /// <summary>
        /// Receives this run's base face index, while previouslyProcessedFaces, given by the
        /// caller, is only read to skip faces already machined.
        /// </summary>
        public List<int> currentProcessedFaces = new List<int>();
        public List<int> previouslyProcessedFaces = new List<int>();
        public List<string> errorMessages = new List<string>();
        public List<string> warningMessages = new List<string>();
        public Brep originalBrep;

        // Configurable parameters
        private double PlaneInterval = 5.0;
        /// <summary>
        /// Minimum absolute area in squared model units. Rings and difference pieces below it are
        /// dropped in GenerateIsoCurvesByOffsetting.
        /// </summary>
        public double SmallestArea = 100.0;
        /// <summary>
        /// Distance along the face normal from the first curve of the top pass to the safe plane
        /// used between height passes.
        /// </summary>
        public double BossTopOffset = 10.0;

        /// <summary>
        /// The processed-face list is kept as the caller's list object, not copied.
        /// </summary>
        public BossToolPathGenerator(
            BossFeature _bossFeature,
            List<ToolDefinition> _tools,
            List<int> _processedFaces,
            Plane _homePosition,
            Brep _originalBrep)
        {
            bossFeature = _bossFeature;
            tools = _tools;
            previouslyProcessedFaces = _processedFaces;
            homePosition = _homePosition;
            originalBrep = _originalBrep;
        }

        public void GenerateToolPath()
        {
            // Nothing is produced without a feature or at least one tool, and the output lists
            // stay untouched.
            if (bossFeature == null || tools.Count == 0)
                return;
            // A face already machined by an earlier generator is skipped entirely, including
            // approach paths and marking.
            if (previouslyProcessedFaces.Contains(bossFeature.BaseFaceIndex))
                return;

            // Only the two listed names are requested from the configs; BossTopOffset keeps its
            // value unless set directly.
            if (allConfigs.Count > 0)
                ConfigGetter.ApplyConfigs(this, allConfigs, new List<string> { "PlaneInterval", "SmallestArea" });

            // Tools of types other than Endmill and Router are ignored, so a tool list with only
            // such types ends the run here.
            ClassifyTools();
            if (endMillTools.Count == 0 && routerTools.Count == 0)
                return;

            Brep baseFaceBrep = bossFeature.BaseFace;

            // Only straight bosses get cutting curves. For other boss types the following steps
            // still run, on whatever the output lists already hold.
            if (bossFeature.BossType == BossType.straight)
                GeneratePlaneListForStraightBoss(baseFaceBrep);

            // The order matters: approach paths are added to the planes made from the curves, the
            // planes are then oriented against homePosition, and marking comes last, so a face is
            // only recorded after a full run.
            AddApproachPaths();
            ToolPathUtility.OrientPlanesForRobot(homePosition, planeList, toolPathPlaneModels);
            MarkFacesAsProcessed();
        }

        /// <summary>
        /// Sorts the tools by physical type into the two lists, keeping their input order; repeated
        /// calls append the same tools again.
        /// </summary>
        private void ClassifyTools()
        {
            foreach (var tool in tools)
            {
                if (tool.Physical.Type == ToolType.Endmill)
                    endMillTools.Add(tool);
                else if (tool.Physical.Type == ToolType.Router)
                    routerTools.Add(tool);
            }
        }

        /// <summary>
        /// Reports Router when any router is present and Endmill otherwise, including when either
        /// argument is null; the feature itself is not inspected.
        /// </summary>
        public static ToolType MatchTool(BossFeature feature, List<ToolDefinition> tools)
        {
            if (feature == null || tools == null)
                return ToolType.Endmill;
            if (tools.Any(t => t.Physical.Type == ToolType.Router))
                return ToolType.Router;
            return ToolType.Endmill;
        }

        // =====================================================
        // STRAIGHT BOSS PATH GENERATION (outward rings)
        //
        // Step 1: Offset the boss wall loop outward by the tool radius.
        // Step 2: Offset that ring outward iteratively by the step-over,
        //         clipping against the plateau boundary (boolean intersection check).
        // Step 3: Repeat passes at multiple heights for end mills with a step-down.
        // =====================================================
        private void GeneratePlaneListForStraightBoss(Brep baseFaceBrep)
        {
            // Routers win over end mills. GenerateToolPath has already ensured at least one of the
            // two lists is non-empty.
            ToolDefinition? tool = routerTools.Count > 0 ? routerTools[0] : endMillTools[0];
            toolIDUsed = tool.ToolId;
            if (tool == null) return;

            bool isEndmill = tool.Physical.Type == ToolType.Endmill;
            double toolRadius = tool.Physical.Diameter / 2.0;
            // StepOver is a fraction of the diameter: a 10 mm tool with StepOver 0.4 gives 4 mm
            // between rings.
            double stepOver = tool.Physical.Diameter * tool.Defaults.StepOver;

            if (baseFaceBrep == null || baseFaceBrep.Faces.Count == 0) return;

            BrepFace baseFace = baseFaceBrep.Faces[0];
            // The normal at the parameter midpoint becomes the offset plane's normal for
            // non-planar faces and the direction of the safe plane and of the pass planes.
            Vector3d faceNormal = baseFace.NormalAt(
                baseFace.Domain(0).Mid, baseFace.Domain(1).Mid);

            Plane facePlane;
            // TryGetPlane fails for non-planar faces, so a plane through the midpoint is built
            // instead. Such faces later yield no ring curves, because
            // GenerateIsoCurvesByOffsetting rejects them.
            if (!baseFace.TryGetPlane(out facePlane))
            {
                Point3d facePoint = baseFace.PointAt(
                    baseFace.Domain(0).Mid, baseFace.Domain(1).Mid);
                facePlane = new Plane(facePoint, faceNormal);
            }

            // Outer boundary (the plateau edge)
            Curve? outerBoundary = baseFace.OuterLoop.To3dCurve();
            if (outerBoundary == null) return;

            // Collect inner loops
            List<Curve> otherInnerLoops = new();
            List<Curve> allInnerCurves = new();
            // Only inner loops that convert to a curve are kept, so positions in allInnerCurves
            // can differ from loop indices on the face when a conversion fails.
            foreach (BrepLoop loop in baseFace.Loops)
            {
                if (loop.LoopType == BrepLoopType.Inner)
                {
                    Curve? loopCurve = loop.To3dCurve();
                    if (loopCurve != null) allInnerCurves.Add(loopCurve);
                }
            }

            Curve? bossOuterRing = null;
            // With one inner loop, that loop is taken as the boss wall without checking the boss
            // base curve.
            if (allInnerCurves.Count == 1)
            {
                Curve? ring = OffsetCurveOutward(allInnerCurves[0], facePlane, toolRadius);
                if (ring != null) bossOuterRing = ring;
            }
            else if (allInnerCurves.Count > 1)
            {
                // With several inner loops, the wall is the loop whose centroid lies nearest the
                // boss base curve's centroid. Every other loop is judged by the sibling feature
                // stored under its position.
                int wallIdx = FindBossWallLoopIndex(allInnerCurves);
                for (int i = 0; i < allInnerCurves.Count; i++)
                {
                    Curve currentCurve = allInnerCurves[i];
                    if (i == wallIdx)
                    {
                        var bossOuter = OffsetCurveOutward(currentCurve, facePlane, toolRadius);
                        if (bossOuter != null) bossOuterRing = bossOuter;
                    }
                    else
                    {
                        // A loop with no recorded sibling is still ringed. A sibling pocket or
                        // hole, or a sibling of any type other than Boss, adds nothing.
                        var sibling = FindSiblingForInnerLoop(i);
                        if (sibling == null)
                        {
                            var ring = OffsetCurveOutward(currentCurve, facePlane, toolRadius);
                            if (ring != null) otherInnerLoops.Add(ring);
                        }
                        else if (sibling.FeatureType != FeatureType.Pocket &&
                                 sibling.FeatureType != FeatureType.Hole)
                        {
                            // Only straight and taperedUp sibling bosses get a ring. Other boss
                            // shapes are left out of both the cut and the subtraction.
                            if (sibling.FeatureType == FeatureType.Boss)
                            {
                                var sibBoss = sibling as BossFeature;
                                if (sibBoss != null && (
                                    sibBoss.BossType == BossType.straight ||
                                    sibBoss.BossType == BossType.taperedUp))
                                {
                                    var ring = OffsetCurveOutward(currentCurve, facePlane, toolRadius);
                                    if (ring != null) otherInnerLoops.Add(ring);
                                }
                            }
                        }
                    }
                }
            }

            // =====================================================
            // ISO CURVE GENERATION
            // 1. Rings around the other inner loops
            // 2. Rings offset outward from the boss wall
            // =====================================================
            List<Curve> finalCurveList = new();
            // Rings around other inner loops are cut as they are and also act as the areas
            // subtracted from the boss rings below.
            finalCurveList.AddRange(otherInnerLoops);

            bool success = false;
            // bossOuterRing may still be null here when the wall offset failed, and the method
            // then reports failure.
            List<Curve> isoCurves = GenerateIsoCurvesByOffsetting(
                baseFace, bossOuterRing, outerBoundary,
                otherInnerLoops, facePlane, stepOver, out success);
            // On failure only the rings around other inner loops remain; if there are none the
            // method ends with no output.
            if (success) finalCurveList.AddRange(isoCurves);

            if (finalCurveList.Count == 0) return;

            // =====================================================
            // STEP 3: OPTIMIZE START POINTS
            // Call this ONCE after all curves are generated
            // =====================================================
            ToolPathUtility.OptimizeCurveStartPoints(finalCurveList);

            // =====================================================
            // STEP 4: HEIGHT PASSES (end mills with a step-down)
            // =====================================================
            List<List<Curve>> heightPasses = new();
            double stepDown = tool.Defaults.StepDown;

            // Height passes apply only to end mills with a positive step-down and a known original
            // solid. Routers, and end mills without these, cut the curves once at face level.
            if (isEndmill && stepDown > 0 && originalBrep != null)
            {
                // stockPoint is where the face normal leaves the original solid's bounding box,
                // the stock surface above the face. faceCenter is the face centroid, with the
                // parameter midpoint as the fallback.
                Plane postCNCPlane = MovePathUtility.SearchHomePositionForFace(baseFace, originalBrep, 0);
                Point3d stockPoint = postCNCPlane.Origin;
                AreaMassProperties? faceAmp = AreaMassProperties.Compute(baseFace);
                Point3d faceCenter = faceAmp?.Centroid ?? baseFace.PointAt(
                    baseFace.Domain(0).Mid, baseFace.Domain(1).Mid);

                Vector3d heightVec = faceCenter - stockPoint;
                double totalHeight = heightVec.Length;

                // A stock point on or within 0.001 of the face centroid means no depth to step
                // through, and heightPasses stays empty.
                if (totalHeight > 0.001)
                {
                    heightVec.Unitize();
                    // moveVec first lifts the curves from the face to the stock surface. heightVec *
                    // passDepth then lowers them again. Pass 0 is therefore on the stock
                    // surface and later passes go down, ending at the face level.
                    Vector3d moveVec = stockPoint - faceCenter;
                    // For a height of 12 and a step-down of 5 this gives 3, so the loop below
                    // makes 4 copies at depths 0, 5, 10 and 12.
                    int numPasses = (int)Math.Ceiling(totalHeight / tool.Defaults.StepDown);

                    for (int i = 0; i <= numPasses; i++)
                    {
                        // Math.Min clamps the last pass to the full height, so the deepest copy
                        // lands exactly on the face instead of below it.
                        double passDepth = Math.Min(tool.Defaults.StepDown * i, totalHeight);
                        Transform moveTransform = Transform.Translation(
                            moveVec + heightVec * passDepth);

                        // Each pass gets duplicates, so finalCurveList and the other passes are
                        // not moved by the transform.
                        var curveListCopy = new List<Curve>();
                        foreach (var crv in finalCurveList)
                        {
                            var dup = crv.DuplicateCurve();
                            dup.Transform(moveTransform);
                            curveListCopy.Add(dup);
                        }
                        heightPasses.Add(curveListCopy);
                    }
                }
            }

            // =====================================================
            // STEP 5: ADD TO MODELS
            // =====================================================
            if (heightPasses.Count > 1)
            {
                // The safe plane sits BossTopOffset above the first curve of pass 0, on the stock
                // surface, along the face normal. Links between passes travel on this plane.
                Point3d topSafePoint = heightPasses[0][0].PointAtStart + faceNormal * BossTopOffset;
                // The safe plane is normal to the face, so projecting a pass's start or end onto
                // it gives the retract height above that point.
                Plane safePlane = new Plane(topSafePoint, faceNormal);
                Point3d lastEndPoint = topSafePoint;

                for (int passIdx = 0; passIdx < heightPasses.Count; passIdx++)
                {
                    var currentPass = heightPasses[passIdx];

                    // Pass 0, on the stock surface, has nothing to cut and is not added to the
                    // outputs; only the passes from index 1 on are emitted.
                    if (passIdx > 0)
                    {
                        Point3d currentStart = currentPass[0].PointAtStart;
                        Point3d currentStartOnPlane = safePlane.ClosestPoint(currentStart);

                        // The travel line on the safe plane is left out when the previous retract
                        // already ends at the new start's projection.
                        if (lastEndPoint.DistanceTo(currentStartOnPlane) > 0.001)
                        {
                            Curve moveToPath = new LineCurve(lastEndPoint, currentStartOnPlane);
                            toolPathCurve.Add(moveToPath);
                            toolPathModels.Add(new ToolPathCurveModel(
                                moveToPath, ToolPathType.LineCut, tool.ToolId));
                        }

                        // Plunges straight from the safe plane to the first curve of the pass.
                        // Curves within one pass follow each other with no linking lines added
                        // here.
                        Curve connector = new LineCurve(currentStartOnPlane, currentStart);
                        toolPathCurve.Add(connector);
                        toolPathModels.Add(new ToolPathCurveModel(
                            connector, ToolPathType.LineCut, tool.ToolId));

                        toolPathCurve.AddRange(currentPass);
                        foreach (var crv in currentPass)
                            toolPathModels.Add(new ToolPathCurveModel(
                                crv, ToolPathType.LineCut, tool.ToolId));

                        // Every pass but the last retracts to the safe plane. The last pass ends
                        // at the face, leaving the exit to the approach paths added later.
                        if (passIdx < heightPasses.Count - 1)
                        {
                            Point3d currentEndPoint = currentPass[currentPass.Count - 1].PointAtEnd;
                            Point3d currentEndOnPlane = safePlane.ClosestPoint(currentEndPoint);

                            Curve returnToSafeZ = new LineCurve(currentEndPoint, currentEndOnPlane);
                            toolPathCurve.Add(returnToSafeZ);
                            toolPathModels.Add(new ToolPathCurveModel(
                                returnToSafeZ, ToolPathType.LineCut, tool.ToolId));

                            lastEndPoint = currentEndOnPlane;
                        }
                    }
                }
            }
            else if (heightPasses.Count == 1)
            {
                toolPathCurve.AddRange(heightPasses[0]);
                foreach (var crv in heightPasses[0])
                    toolPathModels.Add(new ToolPathCurveModel(
                        crv, ToolPathType.LineCut, tool.ToolId));
            }
            else
            {
                // No height passes were made, so the curves are emitted once at the face level
                // where they were generated.
                toolPathCurve.AddRange(finalCurveList);
                foreach (var crv in finalCurveList)
                    toolPathModels.Add(new ToolPathCurveModel(
                        crv, ToolPathType.LineCut, tool.ToolId));
            }

            // The planes are built from every model added above, including the travel, plunge and
            // retract lines.
            GeneratePlanesFromCurves(faceNormal);
        }

        // =====================================================
        // HELPERS
        // =====================================================

        private void MarkFacesAsProcessed()
        {
            // Negative indices are not recorded, and the index is added only once even if the run
            // repeats.
            if (bossFeature.BaseFaceIndex >= 0 &&
                !currentProcessedFaces.Contains(bossFeature.BaseFaceIndex))
                currentProcessedFaces.Add(bossFeature.BaseFaceIndex);
        }

        private void AddApproachPaths()
        {
            // Works on the same lists that GeneratePlanesFromCurves filled, so it must run after
            // them.
            ToolPathUtility.AddApproachPaths(
                planeList,
                toolPathPlaneModels,
                toolPathCurve,
                toolPathModels,
                homePosition,
                false
            );
        }

        // =================================================================================================
        // PLATEAU BOSS CNC PATH GENERATION
        //
        // Generates ISO curves for a boss sitting on a planar plateau face.
        // Rings are offset outward from the boss curve and clipped against the plateau boundary.
        //
        //      ┌──────────────────────────────────────┐  outerBoundary (plateau edge)
        //      │   ┌──────────────────────────────┐   │
        //      │   │   ┌──────────────────────┐   │   │
        //      │   │   │    ┌─────────┐       │   │   │
        //      │   │   │    │  Boss   │       │   │   │
        //      │   │   │    └─────────┘       │   │   │
        //      │   │   │  ← ring 1            │   │   │
        //      │   │   └──────────────────────┘   │   │
        //      │   │  ← ring 2 (outward)          │   │
        //      │   └──────────────────────────────┘   │
        //      └──────────────────────────────────────┘
        //
        // Returns:
        // List<Curve> containing the accepted ISO ring curves
        //
        // =================================================================================================
        private List<Curve> GenerateIsoCurvesByOffsetting(
            BrepFace baseFace,
            Curve bossCurve,
            Curve outerBoundary,
            List<Curve> innerBoundaries,
            Plane facePlane,
            double stepOver,
            out bool success
        )
        {
            var isoCurves = new List<Curve>();
            success = false;

            // 1. Basic Validation
            if (!baseFace.IsPlanar()) return isoCurves;
            // Only the face's planarity and a closed boss ring decide success; a later failed
            // union or no accepted ring still returns an empty list with success true.
            if (bossCurve == null || !bossCurve.IsClosed) return isoCurves;

            success = true;

            // The plateau area is the area enclosed by the outer loop alone, holes included, and
            // serves as the stop threshold for growing rings.
            double plateauArea = Math.Abs(AreaMassProperties.Compute(outerBoundary)?.Area ?? 0.0);

            // 2. Generate Ring Offsets (At least 1 ring)
            var acceptedRings = new List<Curve>();
            Curve currentCurve = bossCurve;
            // Only the first union piece is used as the clipping region for every ring.
            Curve[] unionResult = Curve.CreateBooleanUnion(new List<Curve> { currentCurve, outerBoundary }, 0.001);
            if (unionResult == null || unionResult.Length == 0)
                return isoCurves;
            Curve unionCurve = unionResult[0];

            // Bounds the loop when no stop test fires. With a step-over of 4, the nineteen further
            // offsets reach at most 76 beyond the first ring.
            int maxRings = 20; // Safeguard against infinite loops
            for (int i = 0; i < maxRings; i++)
            {
                // The first pass uses the boss ring as given, which is already one tool radius out
                // from the wall. Later passes grow the previous ring by one step-over.
                Curve candidate = currentCurve;
                if (i > 0)
                    candidate = OffsetCurveOutward(currentCurve, facePlane, stepOver);

                if (candidate == null)
                    break;

                currentCurve = candidate;

                // When a ring crosses the clipping region, the clipped pieces are cut instead of
                // the whole ring.
                var intersection = Curve.CreateBooleanIntersection(currentCurve, unionCurve, 0.001);

                if (intersection == null || intersection.Length == 0)
                {
                    // An unclipped ring is kept unless it already encloses at least the plateau's
                    // area, which ends the growth.
                    if (Math.Abs(AreaMassProperties.Compute(currentCurve)?.Area ?? 0.0) >= plateauArea)
                        break;

                    acceptedRings.Add(currentCurve);
                }
                else
                {
                    // Joined pieces are preferred. If joining leaves nothing closed, the raw
                    // closed pieces are used, and any open ones are dropped.
                    var joined = Curve.JoinCurves(intersection);
                    var closed = new List<Curve>();
                    if (joined != null)
                        foreach (var jc in joined)
                            if (jc.IsClosed)
                                closed.Add(jc);
                    if (closed.Count == 0)
                        foreach (var ic in intersection)
                            if (ic.IsClosed)
                                closed.Add(ic);

                    acceptedRings.AddRange(closed);

                    // Growth stops once the largest clipped piece covers 98% of the plateau. For a
                    // plateau of 10000 that is an area of 9800 or more.
                    double maxArea = closed.Count > 0 ? closed.Max(c => Math.Abs(AreaMassProperties.Compute(c)?.Area ?? 0)) : 0;
                    if (maxArea >= plateauArea * 0.98)
                        break;
                }
            }

            // 3. Apply Small Area Filter and Inner Boundary Difference filters
            foreach (Curve isoCrv in acceptedRings)
            {
                var amp = AreaMassProperties.Compute(isoCrv);
                // Rings below SmallestArea are dropped before subtraction. Pieces left after
                // subtraction are checked again against the same limit.
                if (amp != null && Math.Abs(amp.Area) >= SmallestArea)
                {
                    if (innerBoundaries.Count > 0)
                    {
                        var diffCurve = BooleanDifferenceWithInners(isoCrv, innerBoundaries, facePlane);
                        foreach (var dc in diffCurve)
                        {
                            var dAmp = AreaMassProperties.Compute(dc);
                            if (dAmp != null && Math.Abs(dAmp.Area) >= SmallestArea)
                            {
                                isoCurves.Add(dc);
                            }
                        }
                    }
                    else
                    {
                        isoCurves.Add(isoCrv);
                    }
                }
            }
            return isoCurves;
        }

        private List<Curve> BooleanDifferenceWithInners(
            Curve outerCurve,
            List<Curve> innerBoundaries,
            Plane facePlane
        )
        {
            // Subtracts the rings grown around other inner loops from one boss ring, so those
            // areas are not cut twice.
            var resultCurves = Curve.CreateBooleanDifference(
                outerCurve,
                innerBoundaries,
                0.001);

            if (resultCurves != null && resultCurves.Length > 0)
            {
                var validResults = new List<Curve>();
                foreach (var c in resultCurves)
                {
                    // A piece is kept only when closed and when its centroid falls outside, and
                    // not on, every inner ring, which drops pieces lying inside those rings.
                    if (c.IsClosed)
                    {
                        var amp = AreaMassProperties.Compute(c);
                        if (amp != null)
                        {
                            var centroid = amp.Centroid;
                            bool insideAnyInner = false;
                            foreach (var innerCurve in innerBoundaries)
                            {
                                if (IsPointInsideBoundary(centroid, innerCurve, facePlane))
                                {
                                    insideAnyInner = true;
                                    break;
                                }
                            }
                            if (!insideAnyInner)
                            {
                                validResults.Add(c);
                            }
                        }
                    }
                }
                if (validResults.Count > 0)
                    return validResults;
            }
            // When the difference fails or every piece is filtered out, the ring is returned
            // whole, so the inner areas are then not removed from it.
            return new List<Curve> { outerCurve };
        }

        private bool IsPointInsideBoundary(Point3d point, Curve boundary, Plane facePlane)
        {
            // Uses a tolerance of 1.0 model units, and points on the boundary count as inside.
            var containment = boundary.Contains(point, facePlane, 1.0);
            return containment == PointContainment.Inside || containment == PointContainment.Coincident;
        }

        private Curve? OffsetCurveOutward(Curve curve, Plane facePlane, double distance)
        {
            if (curve == null || !curve.IsClosed)
                return null;

            // The sign flips with the curve's winding about the face plane, so clockwise and
            // counter-clockwise loops are offset to the same side, as the method name states.
            double offsetDistance = curve.ClosedCurveOrientation(facePlane) == CurveOrientation.Clockwise
                ? -distance
                : distance;

            Curve[] offsetted = curve.Offset(facePlane, offsetDistance, 0.001, CurveOffsetCornerStyle.Sharp);

            if (offsetted == null || offsetted.Length == 0)
                return null;
            // When the offset splits into several closed curves, the one enclosing the largest
            // area is kept, and the rest are discarded.
            var joinedCurve = Curve.JoinCurves(offsetted);
            if (joinedCurve != null && joinedCurve.Length > 0)
            {
                Curve? bestCurve = null;
                double bestArea = 0;
                foreach (var jc in joinedCurve)
                {
                    if (jc.IsClosed)
                    {
                        var amp = AreaMassProperties.Compute(jc);
                        if (amp != null && Math.Abs(amp.Area) > bestArea)
                        {
                            bestArea = Math.Abs(amp.Area);
                            bestCurve = jc;
                        }
                    }
                }
                // Null when no joined curve is closed or every closed one has zero area.
                return bestCurve;
            }
            // Reached only when joining returns nothing, and then only a closed first offset piece
            // is accepted.
            if (!offsetted[0].IsClosed)
                return null;
            return offsetted[0];
        }

        private void GeneratePlanesFromCurves(Vector3d faceNormal)
        {
            // PlaneInterval is passed to the utility with the output lists; it can be overridden
            // by the configs read in GenerateToolPath.
            ToolPathUtility.GeneratePlanesFromToolPathModels(
                toolPathModels, planeList, toolPathPlaneModels, faceNormal, PlaneInterval);
        }

        // =====================================================
        // BOSS HELPERS
        // =====================================================

        private int FindBossWallLoopIndex(List<Curve> innerLoopCurves)
        {
            // Falls back to position 0 when the boss has no base curve or its centroid cannot be
            // computed.
            Curve? baseCurve = bossFeature.BossBaseCurve;
            if (baseCurve == null) return 0;

            var baseAmp = AreaMassProperties.Compute(baseCurve);
            if (baseAmp == null) return 0;
            Point3d bossCentroid = baseAmp.Centroid;

            double bestDist = double.MaxValue;
            int bestIdx = 0;

            // Loops whose area properties fail are skipped. On equal distances the earlier
            // position wins, because the test is strictly less-than.
            for (int i = 0; i < innerLoopCurves.Count; i++)
            {
                var amp = AreaMassProperties.Compute(innerLoopCurves[i]);
                if (amp == null) continue;
                double dist = bossCentroid.DistanceTo(amp.Centroid);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    bestIdx = i;
                }
            }

            return bestIdx;
        }

        private IFeatureBase? FindSiblingForInnerLoop(int innerLoopIndex)
        {
            if (bossFeature.BossSiblingFeatures == null ||
                bossFeature.BossSiblingFeatures.Count == 0)
                return null;
            // The key is the loop's position in the filtered inner curve list, as passed from
            // GeneratePlaneListForStraightBoss.
            if (bossFeature.BossSiblingFeatures.TryGetValue(innerLoopIndex, out var sibling))
                return sibling;
            return null;
        }
    }
}
