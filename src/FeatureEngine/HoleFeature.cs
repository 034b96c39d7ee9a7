/*
 * Classifies a machined hole by shape (circular, rectangular, polygon, freeform, other) and by
 * type (straight, inclined, tapered, other), and holds the geometry behind that result.
 * DetermineProperties guards on AllFaces and then works from HoleStartCurve and HoleEndCurve,
 * comparing their kind, enclosed area and segment makeup. Separate edge-based and wall-plane-based
 * classifiers read the first face of each Brep in AllFaces and write to the same HoleShape and
 * HoleType properties. HoleStartCurve, HoleEndCurve and AllFaces must be filled before
 * classification runs. The copy constructor and Clone produce deep copies of the Rhino geometry.
 */
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lornenor.FeatureEngine
{
    /// <summary>
    /// Hole feature record whose HoleShape and HoleType are filled in by the classification methods
    /// below, and which supports deep copying through Clone.
    /// </summary>
    public class HoleFeature : IFeatureBase, ICloneable
    {
        public int Index { get; set; }
        public List<int> FaceIndices { get; set; } = new List<int>();
        public FeatureType FeatureType { get; set; } = FeatureType.Hole;
        /// <summary>
        /// Starts at -1 until a caller assigns a base face.
        /// </summary>
        public int BaseFaceIndex { get; set; } = -1;
        /// <summary>
        /// Each entry is a wall Brep; the classifiers look only at its first face.
        /// </summary>
        public List<Brep> AllFaces { get; set; } = new List<Brep>();
        public List<int> WallFacesIndices { get; set; } = new List<int>();
        /// <summary>
        /// Starts as BoundingBox.Empty, so it is invalid until a caller sets it.
        /// </summary>
        public BoundingBox BoundingBox { get; set; } = BoundingBox.Empty;
        public List<int> ConnectedGeometryIndices { get; set; } = new List<int>();
        public List<int> ParentFaceIndices { get; set; } = new List<int>();
        public List<FaceAccessVector> FaceAccessVectors { get; set; } = new List<FaceAccessVector>();

        public HoleType HoleType { get; set; }
        public HoleShape HoleShape { get; set; }
        public Brep BaseFace { get; set; }
        public Curve HoleStartCurve { get; set; }
        public Curve HoleEndCurve { get; set; }

        public HoleFeature()
        {
        }
        
        /// <summary>
        /// Deep-copy constructor: every list is rebuilt, and Breps and curves are duplicated so
        /// that editing the copy's geometry leaves the source untouched. A null list in the source
        /// becomes an empty list here.
        /// </summary>
        public HoleFeature(HoleFeature holeFeature)
        {
            this.Index = holeFeature.Index;
            this.FaceIndices = holeFeature.FaceIndices != null
                ? new List<int>(holeFeature.FaceIndices)
                : new List<int>();
            this.FeatureType = holeFeature.FeatureType;
            this.HoleType = holeFeature.HoleType;
            this.HoleShape = holeFeature.HoleShape;
            this.BaseFace = holeFeature.BaseFace?.DuplicateBrep();
            this.BaseFaceIndex = holeFeature.BaseFaceIndex;

            // Null entries in the source AllFaces are skipped, so the copy can hold fewer faces
            // than the source, and an entry's position can move.
            this.AllFaces = new List<Brep>();
            if (holeFeature.AllFaces != null)
            {
                foreach (var face in holeFeature.AllFaces)
                {
                    if (face != null)
                    {
                        this.AllFaces.Add(face.DuplicateBrep());
                    }
                }
            }
            
            this.WallFacesIndices = holeFeature.WallFacesIndices != null
                ? new List<int>(holeFeature.WallFacesIndices)
                : new List<int>();
            // BoundingBox is a struct, so this assignment copies the value.
            this.BoundingBox = holeFeature.BoundingBox;
            this.ConnectedGeometryIndices = holeFeature.ConnectedGeometryIndices != null
                ? new List<int>(holeFeature.ConnectedGeometryIndices)
                : new List<int>();
            this.ParentFaceIndices = holeFeature.ParentFaceIndices != null
                ? new List<int>(holeFeature.ParentFaceIndices)
                : new List<int>();
            this.HoleStartCurve = holeFeature.HoleStartCurve?.DuplicateCurve();
            this.HoleEndCurve = holeFeature.HoleEndCurve?.DuplicateCurve();
            
            // A new list is built from the same elements; unlike the Breps and curves, the
            // elements are not duplicated one by one.
            this.FaceAccessVectors = holeFeature.FaceAccessVectors != null
                ? new List<FaceAccessVector>(holeFeature.FaceAccessVectors)
                : new List<FaceAccessVector>();
        }

        /// <summary>
        /// Leaves HoleShape and HoleType unchanged when there are no wall faces. Otherwise
        /// classification is driven only by the start and end curves.
        /// </summary>
        public void DetermineProperties()
        {
            if (AllFaces == null || AllFaces.Count == 0)
            {
                return;
            }
            DetermineHoleShapeAndType();
        }

        /// <summary>
        /// Classifies a hole from its first wall Brep. It tries, in order, a cylinder, then a cone,
        /// then an edge-count rule, and stops at the first surface test that succeeds.
        /// </summary>
        private void DetermineCurveHole()
        {
            Brep wallBrep = AllFaces[0];
            if (wallBrep == null || wallBrep.Faces.Count == 0)
            {
                return;
            }

            BrepFace face = wallBrep.Faces[0];
            Surface srf = wallBrep.Surfaces[face.SurfaceIndex];
            if (srf == null)
            {
                return;
            }

            if (TryClassifyCylindricalHole(srf, wallBrep))
            {
                return;
            }

            if (TryClassifyConicalHole(srf))
            {
                return;
            }

            // The edge-based result can then be overwritten: a surface open in both parameter
            // directions is always set to Other/other.
            ClassifyCurveHoleByEdges(wallBrep, srf);

            if (!IsSurfaceClosed(srf))
            {
                RhinoApp.WriteLine("Not Cylinder or Conical, Other Hole");
                HoleShape = HoleShape.Other;
                HoleType = HoleType.other;
                return;
            }
        }

        /// <summary>
        /// A cylindrical wall is always Circular. It is inclined when the first edge's plane is not
        /// square to the cylinder axis, and straight when there is no edge to test.
        /// </summary>
        private bool TryClassifyCylindricalHole(Surface srf, Brep wallBrep)
        {
            if (!srf.TryGetCylinder(out Cylinder cylinder))
            {
                return false;
            }

            HoleShape = HoleShape.Circular;
            
            if (wallBrep.Edges.Count >= 1)
            {
                bool isInclined = CheckIfCylinderIsInclined(cylinder, wallBrep.Edges[0]);
                HoleType = isInclined ? HoleType.inclined : HoleType.straight;
            }
            else
            {
                HoleType = HoleType.straight;
            }
            RhinoApp.WriteLine("Cylinder Hole");
            return true;
        }

        /// <summary>
        /// Any wall surface that can be read as a cone is treated as a circular tapered hole.
        /// </summary>
        private bool TryClassifyConicalHole(Surface srf)
        {
            if (!srf.TryGetCone(out Cone cone))
            {
                return false;
            }

            HoleShape = HoleShape.Circular;
            HoleType = HoleType.tapered;
            RhinoApp.WriteLine("Conical Hole");
            return true;
        }

        /// <summary>
        /// True when the surface wraps around in either the u direction or the v direction, as a
        /// full cylindrical wall does.
        /// </summary>
        private bool IsSurfaceClosed(Surface srf)
        {
            return srf.IsClosed(0) || srf.IsClosed(1);
        }

        /// <summary>
        /// Only one-edge and two-edge walls are classified from their edges; any other edge count,
        /// zero included, gives Other/other.
        /// </summary>
        private void ClassifyCurveHoleByEdges(Brep wallBrep, Surface srf)
        {
            if (wallBrep.Edges.Count == 1)
            {
                ClassifySingleEdgeHole(wallBrep.Edges[0]);
                return;
            }

            if (wallBrep.Edges.Count == 2)
            {
                ClassifyTwoEdgeHole(wallBrep.Edges[0], wallBrep.Edges[1], srf);
                return;
            }

            RhinoApp.WriteLine("By Edges: Other Hole: wall breps edge count: " + wallBrep.Edges.Count);
            HoleShape = HoleShape.Other;
            HoleType = HoleType.other;
        }

        /// <summary>
        /// A circular edge means a straight hole. An elliptical edge means an inclined hole,
        /// because a tilted cut through a round bore leaves an elliptical outline.
        /// </summary>
        private void ClassifySingleEdgeHole(BrepEdge edge)
        {
            if (edge.TryGetCircle(out Circle circle))
            {
                RhinoApp.WriteLine("By Edges: Circular Straight Hole");
                HoleShape = HoleShape.Circular;
                HoleType = HoleType.straight;
                return;
            }

            if (edge.TryGetEllipse(out Ellipse ellipse))
            {
                RhinoApp.WriteLine("By Edges: Circular Inclined Hole");
                HoleShape = HoleShape.Circular;
                HoleType = HoleType.inclined;
                return;
            }

            RhinoApp.WriteLine("By Edges: Other");
            HoleShape = HoleShape.Other;
            HoleType = HoleType.other;
        }

        /// <summary>
        /// HoleShape is always replaced, but HoleType is recomputed only while it currently holds
        /// other; any other value already set is kept.
        /// </summary>
        private void ClassifyTwoEdgeHole(BrepEdge edge0, BrepEdge edge1, Surface srf)
        {
            HoleShape = ClassifyHoleShapeFromEdges(edge0, edge1, srf);
            if (HoleType == HoleType.other)
            {
                HoleType = ClassifyHoleTypeFromEdges(edge0, edge1, srf);
            }
        }

        /// <summary>
        /// Both edges must be circles to give Circular, but one ellipse is enough. Two polylines of
        /// four segments each give Rectangular, and any other pair of polylines gives Polygon.
        /// </summary>
        private HoleShape ClassifyHoleShapeFromEdges(BrepEdge edge0, BrepEdge edge1, Surface srf)
        {
            RhinoApp.WriteLine("Classifying Hole Shape from more than one edge");

            bool isCircular0 = edge0.TryGetCircle(out Circle circle0);
            bool isCircular1 = edge1.TryGetCircle(out Circle circle1);
            if (isCircular0 && isCircular1)
            {
                return HoleShape.Circular;
            }

            bool isEllipse0 = edge0.TryGetEllipse(out Ellipse ellipse0);
            bool isEllipse1 = edge1.TryGetEllipse(out Ellipse ellipse1);
            if (isEllipse0 || isEllipse1)
            {
                return HoleShape.Circular;
            }

            bool isPolyline0 = edge0.TryGetPolyline(out Polyline polyline0);
            bool isPolyline1 = edge1.TryGetPolyline(out Polyline polyline1);
            if (isPolyline0 && isPolyline1)
            {
                if (polyline0.SegmentCount == 4 && polyline1.SegmentCount == 4)
                {
                    return HoleShape.Rectangular;
                }
                return HoleShape.Polygon;
            }

            return HoleShape.Other;
        }

        /// <summary>
        /// Takes the hole axis as the line between the two edge centres. Edges whose sizes differ
        /// by 0.001 or more mean tapered. Equal sizes mean straight when the wall normal at the
        /// middle of the surface is square to that axis, and inclined when it is not.
        /// </summary>
        private HoleType ClassifyHoleTypeFromEdges(BrepEdge edge0, BrepEdge edge1, Surface srf)
        {
            RhinoApp.WriteLine("Classifying Hole Type from more than one edge");

            Point3d center0 = GetEdgeCenter(edge0);
            Point3d center1 = GetEdgeCenter(edge1);
            Vector3d holeAxis = center1 - center0;
            holeAxis.Unitize();

            double size0 = GetEdgeSize(edge0);
            double size1 = GetEdgeSize(edge1);
            double tolerance = 0.001;
            bool edgesHaveSameSize = Math.Abs(size0 - size1) < tolerance;
            bool wallsPerpendicular = CheckWallsPerpendicular(srf, holeAxis);

            if (!edgesHaveSameSize)
            {
                return HoleType.tapered;
            }
            if (edgesHaveSameSize && wallsPerpendicular)
            {
                return HoleType.straight;
            }
            if (edgesHaveSameSize && !wallsPerpendicular)
            {
                return HoleType.inclined;
            }

            return HoleType.other;
        }

        /// <summary>
        /// Works only when every wall is planar. Four faces give Rectangular and two faces leave
        /// HoleShape and HoleType unchanged; every other count, one face included, gives Polygon.
        /// </summary>
        private void DetermineMultiWallHole()
        {
            List<Plane> wallPlanes = ExtractWallPlanes(out bool allPlanar);
            if (!allPlanar)
            {
                HoleShape = HoleShape.Other;
                HoleType = HoleType.other;
                return;
            }

            int faceCount = AllFaces.Count;

            if (faceCount == 4)
            {
                ClassifyRectangularHole(wallPlanes);
            }
            else if (faceCount != 2)
            {
                ClassifyPolygonHole(wallPlanes);
            }
        }

        /// <summary>
        /// Stops at the first null, empty or non-planar wall and sets allPlanar to false; callers
        /// then ignore the partial list. A planar face whose plane cannot be extracted is skipped,
        /// so the list can be shorter than AllFaces.
        /// </summary>
        private List<Plane> ExtractWallPlanes(out bool allPlanar)
        {
            List<Plane> planes = new List<Plane>();
            allPlanar = true;

            foreach (var wall in AllFaces)
            {
                if (wall == null || wall.Faces.Count == 0)
                {
                    allPlanar = false;
                    break;
                }

                BrepFace face = wall.Faces[0];
                if (!face.IsPlanar())
                {
                    allPlanar = false;
                    break;
                }

                if (face.TryGetPlane(out Plane plane))
                {
                    planes.Add(plane);
                }
            }

            return planes;
        }

        private void ClassifyRectangularHole(List<Plane> wallPlanes)
        {
            HoleShape = HoleShape.Rectangular;
            HoleType = DetermineMultiWallHoleType(wallPlanes);
        }

        private void ClassifyPolygonHole(List<Plane> wallPlanes)
        {
            HoleShape = HoleShape.Polygon;
            HoleType = DetermineMultiWallHoleType(wallPlanes);
        }

        /// <summary>
        /// Needs at least two planes and a valid axis. Straight wins first; the inclined test used
        /// next depends on whether there are exactly four planes.
        /// </summary>
        private HoleType DetermineMultiWallHoleType(List<Plane> wallPlanes)
        {
            if (wallPlanes == null || wallPlanes.Count < 2)
            {
                return HoleType.other;
            }
            Vector3d holeAxis = ComputeHoleAxisFromWalls(wallPlanes);
            if (!holeAxis.IsValid || holeAxis.IsZero)
            {
                return HoleType.other;
            }

            if (AreAllWallsPerpendicular(wallPlanes, holeAxis))
            {
                return HoleType.straight;
            }

            if (wallPlanes.Count == 4)
            {
                if (IsRectangularHoleInclined(wallPlanes))
                {
                    return HoleType.inclined;
                }
            }
            else
            {
                if (IsPolygonHoleInclined(wallPlanes))
                {
                    return HoleType.inclined;
                }
            }

            return HoleType.other;
        }

        /// <summary>
        /// A wall is counted as perpendicular when the absolute dot product of its unit normal with
        /// the axis is at most 0.1, which means the normal lies within about 5.7 degrees of square
        /// to the axis.
        /// </summary>
        private bool AreAllWallsPerpendicular(List<Plane> wallPlanes, Vector3d holeAxis)
        {
            double tolerance = 0.1;
            foreach (var plane in wallPlanes)
            {
                double dot = Math.Abs(Vector3d.Multiply(plane.Normal, holeAxis));
                if (dot > tolerance)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Depends on list order: walls 0 and 2 must be nearly parallel, and so must walls 1 and 3
        /// (absolute dot product above 0.99, about 8 degrees). Four walls in a different order fail
        /// this test.
        /// </summary>
        private bool IsRectangularHoleInclined(List<Plane> wallPlanes)
        {
            if (wallPlanes.Count != 4)
            {
                return false;
            }

            Vector3d n0 = wallPlanes[0].Normal;
            Vector3d n1 = wallPlanes[1].Normal;
            Vector3d n2 = wallPlanes[2].Normal;
            Vector3d n3 = wallPlanes[3].Normal;

            double dot02 = Math.Abs(Vector3d.Multiply(n0, n2));
            double dot13 = Math.Abs(Vector3d.Multiply(n1, n3));

            return dot02 > 0.99 && dot13 > 0.99;
        }

        /// <summary>
        /// Inclined means every wall meets the axis at about the same angle: each absolute dot
        /// product lies within 0.1 of the mean, and the mean is above 0.1. For example, dots of
        /// 0.3, 0.35 and 0.32 give a mean of about 0.32 and pass.
        /// </summary>
        private bool IsPolygonHoleInclined(List<Plane> wallPlanes)
        {
            if (wallPlanes.Count < 3)
            {
                return false;
            }

            Vector3d holeAxis = ComputeHoleAxisFromWalls(wallPlanes);
            if (!holeAxis.IsValid || holeAxis.IsZero)
            {
                return false;
            }

            List<double> dots = new List<double>();
            foreach (var plane in wallPlanes)
            {
                double dot = Math.Abs(Vector3d.Multiply(plane.Normal, holeAxis));
                dots.Add(dot);
            }

            double avgDot = 0;
            foreach (double d in dots)
            {
                avgDot += d;
            }
            avgDot /= dots.Count;

            double tolerance = 0.1;
            foreach (double d in dots)
            {
                if (Math.Abs(d - avgDot) > tolerance)
                {
                    return false;
                }
            }

            return avgDot > 0.1;
        }

        /// <summary>
        /// Curve-based classification: matching curve kinds set HoleShape, and HoleType then comes
        /// from comparing area and segment makeup. With only one curve present, that curve's kind
        /// sets HoleShape and HoleType is left as it was.
        /// </summary>
        private void DetermineHoleShapeAndType()
        {
            if (HoleStartCurve == null && HoleEndCurve == null)
            {
                return;
            }

            CurveKind startKind = ClassifyCurveKind(HoleStartCurve);
            CurveKind endKind = ClassifyCurveKind(HoleEndCurve);

            CurveKind primaryKind = HoleStartCurve != null ? startKind : endKind;

            // Two curves of different kinds, such as a circle and a polyline, cannot describe one
            // prismatic bore, so the result is Other/other.
            if (HoleStartCurve != null && HoleEndCurve != null)
            {
                if (startKind != endKind)
                {
                    HoleShape = HoleShape.Other;
                    HoleType = HoleType.other;
                    return;
                }

                primaryKind = startKind;
            }

            switch (primaryKind)
            {
                case CurveKind.Circle:
                    HoleShape = HoleShape.Circular;
                    break;
                case CurveKind.Rectangular:
                    HoleShape = HoleShape.Rectangular;
                    break;
                case CurveKind.Polygon:
                    HoleShape = HoleShape.Polygon;
                    break;
                case CurveKind.Freeform:
                    HoleShape = HoleShape.Freeform;
                    break;
                default:
                    HoleShape = HoleShape.Other;
                    break;
            }

            if (HoleStartCurve == null || HoleEndCurve == null)
            {
                return;
            }

            double startArea = GetCurveArea(HoleStartCurve);
            double endArea = GetCurveArea(HoleEndCurve);
            int startSegCount = GetCurveSegmentCount(HoleStartCurve);
            int endSegCount = GetCurveSegmentCount(HoleEndCurve);
            bool sameSegmentTypes = HaveSameSegmentTypes(HoleStartCurve, HoleEndCurve);

            // The area tolerance is 1% of the larger area. For example, areas of 100 and 99.5 give
            // a tolerance of 1 and a difference of 0.5, so they count as equal. When both areas
            // are 0, as for open curves, the tolerance falls back to 0.001 and they also count as
            // equal.
            const double areaTolerance = 0.01;
            double maxArea = Math.Max(startArea, endArea);
            double absoluteTolerance = maxArea > 0 ? maxArea * areaTolerance : 1e-3;
            bool sameArea = Math.Abs(startArea - endArea) < absoluteTolerance;

            bool sameSegmentCount = startSegCount == endSegCount && sameSegmentTypes;

            // Same outline and same area means a prism, so the curve-to-wall angle decides between
            // straight and inclined. Same outline with a different area means tapered.
            if (sameSegmentCount && sameArea)
            {
                bool perpendicularToWalls = AreCurveNormalsPerpendicularToWalls();
                HoleType = perpendicularToWalls ? HoleType.straight : HoleType.inclined;
            }
            else if (sameSegmentCount && !sameArea)
            {
                HoleType = HoleType.tapered;
            }
            else
            {
                HoleType = HoleType.other;
            }
        }

        private enum CurveKind
        {
            Circle,
            Rectangular,
            Polygon,
            Freeform,
            Other
        }

        /// <summary>
        /// Circle is tested before polyline. Any four-segment polyline is Rectangular, even one
        /// that is not a rectangle. Polylines with fewer than three segments are Other, and every
        /// other curve, ellipses included, is Freeform.
        /// </summary>
        private CurveKind ClassifyCurveKind(Curve curve)
        {
            if (curve == null)
            {
                return CurveKind.Other;
            }

            if (curve.TryGetCircle(out Circle circle))
            {
                return CurveKind.Circle;
            }

            if (curve.TryGetPolyline(out Polyline polyline))
            {
                int segCount = polyline.SegmentCount;
                if (segCount == 4)
                {
                    return CurveKind.Rectangular;
                }
                if (segCount >= 3)
                {
                    return CurveKind.Polygon;
                }
                return CurveKind.Other;
            }

            curve.TryGetEllipse(out _);

            return CurveKind.Freeform;
        }

        /// <summary>
        /// An open or null curve has area 0, and so does a curve whose area computation returns
        /// null.
        /// </summary>
        private double GetCurveArea(Curve curve)
        {
            if (curve == null || !curve.IsClosed)
            {
                return 0;
            }

            AreaMassProperties amp = AreaMassProperties.Compute(curve);
            return amp?.Area ?? 0;
        }

        /// <summary>
        /// A polyline reports its own segment count. Other curves report their DuplicateSegments
        /// count, or 1 when that gives one piece or none, as for a circle.
        /// </summary>
        private int GetCurveSegmentCount(Curve curve)
        {
            if (curve == null)
            {
                return 0;
            }

            if (curve.TryGetPolyline(out Polyline polyline))
            {
                return polyline.SegmentCount;
            }

            Curve[] segments = curve.DuplicateSegments();
            if (segments != null && segments.Length > 1)
            {
                return segments.Length;
            }

            return 1;
        }

        /// <summary>
        /// The two curves must agree on being a polyline, a circle and an ellipse, and then segment
        /// by segment on being linear. If either segment split returns null, the curves count as
        /// matching.
        /// </summary>
        private bool HaveSameSegmentTypes(Curve curve1, Curve curve2)
        {
            if (curve1 == null || curve2 == null)
            {
                return false;
            }

            bool isPoly1 = curve1.TryGetPolyline(out _);
            bool isPoly2 = curve2.TryGetPolyline(out _);
            if (isPoly1 != isPoly2)
            {
                return false;
            }

            bool isCircle1 = curve1.TryGetCircle(out _);
            bool isCircle2 = curve2.TryGetCircle(out _);
            if (isCircle1 != isCircle2)
            {
                return false;
            }

            bool isEllipse1 = curve1.TryGetEllipse(out _);
            bool isEllipse2 = curve2.TryGetEllipse(out _);
            if (isEllipse1 != isEllipse2)
            {
                return false;
            }

            Curve[] segments1 = curve1.DuplicateSegments();
            Curve[] segments2 = curve2.DuplicateSegments();

            if (segments1 == null || segments2 == null)
            {
                return true;
            }

            if (segments1.Length != segments2.Length)
            {
                return false;
            }

            for (int i = 0; i < segments1.Length; i++)
            {
                bool line1 = segments1[i].IsLinear();
                bool line2 = segments2[i].IsLinear();

                if (line1 != line2)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares the start curve's plane normal with each wall's normal at the middle of its
        /// domain. A straight hole has walls parallel to its axis, so the normals are nearly square
        /// (absolute dot product of 0.1 or less). A null or non-planar start curve is treated as
        /// perpendicular, and empty walls are skipped.
        /// </summary>
        private bool AreCurveNormalsPerpendicularToWalls()
        {
            if (HoleStartCurve == null)
            {
                return true;
            }

            if (!HoleStartCurve.TryGetPlane(out Plane curvePlane))
            {
                return true;
            }

            Vector3d curveNormal = curvePlane.Normal;
            double tolerance = 0.1;

            foreach (var wall in AllFaces)
            {
                if (wall == null || wall.Faces.Count == 0)
                {
                    continue;
                }

                BrepFace face = wall.Faces[0];
                Interval uDomain = face.Domain(0);
                Interval vDomain = face.Domain(1);
                Vector3d wallNormal = face.NormalAt(uDomain.Mid, vDomain.Mid);

                double dot = Math.Abs(Vector3d.Multiply(curveNormal, wallNormal));

                if (dot > tolerance)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Inclined means the edge's plane normal is more than about 8 degrees off the cylinder
        /// axis (absolute dot product below 0.99). An elliptical edge is always inclined, and an
        /// edge that matches no shape is treated as not inclined.
        /// </summary>
        private bool CheckIfCylinderIsInclined(Cylinder cylinder, BrepEdge edge)
        {
            if (edge == null)
            {
                return false;
            }

            Vector3d cylinderAxis = cylinder.Axis;

            if (edge.TryGetCircle(out Circle circle))
            {
                Vector3d edgePlaneNormal = circle.Plane.Normal;
                double dot = Math.Abs(Vector3d.Multiply(cylinderAxis, edgePlaneNormal));
                return dot < 0.99;
            }

            if (edge.TryGetEllipse(out Ellipse ellipse))
            {
                return true;
            }

            if (edge.TryGetPlane(out Plane plane))
            {
                Vector3d edgeNormal = plane.Normal;
                double dot = Math.Abs(Vector3d.Multiply(cylinderAxis, edgeNormal));
                return dot < 0.99;
            }

            return false;
        }

        /// <summary>
        /// Uses the true centre for a circular edge and the point halfway along the edge's length
        /// for any other edge.
        /// </summary>
        private Point3d GetEdgeCenter(BrepEdge edge)
        {
            if (edge.TryGetCircle(out Circle circle))
            {
                return circle.Center;
            }

            return edge.PointAtNormalizedLength(0.5);
        }

        /// <summary>
        /// A circle gives its diameter, so radius 5 gives 10. Any other edge gives the diagonal of
        /// its bounding box, so the two results are not on the same scale.
        /// </summary>
        private double GetEdgeSize(BrepEdge edge)
        {
            if (edge.TryGetCircle(out Circle circle))
            {
                return circle.Radius * 2;
            }

            BoundingBox bbox = edge.GetBoundingBox(false);
            return bbox.Diagonal.Length;
        }

        /// <summary>
        /// Samples the surface normal only at the middle of its domain, and requires an absolute
        /// dot product with the axis below 0.01, a stricter limit than the 0.1 used for planar
        /// walls.
        /// </summary>
        private bool CheckWallsPerpendicular(Surface srf, Vector3d holeAxis)
        {
            Interval uDomain = srf.Domain(0);
            Interval vDomain = srf.Domain(1);
            double uMid = uDomain.Mid;
            double vMid = vDomain.Mid;

            Vector3d normal = srf.NormalAt(uMid, vMid);
            double dot = Math.Abs(Vector3d.Multiply(normal, holeAxis));

            double tolerance = 0.01;
            return dot < tolerance;
        }

        /// <summary>
        /// Crosses wall 0's normal with the first later normal that is not nearly parallel to it
        /// (absolute dot product below 0.99). When no such normal exists it returns Unset, and
        /// callers then treat the hole type as other.
        /// </summary>
        private Vector3d ComputeHoleAxisFromWalls(List<Plane> wallPlanes)
        {
            if (wallPlanes == null || wallPlanes.Count < 2)
            {
                return Vector3d.Unset;
            }

            Vector3d normal0 = wallPlanes[0].Normal;
            for (int i = 1; i < wallPlanes.Count; i++)
            {
                Vector3d normal1 = wallPlanes[i].Normal;
                if (Math.Abs(Vector3d.Multiply(normal0, normal1)) < 0.99)
                {
                    Vector3d axis = Vector3d.CrossProduct(normal0, normal1);
                    axis.Unitize();
                    return axis;
                }
            }

            return Vector3d.Unset;
        }

        /// <summary>
        /// Returns the deep copy built by the copy constructor, typed as object to satisfy
        /// ICloneable.
        /// </summary>
        public object Clone()
        {
            return new HoleFeature(this);
        }
    }
}
