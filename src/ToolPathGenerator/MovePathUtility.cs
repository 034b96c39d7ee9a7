/*
 * Plans the robot's moves between per-face home planes around a Brep part. A face's home plane is
 * found by casting a ray along its normal from its centroid and stepping out a fixed distance.
 * Face features are put in greedy nearest-neighbour order, starting from the robot home. Transit
 * routes between two homes are built from straight segments that CurveIntersectsBrep checks
 * against the part; if the direct route hits the part, the route detours through another feature's
 * home plane. The smooth variants orient both homes with ToolPathUtility.OrientHomePlane, and the
 * older one blends orientations with quaternion slerp. Route methods return a one-element list
 * holding Plane.Unset when no clear route is found, so callers must test for it.
 */
using lornenor.FeatureEngine;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System.Collections.Generic;
using System.Linq;

namespace lornenor.ToolPathGenerator
{
    public static class MovePathUtility
    {
        /// <summary>
        /// Used only by FaceHomeToFaceHomeSmoothMovementOld, where it is compared with the
        /// QuaternionAngleDeg result between the two oriented homes.
        /// </summary>
        private const double SINGULARITY_ROTATION_THRESHOLD_DEG = 30.0;  //(rotation_singularity_threshold_degrees) Rotation threshold in degrees to detect wrist singularity risk
        /// <summary>
        /// Added to the part's bounding-box Max.Z to give one fixed lift height, e.g. Max.Z 80
        /// gives an escape Z of 230.
        /// </summary>
        private const double SINGULARITY_ESCAPE_HEIGHT = 150.0;  //(rotation_singularity_escape_height_mm) Height in mm above bbox to escape when singularity risk is detected

        /// <summary>
        /// The returned origin is the ray hit point (or the centroid on a miss) moved faceOffset
        /// along the face normal, and the plane normal is that face normal, e.g. hit (0,0,50),
        /// normal +Z, offset 100 gives origin (0,0,150).
        /// </summary>
        public static Plane SearchHomePositionForFace(Rhino.Geometry.BrepFace brepFace, Rhino.Geometry.Brep originalBrep, double faceOffset = 100.0)
        {
            // Compute centroid of the face
            var am = AreaMassProperties.Compute(brepFace);
            // AreaMassProperties.Compute can return null, so the bounding-box center is used
            // instead.
            var centroid = am != null ? am.Centroid : brepFace.GetBoundingBox(false).Center;

            // Get closest point on face to centroid
            double u, v;
            // The centroid of a curved or trimmed face need not lie on it, so the normal is taken
            // at the parameters of the nearest surface point.
            brepFace.ClosestPoint(centroid, out u, out v);
            var normal = brepFace.NormalAt(u, v);
            normal.Unitize();

            // Ray cast from centroid along normal, find intersection with original brep
            var ray = new Ray3d(centroid, normal);
            // Only the first point the ray strikes on the original Brep is used; with no hit the
            // centroid itself becomes the base point.
            var intersections = Intersection.RayShoot(ray, new List<GeometryBase> { originalBrep }, 1);

            Point3d intersectionPoint;
            if (intersections != null && intersections.Length > 0)
                intersectionPoint = intersections[0];
            else
                intersectionPoint = centroid; // fallback

            // Find bounding box face closest to the intersection point
            var bbox = originalBrep.GetBoundingBox(false);
            var bboxBrep = bbox.ToBrep();

            var bboxIntersections = Intersection.RayShoot(new Ray3d(intersectionPoint, normal), new List<GeometryBase> { bboxBrep }, 1);
            Point3d bboxFacePoint;
            if (bboxIntersections != null && bboxIntersections.Length > 0)
            {
                bboxFacePoint = bboxIntersections[0];
            }
            else
            {
                var bboxIntersectionsReverse = Intersection.RayShoot(new Ray3d(intersectionPoint, -normal), new List<GeometryBase> { bboxBrep }, 1);
                bboxFacePoint = bboxIntersectionsReverse != null && bboxIntersectionsReverse.Length > 0 
                    ? bboxIntersectionsReverse[0] 
                    : intersectionPoint;
            }

            var bboxNormal = GetBBoxFaceNormal(bboxFacePoint, bbox);
            Point3d homePoint = bboxFacePoint + bboxNormal * faceOffset;

            // Offset home position by input faceOffset
            homePoint = intersectionPoint + normal * faceOffset;

            return new Plane(homePoint, normal);
        }

