/*
 * Generates robot tool paths for a step feature by laying parallel straight passes across its base
 * face. GenerateToolPath skips a feature whose base face was already handled, applies any configs,
 * and picks a tool. When the feature has exactly two planar faces whose normals are at least 90°
 * apart, it offsets lines from the edge shared with the wall toward the face centroid and trims
 * them to the face boundary. It then joins the passes with Move segments, turns them into planes,
 * adds approach paths and orients everything relative to the home plane. Results build up in
 * public lists that the caller reads afterwards.
 */
using Rhino.Geometry;
using Rhino;
using System.Collections.Generic;
using System.Linq;
using System;
using lornenor.FeatureEngine;
using lornenor.DataModels;
using lornenor.AllConfig;
using lornenor.ToolDataModels;
using lornenor.Utilities;

namespace lornenor.ToolPathGenerator
{
    public class StepToolPathGenerator
    {
        private StepFeature stepFeature;
        public Brep originalBrep;
        /// <summary>
        /// Largest distance between a base-face edge midpoint and the wall Brep for that edge to
        /// count as the shared edge.
        /// </summary>
        private const double NEAR_DIST = 0.1;
        /// <summary>
        /// Shortest trimmed segment that is kept as a pass, and the smallest in-plane distance from
        /// the edge midpoint to the face centroid that still gives a usable pass direction.
        /// </summary>
        private const double EPSILON = 0.01;
        private const double NORMAL_SIMILARITY_THRESHOLD = 0.7;
        private const double BUFFER_TOLERANCE = 0.001;

        /// <summary>
        /// When non-empty, ConfigGetter.ApplyConfigs may overwrite PlaneInterval and SmallestArea
        /// by name before any path is built.
        /// </summary>
        public List<IConfigBase> allConfigs { get; set; } = new List<IConfigBase>();

        // Tool geometry (data/property)
        private List<ToolDefinition> tools = new List<ToolDefinition>();
        /// <summary>
        /// Reference plane passed to the approach-path and plane-orientation utilities.
        /// </summary>
        private Plane homePosition = Plane.Unset;
        private List<ToolDefinition> endMillTools = new List<ToolDefinition>();
        private List<ToolDefinition> routerTools = new List<ToolDefinition>();

        /// <summary>
        /// The planes, plane models, curves and curve models are appended to and never cleared, so
        /// repeated runs keep adding to them.
        /// </summary>
        public List<Plane> planeList = new List<Plane>();
        public List<ToolPathPlaneModel> toolPathPlaneModels = new List<ToolPathPlaneModel>();
        public List<ToolPathCurveModel> toolPathModels = new List<ToolPathCurveModel>();

        public List<Curve> toolPathCurve = new List<Curve>();
        public string toolIDUsed = string.Empty;

        /// <summary>
        /// Receives the base face index once generation finishes; previouslyProcessedFaces is
        /// supplied by the caller, and a match there stops generation before any work is done.
        /// </summary>
        public List<int> currentProcessedFaces = new List<int>();
        public List<int> previouslyProcessedFaces = new List<int>();
        public List<string> errorMessages = new List<string>();
        public List<string> warningMessages = new List<string>();

        /// <summary>
        /// Passed as the interval argument when planes are generated from the curve models.
        /// </summary>
        private double PlaneInterval = 5.0;
        public double SmallestArea = 100.0;

        public StepToolPathGenerator(
            StepFeature _stepFeature,
            List<ToolDefinition> _tools,
            List<int> _processedFaces,
            Plane _homePosition,
            Brep _originalBrep)
        {
            stepFeature = _stepFeature;
            tools = _tools;
            // Stores the caller's list reference, so the caller's later changes to that list are
            // seen here.
            previouslyProcessedFaces = _processedFaces;
            homePosition = _homePosition;
            this.originalBrep = _originalBrep;
        }

        // --- Main Entry Point ---

