using lornenor.AllConfig;
using lornenor.DataModels;
using lornenor.FeatureEngine;
using lornenor.Utilities;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lornenor.ToolPathGenerator
{
    /// <summary>
    /// Generates machining toolpaths along flat/contoured graph generated features of a beam
    /// </summary>
    public class ContourToolPathGenerator
    {
        // Configs
        public List<IConfigBase> allConfigs { get; set; } = new List<IConfigBase>();
        private double PlaneInterval = 10.0; // Distance Between Toolpath Planes
        private FaceContourFeature faceContourFeature;
        private List<lornenor.ToolDataModels.ToolDefinition> tools;
        private Plane homePosition = Plane.Unset;
        private Brep originalBrep;
        private List<lornenor.ToolDataModels.ToolDefinition> sawTools = new List<lornenor.ToolDataModels.ToolDefinition>();
        private List<lornenor.ToolDataModels.ToolDefinition> endMillTools = new List<lornenor.ToolDataModels.ToolDefinition>();
        // Outputs

        // Final list of planes defining toolpaths and orienting the robot
        public List<ToolPathPlaneModel> toolPathPlaneModels = new List<ToolPathPlaneModel>();
        public List<Plane> planeList = new List<Plane>();

        // Final list of toolpath curves
        public List<ToolPathCurveModel> toolPathModels = new List<ToolPathCurveModel>();
        public List<Curve> toolPathCurve = new List<Curve>();

        // ID of tool selected
        public string toolIDUsed = string.Empty;

        // Final list of faces used
        public List<int> currentProcessedFaces = new List<int>();

        // list of faces processed previously
        public List<int> previouslyProcessedFaces = new List<int>();
        public List<string> errorMessages = new List<string>();
        public List<string> warningMessages = new List<string>();

        /// <summary>
        /// Initializes a new ToolPath.
        /// </summary>
        /// <param name="_faceContourFeature">Contoured Feature</param>
        /// <param name="_tools">List of available tools for machining.</param>
        public ContourToolPathGenerator(FaceContourFeature _faceContourFeature, List<lornenor.ToolDataModels.ToolDefinition> _tools, List<int> _processedFaces, Plane _homePosition, Brep _originalBrep)
        {
            faceContourFeature = _faceContourFeature;
            tools = _tools;
            previouslyProcessedFaces = _processedFaces;
            homePosition = _homePosition;
            originalBrep = _originalBrep;
        }

        /// <summary>
        /// Generates machining toolpaths for the specified mill type along the contour feature.
        /// </summary>
        public void GenerateToolPath()
        {
            // validations
            if (faceContourFeature == null || tools.Count == 0) return; // no features or tools

            // Skip if all faces in feature already processed
            if (faceContourFeature.FaceIndices.Count > 0 &&
                faceContourFeature.FaceIndices.All(fi => previouslyProcessedFaces.Contains(fi)))
            {
                return;
            }

            // Apply configs
            if (allConfigs.Count > 0)
                ConfigGetter.ApplyConfigs(this, allConfigs, new List<string> { nameof(PlaneInterval) });

            // Classify tools based on their parameters
            ClassifyTools();

            // If no suitable tools, return
            if (endMillTools.Count == 0 && sawTools.Count == 0) return;

            // Determine the base face for toolpath generation
            BrepFace topFace = faceContourFeature.BaseFace.Faces[0];

            // Skip redundant faces
            if (originalBrep != null &&
                 topFace.IsPlanar() &&
                 IsFaceRedundant(topFace))
            {
                return;
            }

            // Generate toolpath based on tool type
            if (faceContourFeature.IsCutableBySaw && sawTools.Count > 0)
            {
                GenerateSawContourPath(topFace);
            }
            else
            {
                GenerateEndMillContourPath(topFace);
            }

            // Add approach and retract paths
            AddApproachPaths();

            // Orient planes for robots
            ToolPathUtility.OrientPlanesForRobot(homePosition, planeList, toolPathPlaneModels);

            // Mark faces as processed
            MarkFacesAsProcessed();
        }

        #region Tool Matching and Toolpath Generation

        /// <summary>
        /// Classifies tools into end mill and saw categories based on their type.
        /// </summary>
        private void ClassifyTools()
        {
            // Tools that are neither end mills nor saws are ignored. These lists are appended to
            // on each call, so repeated generation duplicates their entries.
            foreach (var tool in tools)
            {
                if (tool.Physical.Type == lornenor.DataModels.ToolType.Endmill)
                {
                    endMillTools.Add(tool);
                }
                else if (tool.Physical.Type == lornenor.DataModels.ToolType.Saw)
                {
                    sawTools.Add(tool);
                }
            }
        }

        /// <summary>
        /// Matches a feature to the appropriate tool type based on cuttability.
        /// </summary>
        /// <param name="feature">Face contour feature to match</param>
        /// <param name="tools">Available tools for matching</param>
        /// <returns>ToolType.Endmill or ToolType.Saw</returns>
        public static lornenor.DataModels.ToolType MatchTool(FaceContourFeature feature, List<lornenor.ToolDataModels.ToolDefinition> tools)
        {
            // A null feature or tool list defaults to Endmill instead of throwing.
            if (feature == null ||  tools == null) return ToolType.Endmill;

            bool hasSawTools = tools.Any(t => t.Physical.Type == ToolType.Saw);

            if (feature.IsCutableBySaw && hasSawTools)
            {
                return ToolType.Saw;
            }

            return ToolType.Endmill;
        }

        /// <summary>
        /// Generates end mill contour toolpath.
        /// </summary>
        /// <param name="topFace">Base face for toolpath generation</param>
        private void GenerateEndMillContourPath(BrepFace topFace)
        {
            if (endMillTools.Count == 0) return;

            // Only the first end mill is used, and GenerateIsoCurves reads that same tool for its
            // step size.
            var endMill = endMillTools[0];
            toolIDUsed = endMill.ToolId;

            Curve outerBoundary = topFace.OuterLoop.To3dCurve();
            bool isPlanar = topFace.IsPlanar();
            List<Curve> isoCurves = GenerateIsoCurves(topFace, outerBoundary, isPlanar);
            if (isoCurves.Count == 0) return;

            // create zigzag path
            List<Curve> segments = ToolPathUtility.CreateZigzagSegments(isoCurves);

            Curve joinedToolPath = JoinCurves(segments);
            if (joinedToolPath == null) return;

            toolPathCurve.Add(joinedToolPath);
            toolPathModels.Add(new ToolPathCurveModel(joinedToolPath, ToolPathType.LineCut, endMill.ToolId));

            GeneratePlanesFromFace(isoCurves, joinedToolPath, topFace, isPlanar, endMill.ToolId);
        }

        /// <summary>
        /// Generates contour path for a given saw face.
        /// </summary>
        /// <param name="baseFace">The base face for toolpath generation</param>
        private void GenerateSawContourPath(BrepFace baseFace)
        {
            if (sawTools.Count == 0)
            { return; }

            // Only the first saw in the list is used, and its ID is reported even when the path
            // later falls back to the end mill.
            var sawTool = sawTools[0];

            toolIDUsed = sawTool.ToolId;

            double overrun = sawTool.Defaults.Overrun;
            double stepSize = sawTool.Defaults.StepDown;
            Vector3d normal = baseFace.NormalAt(
                baseFace.Domain(0).Mid,
                baseFace.Domain(1).Mid);

            // Get target lines
            var targetLines = ContourUtility.SelectSawCutLinesBoundingBox(
                   baseFace, faceContourFeature.BaseFace, originalBrep);

            // At least two target lines are needed to bound the cut. With fewer, the code falls
            // back to the end mill when one exists, otherwise it returns without a path or an
            // error message.
            if (targetLines.Count < 2)
            {
                if (endMillTools.Count > 0)
                {
                    // if no saw line found use end mill instead
                    GenerateEndMillContourPath(baseFace);
                }
                return;
            }

            // Usable cutting depth is the radial band between arbor and rim; for example a 300
            // blade on a 30 arbor gives (300 - 30) / 2 = 135.
            var cuttingDepth = (sawTool.Physical.Diameter - sawTool.Physical.ArborDiameter) / 2;

            if(cuttingDepth <= 0)
            {
                errorMessages.Add("Blade Thikness and Arbor Thickness have errors");
                return;
            }

            var face1 = targetLines[0];
            var face2 = targetLines[1];
            // The second line is reversed so both target lines run the same way, which lets their
            // midpoints be compared for the step distance and direction.
            face2 = new Line(face2.PointAt(1), face2.PointAt(0));

            Vector3d faceDir = face1.PointAt(1) - face1.PointAt(0);
            faceDir.Unitize();
            // Both ends of the first target line are extended by the overrun along its own
            // direction, so the blade fully clears the face at each end of every pass.
            Point3d faceStart = face1.PointAt(0) - faceDir * overrun;
            Point3d faceEnd = face1.PointAt(1) + faceDir * overrun;
            var sawLine = new Line(faceStart, faceEnd);

            var distance = face1.PointAt(0.5).DistanceTo(face2.PointAt(0.5));
            // Pass count rounds up so the last pass reaches the far face; for example a distance
            // of 25 with a step of 10 gives 3 steps, and at least one step is always taken even
            // when the faces coincide.
            int numSteps = Math.Max(1, (int)Math.Ceiling(distance / stepSize));
            Vector3d heightDir = face2.PointAt(0.5) - face1.PointAt(0.5);
            double heightDistance = heightDir.Length;
            // The face height must be strictly less than the cutting depth, so a face exactly as
            // tall as the usable band is still rejected with an error and produces no path.
            if (cuttingDepth <= heightDistance)
            {
                errorMessages.Add($@"カットする部材の面はカット出来る範囲より大きいです。カット範囲 {cuttingDepth}, 面の高さ {heightDistance}");
                return;
            }

            heightDir.Unitize();

            double arborOffset = -sawTool.Physical.ArborThickness;
            var radius = sawTool.Physical.Diameter / 2;

            Vector3d offsetDir = normal;
            offsetDir.Unitize();

            // The offset runs along the face normal scaled by the negated arbor thickness, so it
            // pushes the passes against the normal.
            Transform arborTrans = Transform.Translation(offsetDir * arborOffset);
            // Each pass is shifted back by the blade radius along heightDir, so the blade centre
            // sits one radius behind the line the rim should reach.
            Transform radTrans = Transform.Translation(-heightDir * radius);

            List<Line> lines = new List<Line>();
            // The loop runs from 0 to numSteps + 1 inclusive, so it yields numSteps + 2 passes;
            // with 3 steps that is 5 lines, spaced stepSize apart along heightDir.
            for (int i = 0; i <= numSteps + 1; i++)
            {
                Transform trans = Transform.Translation(heightDir * i * stepSize);
                // Line is a struct, so this copy is transformed without changing sawLine, and
                // every pass starts from the same base line.
                Line transformed = sawLine;
                transformed.Transform(trans);
                transformed.Transform(arborTrans);
                transformed.Transform(radTrans);

                // Alternate direction back-and-forth
                lines.Add(i % 2 == 0 ? transformed : new Line(transformed.PointAt(1), transformed.PointAt(0)));
            }

            // Add curves and planes in one pass
            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i];
                var dir = line.Direction;
                dir.Unitize();

                // Add line curve
                toolPathCurve.Add(new LineCurve(line));
                toolPathModels.Add(new ToolPathCurveModel(new LineCurve(line), ToolPathType.LineCut, sawTool.ToolId));

                // Start plane
                var planeStart = new Plane(line.From, dir, Vector3d.CrossProduct(normal, dir));
                planeList.Add(planeStart);
                toolPathPlaneModels.Add(new ToolPathPlaneModel(planeStart, ToolPathType.LineCut, sawTool.ToolId));

                // End plane
                var planeEnd = new Plane(line.To, dir, Vector3d.CrossProduct(normal, dir));
                planeList.Add(planeEnd);
                toolPathPlaneModels.Add(new ToolPathPlaneModel(planeEnd, ToolPathType.LineCut, sawTool.ToolId));

                // If not last, add transition line
                if (i < lines.Count - 1)
                {
                    var next = lines[i + 1];
                    toolPathCurve.Add(new LineCurve(line.To, next.From));
                    toolPathModels.Add(new ToolPathCurveModel(new LineCurve(line.To, next.From), ToolPathType.LineCut, sawTool.ToolId));
                }
            }
        }

        /// <summary>
        /// Marks faces in this feature as processed to avoid duplication.
        /// </summary>
        private void MarkFacesAsProcessed()
        {
            foreach (var faceIndex in faceContourFeature.FaceIndices)
            {
                // Each face index is added only once, so this list has no duplicates.
                if (!currentProcessedFaces.Contains(faceIndex))
                {
                    currentProcessedFaces.Add(faceIndex);
                }
            }
        }

        /// <summary>
        /// Adds approach and retract paths at the beginning and end of the toolpath.
        /// </summary>
        private void AddApproachPaths()
        {
            ToolPathUtility.AddApproachPaths(
                planeList,
                toolPathPlaneModels,
                toolPathCurve,
                toolPathModels,
                homePosition,
                true);
        }
        #endregion

        #region Contour ToolPath Generation Methods

        /// <summary>
        /// Generates iso-curves across the top face for contouring.
        /// </summary>
        private List<Curve> GenerateIsoCurves(BrepFace topFace, Curve outerBoundary, bool isPlanar)
        {
            List<Curve> isoCurves = new List<Curve>();

            // Assuming using the first endmill tool in the list
            var tool = endMillTools[0];

            // Calculate the tool step size based on tool diameter and overlap parameters
            double stepSize = tool.Physical.Diameter * tool.Defaults.StepOver;

            Plane surfacePlane = isPlanar ? GetSurfacePlane(topFace) : Plane.Unset;
            int passCount = CalculatePassCount(topFace, stepSize, isPlanar, surfacePlane);

            var vDomain = topFace.Domain(1); // V direction
            for (int i = 0; i < passCount; i++)
            {
                // Parameters run from the start of V toward its end but never reach the end
                // itself; for example with 4 passes the samples fall at 0, 0.25, 0.5 and 0.75 of
                // the domain.
                double v = vDomain.ParameterAt(i / (double)passCount);
                Curve isoCurve = topFace.IsoCurve(0, v);

                Curve[] trimmed = isPlanar
                    ? CurveUtility.TrimCurveByBoundary(isoCurve, outerBoundary, surfacePlane, true)
                    : TrimCurveByBoundaryUV(topFace, isoCurve, outerBoundary);

                // More robust approach to handling fragmented curves
                if (trimmed.Length > 1)
                {
                    // Create a list to hold all curves with connecting lines
                    List<Curve> bridgedCurves = new List<Curve>();

                    for (int j = 0; j < trimmed.Length; j++)
                    {
                        bridgedCurves.Add(trimmed[j]);

                        // Add connecting line if not the last curve
                        if (j < trimmed.Length - 1)
                        {
                            Point3d endPoint = trimmed[j].PointAtEnd;
                            Point3d startPoint = trimmed[j + 1].PointAtStart;

                            // Create connection line
                            bridgedCurves.Add(new LineCurve(endPoint, startPoint));
                        }
                    }

                    // Join the bridged curves
                    Curve[] joinedCurves = Curve.JoinCurves(bridgedCurves);

                    // Add the resulting joined curves
                    if (joinedCurves != null && joinedCurves.Length > 0)
                    {
                        isoCurves.Add(joinedCurves[0]);
                    }
                }
                else
                {
                    // Single curve case
                    isoCurves.AddRange(trimmed);
                }
            }

            return isoCurves;
        }

        /// <summary>
        /// Calculates the number of passes needed for covering the face.
        /// </summary>
        private int CalculatePassCount(BrepFace topFace, double stepSize, bool isPlanar, Plane surfacePlane)
        {
            BoundingBox bbox = isPlanar
                ? topFace.GetBoundingBox(surfacePlane)
                : topFace.GetBoundingBox(true);
            // The passes step across V. On planar faces the V extent is the Y extent of the box in
            // the face plane, whose Y axis is the V direction; on other faces it is the length of
            // the V iso curve through the middle of U.
            double dimension = isPlanar
                ? bbox.Max.Y - bbox.Min.Y
                : topFace.IsoCurve(1, topFace.Domain(0).Mid).GetLength();
            // The result is rounded up and is always at least 1; for example a span of 95 with a
            // step of 20 gives 5 passes.
            return Math.Max(1, (int)Math.Ceiling(dimension / stepSize));
        }

        private Plane GetSurfacePlane(BrepFace face)
        {
            face.TryGetPlane(out Plane plane);
            // If TryGetPlane fails, the plane returned is the default one, and it is still used
            // for the bounding box and trimming.
            return plane;
        }

        /// <summary>
        /// Joins multiple curve segments into a single continuous curve.
        /// </summary>
        private Curve JoinCurves(List<Curve> segments)
        {
            Curve[] joined = Curve.JoinCurves(segments);
            return joined != null && joined.Length > 0 ? joined[0] : null;
        }

        #endregion

        #region Plane Generation Methods

        /// <summary>
        /// Generates planes from contour segments and toolpath.
        /// </summary>
        private void GeneratePlanesFromFace(List<Curve> isoCurves, Curve toolpath, BrepFace face, bool isPlanar, string toolID)
        {
            // Any planes already in the lists are cleared before new ones are added. Because
            // approach planes are appended later in GenerateToolPath, this happens before them.
            planeList.Clear();
            toolPathPlaneModels.Clear();
            if (isPlanar)
            {
                // For planar faces, generate planes along the contour curves.
                foreach (Curve crv in isoCurves)
                {
                    Point3d ptStart = crv.PointAtStart;
                    face.ClosestPoint(ptStart, out double uStart, out double vStart);
                    AddPlane(ptStart, face.NormalAt(uStart, vStart), toolID);
                    Point3d ptEnd = crv.PointAtEnd;
                    face.ClosestPoint(ptEnd, out double uEnd, out double vEnd);
                    AddPlane(ptEnd, face.NormalAt(uEnd, vEnd), toolID);
                }
            }
            else
            {
                // For non-planar faces, sample the toolpath at fixed intervals.
                int planeCount = (int)(toolpath.GetLength() / PlaneInterval);
                for (int i = 0; i <= planeCount; i++)
                {
                    toolpath.LengthParameter(i * PlaneInterval, out double t);
                    Point3d pt = toolpath.PointAt(t);
                    face.ClosestPoint(pt, out double u, out double v);
                    AddPlane(pt, face.NormalAt(u, v), toolID);
                }
            }
        }

        private void AddPlane(Point3d point, Vector3d normal, string toolID)
        {
            var plane = new Plane(point, normal);
            planeList.Add(plane);
            toolPathPlaneModels.Add(new ToolPathPlaneModel(plane, ToolPathType.LineCut, toolID));
        }
        #endregion

        #region Utility Methods

        /// <summary>
        /// Checks if the centre of a face lies on the surface of the original Brep.
        /// </summary>
        private bool IsFaceRedundant(BrepFace face)
        {
            Point3d center = face.PointAt(
                face.Domain(0).Mid,
                face.Domain(1).Mid);
            Vector3d normal = face.NormalAt(
                face.Domain(0).Mid,
                face.Domain(1).Mid);

            // A face whose normal is invalid or zero at its centre is never treated as redundant.
            if (!normal.IsValid || normal.IsZero)
                return false;

            originalBrep.ClosestPoint(
                center,
                out Point3d closestBrepPoint,
                out ComponentIndex _,
                out double _,
                out double _,
                double.MaxValue,
                out Vector3d _);

            // A face counts as redundant when its centre lies within 0.1 of the original Brep. The
            // search distance is unlimited, so the nearest Brep point is always found.
            return center.DistanceTo(closestBrepPoint) < 0.1;
        }

        /// <summary>
        /// Trims a curve based on UV parameters of a surface (for non-planar faces).
        /// </summary>
        private Curve[] TrimCurveByBoundaryUV(BrepFace face, Curve isoCurve, Curve outerBoundary)
        {
            // Find intersections between iso curve and boundary
            CurveIntersections intersections = Intersection.CurveCurve(isoCurve, outerBoundary, 0.001, 0.001);

            if (intersections == null || intersections.Count == 0)
            {
                // If no intersections, check if entire curve is in boundary
                Point3d midPt = isoCurve.PointAtNormalizedLength(0.5);
                if (IsPointInsideFaceUV(face, midPt))
                {
                    return new Curve[] { isoCurve };
                }
                return new Curve[] { };
            }

            // Use more precise approach for UV-based surfaces (non-planar)
            List<double> uValues = intersections
                .Select(ix => ix.ParameterA)
                .ToList();

            // The split parameters are sorted ascending, because the intersection order from
            // CurveCurve is not guaranteed.
            uValues.Sort();

            // Create curve segments split at intersection points
            Curve[] segments = isoCurve.Split(uValues);
            if (segments == null || segments.Length == 0)
            {
                // If the split fails, the whole curve is tested as one segment.
                segments = new Curve[] { isoCurve };
            }

            // Keep segments that are inside the boundary
            List<Curve> validSegments = new List<Curve>();
            foreach (var segment in segments)
            {
                // A segment is kept when its midpoint falls inside the face's outer loop in UV
                // space. Inner loops are not checked, so holes do not remove segments.
                Point3d mid = segment.PointAtNormalizedLength(0.5);
                if (IsPointInsideFaceUV(face, mid))
                {
                    validSegments.Add(segment);
                }
            }

            return validSegments.ToArray();
        }

        /// <summary>
        /// Checks if a point is inside a face using UV parameters.
        /// </summary>
        private bool IsPointInsideFaceUV(BrepFace face, Point3d point)
        {
            // Get UV coordinates of the point on the surface
            if (!face.ClosestPoint(point, out double u, out double v))
                return false;

            // Create a point in UV space
            Point3d uvPoint = new Point3d(u, v, 0);

            // Check if the UV point is inside the boundary loop
            // Convert the boundary loop to 2D curve in UV space
            Curve boundary2D = face.OuterLoop.To2dCurve();

            // Use the 2D boundary and check if the UV point is inside
            PointContainment containment = boundary2D.Contains(uvPoint, Plane.WorldXY, 0.001);

            // Points on the boundary count as inside, so segments that run along the edge are
            // kept.
            return containment == PointContainment.Inside || containment == PointContainment.Coincident;
        }
        #endregion
    }
}