        /// <summary>
        /// Returns the outward axis direction of the box side nearest the point, compared in the
        /// order -X, +X, -Y, +Y, -Z, +Z. Strict less-than keeps the earlier side on ties: point
        /// (1,5,9) in box (0,0,0)-(10,10,10) gives distances 1,9,5,5,9,1, so -X wins over +Z.
        /// </summary>
        private static Vector3d GetBBoxFaceNormal(Point3d point, Rhino.Geometry.BoundingBox bbox)
        {
            var distances = new double[] {
                System.Math.Abs(point.X - bbox.Min.X),
                System.Math.Abs(point.X - bbox.Max.X),
                System.Math.Abs(point.Y - bbox.Min.Y),
                System.Math.Abs(point.Y - bbox.Max.Y),
                System.Math.Abs(point.Z - bbox.Min.Z),
                System.Math.Abs(point.Z - bbox.Max.Z)
            };
            var normals = new[] {
                -Vector3d.XAxis, Vector3d.XAxis,
                -Vector3d.YAxis, Vector3d.YAxis,
                -Vector3d.ZAxis, Vector3d.ZAxis
            };
            int idx = 0;
            for (int i = 1; i < distances.Length; i++)
                if (distances[i] < distances[idx]) idx = i;
            return normals[idx];
        }

        /// <summary>
        /// Projects the plane's origin onto the home plane and keeps the plane's normal; the
        /// Plane(point, normal) constructor picks new X and Y axes, so the input plane's in-plane
        /// rotation is not carried over.
        /// </summary>
        public static Plane GetApproachPlane(Plane plane, Plane homePlane)
        {
            var origin = plane.Origin;
            var approachOrigin = homePlane.ClosestPoint(origin);
            return new Plane(approachOrigin, plane.Normal);
        }

        /// <summary>
        /// Null or single-item lists come back as the same instance with no bottom filtering.
        /// Otherwise the result is a new list: the feature nearest the robot home comes first, then
        /// each next one is the remaining feature nearest the last chosen one.
        /// </summary>
        public static List<FaceContourFeature> RearrangeFaceFeatures(List<FaceContourFeature> faceContourFeatures, Point3d robotHomePosition, bool ignoreBottom = true)
        {
            if (faceContourFeatures == null || faceContourFeatures.Count <= 1)
                return faceContourFeatures;

            // Compute centers for all features
            var centers = new Dictionary<FaceContourFeature, Point3d>();
            foreach (var feature in faceContourFeatures)
            {
                // BaseFace is a Brep; its area centroid, or its bounding-box center when Compute
                // fails, is the feature's position for all the distance comparisons below.
                var brep = feature.BaseFace;
                var am = AreaMassProperties.Compute(brep);
                var center = am != null ? am.Centroid : brep.GetBoundingBox(false).Center;
                centers[feature] = center;
            }

            // Filter out features with normal like Vector3d(0, 0, -1) if ignoreBottom is true
            var filteredFeatures = new List<FaceContourFeature>(faceContourFeatures);
            if (ignoreBottom)
            {
                filteredFeatures.RemoveAll(f =>
                {
                    // Only the first face of each BaseFace is tested, at the midpoint of its
                    // parameter domain.
                    var face = f.BaseFace.Faces[0];
                    var normal = face.NormalAt(face.Domain(0).Mid, face.Domain(1).Mid);
                    normal.Unitize();
                    // A dot product with +Z below -0.99 means the normal is within about 8.1
                    // degrees of straight down.
                    return (normal * Vector3d.ZAxis) < -0.99;
                });
            }
            if (filteredFeatures.Count == 0)
                return filteredFeatures;

            // Nearest neighbor ordering
            var remaining = new List<FaceContourFeature>(filteredFeatures);
            var arranged = new List<FaceContourFeature>();

            // OrderBy is stable, so on equal distances the earlier feature in the input order
            // wins.
            var first = remaining.OrderBy(f => centers[f].DistanceTo(robotHomePosition)).First();
            arranged.Add(first);
            remaining.Remove(first);

            while (remaining.Count > 0)
            {
                var lastCenter = centers[arranged[arranged.Count - 1]];
                // Distance is measured from the last chosen feature, not from the robot home, so
                // the order is greedy and can leave long final jumps.
                var next = remaining.OrderBy(f => centers[f].DistanceTo(lastCenter)).First();
                arranged.Add(next);
                remaining.Remove(next);
            }

            return arranged;
        }