        public void GenerateToolPath()
        {
            // Leaves every output list empty when there is no feature or no tools.
            if (stepFeature == null || tools.Count == 0)
                return;

            if (previouslyProcessedFaces.Contains(stepFeature.BaseFaceIndex))
                return;

            if (allConfigs.Count > 0)
            {
                var propertiesToConfigure = new List<string>
                {
                    nameof(PlaneInterval),
                    nameof(SmallestArea)
                };
                ConfigGetter.ApplyConfigs(this, this.allConfigs, propertiesToConfigure);
            }

            ClassifyTools();

            if (endMillTools.Count == 0 && routerTools.Count == 0)
                return;

            // A router is preferred over an end mill, and only the first tool of the chosen kind
            // is used.
            var selectedTool = routerTools.Count > 0 ? routerTools[0] : endMillTools[0];
            var baseFaceBrep = stepFeature.BaseFace;
            // Only the first face of each Brep in AllFaces is tested for planarity.
            var allFacesPlanar = stepFeature.AllFaces.All(x => x.Faces[0].IsPlanar());

            if (stepFeature.AllFaces.Count == 2 & allFacesPlanar)
            {
                var faceA = stepFeature.AllFaces[0].Faces[0];
                var faceB = stepFeature.AllFaces[1].Faces[0];

                // Normals are sampled at the middle of each face's parameter domain, which is
                // enough for planar faces.
                var faceANormal = faceA.NormalAt(faceA.Domain(0).Mid, faceA.Domain(1).Mid);
                var faceBNormal = faceB.NormalAt(faceB.Domain(0).Mid, faceB.Domain(1).Mid);
                var vectorAngle = Vector3d.VectorAngle(faceANormal, faceBNormal);
                // Because of the face loop is created either CW or CCW, even a planar height change injection
                // creates two faces.
                if (RhinoMath.ToDegrees(vectorAngle) >= 90)
                {
                    // With no wall face, the pass generator returns at once and produces no
                    // passes.
                    Brep wallFaceBrep = stepFeature.WallFaces.Count > 0 ? stepFeature.WallFaces[0] : null;
                    GenerateParallelPassesFor90DegreeStep(baseFaceBrep, wallFaceBrep, selectedTool);
                }
            }

            // Approach paths and orientation run even when the 90° branch produced nothing.
            AddApproachPaths();
            ToolPathUtility.OrientPlanesForRobot(homePosition, planeList, toolPathPlaneModels);

            MarkFacesAsProcessed();
        }

        // --- Tool Classification ---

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
        /// Returns Router if any router is present and Endmill otherwise, including when either
        /// argument is null.
        /// </summary>
        public static ToolType MatchTool(StepFeature feature, List<ToolDefinition> tools)
        {
            if (feature == null || tools == null)
                return ToolType.Endmill;

            if (tools.Any(t => t.Physical.Type == ToolType.Router))
                return ToolType.Router;

            return ToolType.Endmill;
        }

        // --- 90° steps ---