        /// <summary>
        /// Returns only the intermediate via planes, not the two homes. The direct route projects
        /// the last home's origin onto this home's plane and goes last origin, projection, this
        /// origin. The tolerance is the active document's absolute tolerance, or 0.001 with no open
        /// document.
        /// </summary>
        public static List<Plane> FaceHomeToFaceHomeMovement(Plane lastHomePosition, Plane thisHomePosition, int currentIndex, Brep originalBrep, IList<FaceContourFeature> faceContourFeatures)
        {
            double intersectionTol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;

            // Direct path: last -> closest point on this home -> this home
            var directClosest = thisHomePosition.ClosestPoint(lastHomePosition.Origin);
            var directLine = new LineCurve(lastHomePosition.Origin, directClosest);
            var directLine2 = new LineCurve(directClosest, thisHomePosition.Origin);
            bool directIntersects = CurveIntersectsBrep(directLine, originalBrep, intersectionTol)
                                 || CurveIntersectsBrep(directLine2, originalBrep, intersectionTol);

            if (!directIntersects)
            {
                return new List<Plane>
                {
                    new Plane(directClosest, lastHomePosition.Normal)
                };
            }

            // Build ordered candidate indices: currentIndex-1 first, then all others
            var candidateIndices = new List<int>();
            // The previous feature is tried first, then every other index in ascending order,
            // skipping the current one; with currentIndex 0 there is no previous entry.
            if (currentIndex - 1 >= 0)
                candidateIndices.Add(currentIndex - 1);
            for (int i = 0; i < faceContourFeatures.Count; i++)
            {
                if (i != currentIndex && i != currentIndex - 1)
                    candidateIndices.Add(i);
            }

            // Search other faces for a valid path without intersection
            foreach (var candidateIndex in candidateIndices)
            {
                // Candidate homes are recomputed from each feature's first face with a 100 offset;
                // they are not taken from any stored home.
                var candidateHome = SearchHomePositionForFace(
                    faceContourFeatures[candidateIndex].BaseFace.Faces[0], originalBrep, faceOffset: 100.0);

                // c1 projects the last origin onto the candidate home plane, and c2 projects c1
                // onto this home plane, giving a three-leg route.
                var c1 = candidateHome.ClosestPoint(lastHomePosition.Origin);
                var c2 = thisHomePosition.ClosestPoint(c1);

                var line1 = new LineCurve(lastHomePosition.Origin, c1);
                var line2 = new LineCurve(c1, c2);
                var line3 = new LineCurve(c2, thisHomePosition.Origin);

                if (!CurveIntersectsBrep(line1, originalBrep, intersectionTol)
                 && !CurveIntersectsBrep(line2, originalBrep, intersectionTol)
                 && !CurveIntersectsBrep(line3, originalBrep, intersectionTol))
                {
                    return new List<Plane>
                    {
                        new Plane(c1, lastHomePosition.Normal),
                        new Plane(c2, thisHomePosition.Normal)
                    };
                }
            }

            // Plane.Unset signals that neither the direct route nor any candidate detour avoided
            // the part.
            return new List<Plane> { Plane.Unset };
        }



        /// <summary>
        /// Unlike FaceHomeToFaceHomeMovement, the result includes the oriented start and end homes.
        /// Orientation changes happen in place at projected points, not while moving.
        /// </summary>
        public static List<Plane> FaceHomeToFaceHomeSmoothMovement(Plane lastHomePosition, Plane thisHomePosition, int currentIndex, Brep originalBrep, IList<FaceContourFeature> faceContourFeatures)
        {
            double intersectionTol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;

            // Ensure consistent ZAxis direction between the two home orientations
            var lastOriented = ToolPathUtility.OrientHomePlane(lastHomePosition);
            var thisOriented = ToolPathUtility.OrientHomePlane(thisHomePosition);

            var qLast = QuaternionFromPlane(lastOriented);
            var qThis = QuaternionFromPlane(thisOriented);

            // Check if the direct path is safe
            // Direct path, as SmoothSegmentDirect runs it: last -> closest point on the last home
            // to this home -> this home
            var directClosest = lastOriented.ClosestPoint(thisOriented.Origin);
            var directLine = new LineCurve(lastOriented.Origin, directClosest);
            var directLine2 = new LineCurve(directClosest, thisOriented.Origin);
            bool directIntersects = CurveIntersectsBrep(directLine, originalBrep, intersectionTol)
                                 || CurveIntersectsBrep(directLine2, originalBrep, intersectionTol);
                                 
            if (!directIntersects)
            {
                // Gives last, then the projection of this origin onto the last plane with the last
                // axes, then the same point with this home's axes, then this home.
                return SmoothSegmentDirect(lastOriented, thisOriented, false) // Ensures smooth orientation transitions (rotation will still exists as we are orientating both the planes to face towards workplane)
                    .Concat(new List<Plane> { thisOriented })
                    .ToList();
            }

            // --- Search other faces ---
            var candidateIndices = new List<int>();
            if (currentIndex - 1 >= 0)
                candidateIndices.Add(currentIndex - 1);
            for (int i = 0; i < faceContourFeatures.Count; i++)
            {
                if (i != currentIndex && i != currentIndex - 1)
                    candidateIndices.Add(i);
            }

            foreach (var candidateIndex in candidateIndices)
            {
                // The candidate is oriented the same way as both homes, so its axes match the
                // convention that OrientHomePlane sets for them.
                var candidateHome = ToolPathUtility.OrientHomePlane(
                    SearchHomePositionForFace(faceContourFeatures[candidateIndex].BaseFace.Faces[0], originalBrep, faceOffset: 100.0));
                var qCandidate = QuaternionFromPlane(candidateHome);

                // Still check for obstacles along the path through the candidate home position:
                // the points where the two smooth segments below rotate the tool.
                var c1 = lastOriented.ClosestPoint(candidateHome.Origin);
                var c2 = candidateHome.ClosestPoint(thisOriented.Origin);

                // These three legs are the exact straight moves the two segments below produce, so
                // clearing them clears the emitted route.
                var line1 = new LineCurve(lastOriented.Origin, c1);
                var line1b = new LineCurve(c1, c2);
                var line1c = new LineCurve(c2, thisOriented.Origin);

                if (!CurveIntersectsBrep(line1, originalBrep, intersectionTol)
                    && !CurveIntersectsBrep(line1b, originalBrep, intersectionTol)
                    && !CurveIntersectsBrep(line1c, originalBrep, intersectionTol))
                {
                    // The full route is last, c1 with last axes, c1 with candidate axes, c2 with
                    // candidate axes, c2 with this axes, then this home; the move from c1 to c2
                    // keeps the candidate orientation.
                    var candidateSegment = SmoothSegmentDirect(lastOriented, candidateHome, false);
                    // The second segment drops its start so the candidate home itself is not
                    // emitted. Only its projections carry its orientation. The route ends at the
                    // target home, as the direct one does.
                    candidateSegment.AddRange(SmoothSegmentDirect(candidateHome, thisOriented, true));
                    candidateSegment.Add(thisOriented);
                    return candidateSegment;
                }
            }

            return new List<Plane> { Plane.Unset };
        }