        private void GenerateParallelPassesFor90DegreeStep(Brep baseFaceBrep, Brep wallFaceBrep, ToolDefinition toolToUse)
        {
            if (baseFaceBrep == null || wallFaceBrep == null) return;
            if (baseFaceBrep.Faces.Count == 0 || wallFaceBrep.Faces.Count == 0) return;

            toolIDUsed = toolToUse.ToolId;

            // Example: diameter 10 and StepOver 0.4 give a radius of 5 and a pass spacing of 4.
            double toolRadius = toolToUse.Physical.Diameter / 2.0;
            double stepOver = toolToUse.Physical.Diameter * toolToUse.Defaults.StepOver;
            double overrun = toolToUse.Defaults.Overrun;

            var baseFace = baseFaceBrep.Faces[0];
            Vector3d faceNormal = baseFace.NormalAt(baseFace.Domain(0).Mid, baseFace.Domain(1).Mid);
            // Falls back to a plane at the domain midpoint with the sampled normal when the face
            // is not exactly planar.
            if (!baseFace.TryGetPlane(out Plane facePlane))
            {
                Point3d facePoint = baseFace.PointAt(baseFace.Domain(0).Mid, baseFace.Domain(1).Mid);
                facePlane = new Plane(facePoint, faceNormal);
            }

            var boundaryCrv = baseFace.OuterLoop.To3dCurve();
            if (boundaryCrv == null) return;

            var sharedEdgeCurve = FindSharedEdge(baseFace, wallFaceBrep);
            if (sharedEdgeCurve == null) return;

            // The midpoint of the shared edge is the origin from which every pass offset is
            // measured.
            var edgeStart = sharedEdgeCurve.PointAtNormalizedLength(0.5);

            var areaProps = AreaMassProperties.Compute(baseFace);
            // Points from the edge toward the face centroid, or toward the domain midpoint if area
            // properties fail; removing the component along the normal keeps the step direction in
            // the face plane.
            Vector3d dirToCenter = (areaProps != null ? areaProps.Centroid : baseFace.PointAt(baseFace.Domain(0).Mid, baseFace.Domain(1).Mid)) - edgeStart;
            dirToCenter -= Vector3d.Multiply(dirToCenter, faceNormal) * faceNormal;
            if (dirToCenter.Length < EPSILON) return;
            dirToCenter.Unitize();

            // Passes run parallel to the shared edge's start tangent.
            Vector3d lineDir = sharedEdgeCurve.TangentAtStart;
            lineDir.Unitize();

            // Twice the boundary length ensures each untrimmed line spans the whole face wherever
            // its centre lies, before it is trimmed.
            double lineLength = boundaryCrv.GetLength() * 2.0;

            var rawCurves = new List<Curve>();
            // The first pass sits one tool radius from the wall so the tool's side runs along it.
            double offset = toolRadius;

            // Caps generation at 201 passes. With a radius of 5 and a step of 4, the passes lie at
            // offsets 5, 9, 13 and so on until a line misses the face.
            for (int i = 0; i <= 200; i++)
            {
                Point3d linePoint = edgeStart + dirToCenter * offset;
                var linePassSegs = CurveUtility.TrimCurveByBoundary(
                    new LineCurve(linePoint - lineDir * lineLength, linePoint + lineDir * lineLength),
                    boundaryCrv, facePlane, true);

                // When a line falls outside the face, one last pass half a step back is tried to
                // clear the leftover strip. Example: a miss at 13 tries 11, adds whatever it hits,
                // and stops.
                if (linePassSegs == null || linePassSegs.Length == 0)
                {
                    Point3d innerLinePoint = edgeStart + dirToCenter * (offset - stepOver / 2.0);
                    var innerPassSegs = CurveUtility.TrimCurveByBoundary(
                        new LineCurve(innerLinePoint - lineDir * lineLength, innerLinePoint + lineDir * lineLength),
                        boundaryCrv, facePlane, true);

                    if (innerPassSegs == null)
                        break;

                    foreach (var seg in innerPassSegs)
                    {
                        if (seg.GetLength() > EPSILON)
                            rawCurves.Add(ExtendCurveBothEnds(seg, overrun));
                    }
                    break;
                }

                bool addedAny = false;
                foreach (var seg in linePassSegs)
                {
                    if (seg.GetLength() > EPSILON)
                    {
                        rawCurves.Add(ExtendCurveBothEnds(seg, overrun));
                        addedAny = true;
                    }
                }

                // Stops when every trimmed segment of this pass is shorter than EPSILON.
                if (!addedAny) break;
                offset += stepOver;
            }

            // Cuts and connecting moves are interleaved, so each LineCut model is followed by the
            // Move to the next cut.
            for (int i = 0; i < rawCurves.Count; i++)
            {
                toolPathCurve.Add(rawCurves[i]);
                toolPathModels.Add(new ToolPathCurveModel(rawCurves[i], ToolPathType.LineCut, toolToUse.ToolId));

                if (i < rawCurves.Count - 1)
                {
                    var currentCurve = rawCurves[i];
                    var nextCurve = rawCurves[i + 1];

                    var currentEndPoint = currentCurve.PointAtEnd;
                    var nextStartPoint = nextCurve.PointAtStart;
                    var nextEndPoint = nextCurve.PointAtEnd;

                    // Reversing the next pass when its end is nearer produces a zigzag, so the
                    // tool never crosses back over the face between passes.
                    if (currentEndPoint.DistanceTo(nextEndPoint) < currentEndPoint.DistanceTo(nextStartPoint))
                        nextCurve.Reverse();

                    // Uses the possibly reversed start of the next pass; that reversed curve is
                    // the one added on the next iteration.
                    var moveCurve = new LineCurve(currentEndPoint, nextCurve.PointAtStart);
                    toolPathCurve.Add(moveCurve);
                    toolPathModels.Add(new ToolPathCurveModel(moveCurve, ToolPathType.Move, toolToUse.ToolId));
                }
            }

            // Builds planes from every curve model held so far, using the base face normal.
            GeneratePlanesFromCurves(faceNormal);
        }