        /// <summary>
        /// Splits a transition into a move and a turn: it goes to the projection of thisPlane's
        /// origin onto lastPlane, keeping lastPlane's axes, then rotates in place to thisPlane's
        /// axes. With removeStartPoint set, lastPlane is left out so that chained segments do not
        /// repeat a shared pose.
        /// </summary>
        private static List<Plane> SmoothSegmentDirect(Plane lastPlane, Plane thisPlane, bool removeStartPoint)
        {
            Point3d possiblePosition = lastPlane.ClosestPoint(thisPlane.Origin);
            Plane possiblePlane = new Plane(possiblePosition, lastPlane.XAxis, lastPlane.YAxis);
            Plane thisPlaneAdjusted = new Plane(possiblePosition, thisPlane.XAxis, thisPlane.YAxis);
            if (removeStartPoint)
            {
                return new List<Plane>
            {
                possiblePlane,
                thisPlaneAdjusted
            };
            }
            else
            {
                return new List<Plane>
            {
                lastPlane,
                possiblePlane,
                thisPlaneAdjusted
            };
            }
        }
        /// <summary>
        /// When the oriented homes differ by more than SINGULARITY_ROTATION_THRESHOLD_DEG, it first
        /// tries a lifted route over the part before the direct and detour routes. Output comes
        /// from SmoothSegment, so the start pose is left out and turns are split into steps of at
        /// most 45 degrees.
        /// </summary>
        public static List<Plane> FaceHomeToFaceHomeSmoothMovementOld(Plane lastHomePosition, Plane thisHomePosition, int currentIndex, Brep originalBrep, IList<FaceContourFeature> faceContourFeatures)
        {
            double intersectionTol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;

            // Ensure consistent ZAxis direction between the two home orientations
            var lastOriented = ToolPathUtility.OrientHomePlane(lastHomePosition);
            var thisOriented = ToolPathUtility.OrientHomePlane(thisHomePosition);

            var qLast = QuaternionFromPlane(lastOriented);
            var qThis = QuaternionFromPlane(thisOriented);

            // Detect wrist singularity risk: large rotation between orientations
            if (QuaternionAngleDeg(qLast, qThis) > SINGULARITY_ROTATION_THRESHOLD_DEG)
            {
                var bbox = originalBrep.GetBoundingBox(false);
                // Every escape point shares this Z, set by the whole part's bounding box rather
                // than by the two homes.
                double escapeZ = bbox.Max.Z + SINGULARITY_ESCAPE_HEIGHT;

                // The lift points sit at 25% and 75% of the straight line between the homes, e.g.
                // origins (0,0,100) and (400,0,100) give XY (100,0) and (300,0).
                var p1 = lastOriented.Origin + 0.25 * (thisOriented.Origin - lastOriented.Origin);
                var p2 = lastOriented.Origin + 0.75 * (thisOriented.Origin - lastOriented.Origin);
                var escapeP1 = new Point3d(p1.X, p1.Y, escapeZ);
                var escapeP2 = new Point3d(p2.X, p2.Y, escapeZ);

                // Orientations are blended at the same fractions as the positions, so the turn is
                // spread over the lift, traverse and descent.
                var qEscape1 = Slerp(qLast, qThis, 0.25);
                var qEscape2 = Slerp(qLast, qThis, 0.75);

                var escapeLine1 = new LineCurve(lastOriented.Origin, escapeP1);
                var escapeLine2 = new LineCurve(escapeP1, escapeP2);
                var escapeLine3 = new LineCurve(escapeP2, thisOriented.Origin);
                bool escapeIntersects = CurveIntersectsBrep(escapeLine1, originalBrep, intersectionTol)
                                     || CurveIntersectsBrep(escapeLine2, originalBrep, intersectionTol)
                                     || CurveIntersectsBrep(escapeLine3, originalBrep, intersectionTol);

                if (!escapeIntersects)
                {
                    var segment = new List<Plane>();
                    segment.AddRange(SmoothSegment(lastOriented.Origin, qLast, escapeP1, qEscape1, 45));
                    segment.AddRange(SmoothSegment(escapeP1, qEscape1, escapeP2, qEscape2, 45));
                    segment.AddRange(SmoothSegment(escapeP2, qEscape2, thisOriented.Origin, qThis, 45));
                    return segment;
                }
            }

            // Check if the direct path is safe
            var directClosest = thisOriented.ClosestPoint(lastOriented.Origin);
            var directLine = new LineCurve(lastOriented.Origin, directClosest);
            var directLine2 = new LineCurve(directClosest, thisOriented.Origin);
            bool directIntersects = CurveIntersectsBrep(directLine, originalBrep, intersectionTol)
                                 || CurveIntersectsBrep(directLine2, originalBrep, intersectionTol);

            if (!directIntersects)
            {
                // Position and orientation change together along the one leg, ending at the
                // projection with this home's orientation.
                return SmoothSegment(lastOriented.Origin, qLast, directClosest, qThis, 45);
            }

            // Build ordered candidate indices
            var candidateIndices = new List<int>();
            if (currentIndex - 1 >= 0)
                candidateIndices.Add(currentIndex - 1);
            for (int i = 0; i < faceContourFeatures.Count; i++)
            {
                if (i != currentIndex && i != currentIndex - 1)
                    candidateIndices.Add(i);
            }

            // Search other faces for a valid path
            foreach (var candidateIndex in candidateIndices)
            {
                var candidateHome = ToolPathUtility.OrientHomePlane(
                    SearchHomePositionForFace(faceContourFeatures[candidateIndex].BaseFace.Faces[0], originalBrep, faceOffset: 100.0));
                var qCandidate = QuaternionFromPlane(candidateHome);

                // Same projection chain as FaceHomeToFaceHomeMovement, using the oriented planes.
                var c1 = candidateHome.ClosestPoint(lastOriented.Origin);
                var c2 = thisOriented.ClosestPoint(c1);

                var line1 = new LineCurve(lastOriented.Origin, c1);
                var line2 = new LineCurve(c1, c2);
                var line3 = new LineCurve(c2, thisOriented.Origin);

                if (!CurveIntersectsBrep(line1, originalBrep, intersectionTol)
                    && !CurveIntersectsBrep(line2, originalBrep, intersectionTol)
                    && !CurveIntersectsBrep(line3, originalBrep, intersectionTol))
                {
                    var candidateSegment = new List<Plane>();
                    candidateSegment.AddRange(SmoothSegment(lastOriented.Origin, qLast, c1, qCandidate, 45));
                    candidateSegment.AddRange(SmoothSegment(c1, qCandidate, c2, qThis, 45));
                    return candidateSegment;
                }
            }

            return new List<Plane> { Plane.Unset };
        }

        /// <summary>
        /// Uses ceil(angle / maxAngleDeg) steps with at least one, e.g. 100 degrees at 45 gives 3
        /// steps at t = 1/3, 2/3 and 1. Position moves linearly and orientation by slerp. The start
        /// pose is not emitted and the last entry is the target pose.
        /// </summary>
        private static List<Plane> SmoothSegment(Point3d fromPos, Quaternion qFrom, Point3d toPos, Quaternion qTo, double maxAngleDeg = 45.0)
        {
            var planes = new List<Plane>();
            double angleDeg = QuaternionAngleDeg(qFrom, qTo);
            int interpolationCount = System.Math.Max(1, (int)System.Math.Ceiling(angleDeg / maxAngleDeg));
            for (int i = 1; i <= interpolationCount; i++)
            {
                double t = (double)i / interpolationCount;
                Point3d posT = fromPos + t * (toPos - fromPos);
                planes.Add(SlerpPlane(qFrom, qTo, t, posT));
            }
            return planes;
        }

        /// <summary>
        /// q and -q are the same rotation, so the absolute dot product is used. Clamping to 1 keeps
        /// Acos from returning NaN on rounding, and the angle doubles because a quaternion holds
        /// half the rotation angle, e.g. dot 0.9659 gives 2 × 15 = 30 degrees.
        /// </summary>
        private static double QuaternionAngleDeg(Quaternion qA, Quaternion qB)
        {
            double dot = System.Math.Abs(qA.A * qB.A + qA.B * qB.B + qA.C * qB.C + qA.D * qB.D);
            dot = System.Math.Min(dot, 1.0);
            return 2.0 * System.Math.Acos(dot) * 180.0 / System.Math.PI;
        }

        private static Plane SlerpPlane(Quaternion qA, Quaternion qB, double t, Point3d origin)
        {
            var q = Slerp(qA, qB, t);
            Plane p;
            // GetRotation turns the quaternion into a rotated plane whose axes are kept; its
            // origin is replaced by the interpolated position.
            q.GetRotation(out p);
            return new Plane(origin, p.XAxis, p.YAxis);
        }