        /// <summary>
        /// Replaces the curve with a straight line stretched along its start tangent. Example:
        /// (0,0)-(10,0) with an overrun of 2 becomes (-2,0)-(12,0). A null curve or a non-positive
        /// distance returns the input unchanged.
        /// </summary>
        private Curve ExtendCurveBothEnds(Curve curve, double distance)
        {
            if (distance <= 0.0 || curve == null) return curve;
            var tangentStart = curve.TangentAtStart;
            return new LineCurve(
                curve.PointAtStart - tangentStart * distance,
                curve.PointAtEnd + tangentStart * distance);
        }

        /// <summary>
        /// Picks the outer-loop edge whose midpoint lies closest to the wall Brep. It returns null
        /// unless that distance is below NEAR_DIST, which stops pass generation.
        /// </summary>
        private Curve FindSharedEdge(BrepFace baseFace, Brep wallBrep)
        {
            var loop = baseFace.OuterLoop;
            if (loop == null) return null;

            Curve bestCurve = null;
            double minDist = double.MaxValue;

            foreach (var trim in loop.Trims)
            {
                var edge = trim.Edge;
                if (edge == null) continue;

                var edgeCrv = edge.EdgeCurve;
                if (edgeCrv == null) continue;

                Point3d edgeMid = edgeCrv.PointAtNormalizedLength(0.5);
                // A maximum distance of 0.0 makes RhinoCommon search without a distance limit.
                wallBrep.ClosestPoint(edgeMid, out Point3d wallClosest, out _, out _, out _, 0.0, out _);
                double d = edgeMid.DistanceTo(wallClosest);

                if (d < minDist)
                {
                    minDist = d;
                    bestCurve = edgeCrv;
                }
            }

            return minDist < NEAR_DIST ? bestCurve : null;
        }

        private void AddApproachPaths()
        {
            ToolPathUtility.AddApproachPaths(planeList, toolPathPlaneModels, toolPathCurve, toolPathModels, homePosition, false);
        }

        private void GeneratePlanesFromCurves(Vector3d faceNormal)
        {
            ToolPathUtility.GeneratePlanesFromToolPathModels(toolPathModels, this.planeList, toolPathPlaneModels, faceNormal, PlaneInterval);
        }

        private void MarkFacesAsProcessed()
        {
            // Negative indices are not recorded, and an index already in the list is not added
            // twice.
            if (stepFeature.BaseFaceIndex >= 0 && !currentProcessedFaces.Contains(stepFeature.BaseFaceIndex))
                currentProcessedFaces.Add(stepFeature.BaseFaceIndex);
        }
    }
    /// <summary>
    /// Pairs a tool-path curve with its path type (cut or move) and the ID of the tool that runs
    /// it.
    /// </summary>
    public class ToolPathCurveModel : ICloneable
    {
        public Curve ToolPathCurve { get; set; }
        public ToolPathType ToolPathType { get; set; } = ToolPathType.None;
        public string ToolID { get; set; }

        public ToolPathCurveModel(
            Curve pathCurve,
            ToolPathType toolPathType,
            string toolID)
        {
            ToolPathCurve = pathCurve;
            this.ToolPathType = toolPathType;
            this.ToolID = toolID;
        }

        /// <summary>
        /// Duplicates the curve, so edits to the clone's geometry leave the source unchanged; a
        /// null curve stays null.
        /// </summary>
        public object Clone()
        {
            return new ToolPathCurveModel(
                ToolPathCurve?.DuplicateCurve(),
                ToolPathType,
                ToolID
            );
        }
    }
    /// <summary>
    /// Pairs a tool-path plane with its path type and tool ID.
    /// </summary>
    public class ToolPathPlaneModel : ICloneable
    {
        public Plane ToolPathPlane { get; set; }
        public ToolPathType ToolPathType { get; set; } = ToolPathType.None;
        public string ToolID { get; set; }

        public ToolPathPlaneModel(
            Plane pathPlane,
            ToolPathType toolPathType,
            string toolID)
        {
            ToolPathPlane = pathPlane;
            this.ToolPathType = toolPathType;
            this.ToolID = toolID;
        }

        /// <summary>
        /// Plane is a value type, so the clone already holds its own copy of the plane.
        /// </summary>
        public object Clone()
        {
            return new ToolPathPlaneModel(
                ToolPathPlane,
                ToolPathType,
                ToolID
            );
        }
    }
}