        /// <summary>
        /// Converts the rotation part of the WorldXY-to-plane transform into a unit quaternion with
        /// A as the scalar part; the translation entries are not read. The branch is chosen by the
        /// trace or the largest diagonal entry to keep the square root large and avoid dividing by
        /// a small s. For WorldXY the trace is 3, s is 0.25 and the result is (1,0,0,0).
        /// </summary>
        private static Quaternion QuaternionFromPlane(Plane plane)
        {
            var m = Transform.PlaneToPlane(Plane.WorldXY, plane);
            double m00 = m.M00, m01 = m.M01, m02 = m.M02;
            double m10 = m.M10, m11 = m.M11, m12 = m.M12;
            double m20 = m.M20, m21 = m.M21, m22 = m.M22;

            double trace = m00 + m11 + m22;
            double a, b, c, d;
            if (trace > 0)
            {
                double s = 0.5 / System.Math.Sqrt(trace + 1.0);
                a = 0.25 / s;
                b = (m21 - m12) * s;
                c = (m02 - m20) * s;
                d = (m10 - m01) * s;
            }
            else if (m00 > m11 && m00 > m22)
            {
                double s = 2.0 * System.Math.Sqrt(1.0 + m00 - m11 - m22);
                a = (m21 - m12) / s;
                b = 0.25 * s;
                c = (m01 + m10) / s;
                d = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                double s = 2.0 * System.Math.Sqrt(1.0 + m11 - m00 - m22);
                a = (m02 - m20) / s;
                b = (m01 + m10) / s;
                c = 0.25 * s;
                d = (m12 + m21) / s;
            }
            else
            {
                double s = 2.0 * System.Math.Sqrt(1.0 + m22 - m00 - m11);
                a = (m10 - m01) / s;
                b = (m02 + m20) / s;
                c = (m12 + m21) / s;
                d = 0.25 * s;
            }

            // Unitizing removes rounding drift so later dot products stay in the [-1, 1] range
            // that Acos expects.
            var q = new Quaternion(a, b, c, d);
            q.Unitize();
            return q;
        }

        /// <summary>
        /// Spherical interpolation from qA at t=0 to qB at t=1. qB is negated when the dot product
        /// is negative so the shorter arc is taken.
        /// </summary>
        private static Quaternion Slerp(Quaternion qA, Quaternion qB, double t)
        {
            double dot = qA.A * qB.A + qA.B * qB.B + qA.C * qB.C + qA.D * qB.D;
            if (dot < 0.0)
            {
                qB = new Quaternion(-qB.A, -qB.B, -qB.C, -qB.D);
                dot = -dot;
            }

            // Above 0.9995, about 3.6 degrees of rotation, sin(theta0) is near zero, so a
            // normalized linear blend is used to avoid dividing by it.
            if (dot > 0.9995)
            {
                var qLerp = new Quaternion(
                    qA.A + t * (qB.A - qA.A),
                    qA.B + t * (qB.B - qA.B),
                    qA.C + t * (qB.C - qA.C),
                    qA.D + t * (qB.D - qA.D));
                qLerp.Unitize();
                return qLerp;
            }

            double theta0 = System.Math.Acos(dot);
            double sinTheta0 = System.Math.Sin(theta0);
            // Weights for t=0.5 and theta0 = 60 degrees are sin 30 / sin 60 ≈ 0.577 each;
            // unitizing afterwards guards against rounding.
            double w1 = System.Math.Sin((1.0 - t) * theta0) / sinTheta0;
            double w2 = System.Math.Sin(t * theta0) / sinTheta0;

            var result = new Quaternion(
                w1 * qA.A + w2 * qB.A,
                w1 * qA.B + w2 * qB.B,
                w1 * qA.C + w2 * qB.C,
                w1 * qA.D + w2 * qB.D);
            result.Unitize();
            return result;
        }



        /// <summary>
        /// Counts a hit only when the Rhino call reports success and returns at least one overlap
        /// curve or intersection point; a failed call counts as clear. A segment that only touches
        /// the Brep within tolerance counts as a hit.
        /// </summary>
        private static bool CurveIntersectsBrep(Curve curve, Brep brep, double tolerance)
        {
            Curve[] overlaps;
            Point3d[] points;
            bool hit = Rhino.Geometry.Intersect.Intersection.CurveBrep(curve, brep, tolerance, out overlaps, out points);
            return hit && ((overlaps != null && overlaps.Length > 0) || (points != null && points.Length > 0));
        }
    }
}
