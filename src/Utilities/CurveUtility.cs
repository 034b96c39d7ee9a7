/*
 * Handles planar curve tasks: point-in-boundary tests, trimming a curve by a closed boundary, and
 * inward offsets of closed loops. IsPointInsideBoundary moves the point and a copy of the boundary
 * from the given plane to WorldXY and runs Rhino's containment test there. TrimCurveByBoundary
 * splits a curve wherever it crosses the boundary and keeps each piece according to that test at
 * its length midpoint. The two offset methods choose the offset sign from the loop's orientation
 * in a plane, then join Rhino's offset results.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace lornenor.Utilities
{
    public static class CurveUtility
    {
        /// <summary>
        /// Coincident counts as inside. Any other result, including a failed test on an open
        /// boundary, returns false.
        /// </summary>
        public static bool IsPointInsideBoundary(Point3d point, Curve boundary, Plane plane)
        {
            // Project point onto plane
            Point3d projPoint = plane.ClosestPoint(point);
            // The point is projected first, so any distance from the plane is ignored. Its Z is
            // also forced to 0 for the test.
            Transform xform = Transform.PlaneToPlane(plane, Plane.WorldXY);
            Point3d pt2d = projPoint;
            pt2d.Transform(xform);

            // Transform the boundary into the same local plane before the containment test
            Curve boundaryDup = boundary.DuplicateCurve();
            boundaryDup.Transform(xform);

            var containment = boundaryDup.Contains(new Point3d(pt2d.X, pt2d.Y, 0.0), Plane.WorldXY, 0.001);
            return containment == Rhino.Geometry.PointContainment.Inside || 
                   containment == Rhino.Geometry.PointContainment.Coincident;
        }

        public static Curve[] TrimCurveByBoundary(Curve curve, Curve boundary, Plane plane, bool keepInside)
        {
            // ParameterA values are positions on curve and serve as its split parameters.
            var intersections = Intersection.CurveCurve(curve, boundary, 0.001, 0.001);
            if (intersections == null || intersections.Count == 0)
            {
                // With no crossings, the whole curve lies on one side, so its midpoint decides
                // whether all or none of it is kept.
                bool isInside = IsPointInsideBoundary(curve.PointAtNormalizedLength(0.5), boundary, plane);
                if ((keepInside && isInside) || (!keepInside && !isInside))
                {
                    return new Curve[] { curve };
                }
                return new Curve[0];
            }

            List<double> splitParams = intersections.Select(ix => ix.ParameterA).ToList();
            splitParams.Sort();
            var splitted = curve.Split(splitParams);
            if (splitted == null || splitted.Length == 0)
            {
                // If splitting fails, the unsplit curve is classified as a single piece.
                splitted = new Curve[] { curve };
            }

            var results = new List<Curve>();
            foreach (var sub in splitted)
            {
                // Classification uses each piece's length midpoint, so a piece running along the
                // boundary counts as inside.
                bool isInside = IsPointInsideBoundary(sub.PointAtNormalizedLength(0.5), boundary, plane);
                if ((keepInside && isInside) || (!keepInside && !isInside))
                {
                    results.Add(sub);
                }
            }

            return results.ToArray();
        }

        public static Curve OffsetCurveInward(Curve curve, Plane facePlane, double distance)
        {
            if (curve == null || !curve.IsClosed) return null;
            
            // Determine offset direction based on orientation
            double offsetDist = curve.ClosedCurveOrientation(facePlane) == CurveOrientation.CounterClockwise 
                ? -distance : distance;
                
            // Null and open curves return null. A counter-clockwise curve with distance 3 is
            // offset by -3, and a clockwise or unoriented curve by +3.
            var offsets = curve.Offset(facePlane, offsetDist, 0.001, CurveOffsetCornerStyle.Sharp);
            if (offsets != null && offsets.Length > 0)
            {
                // When offsetting closed planar curves, offset could produce multiple closed curves
                // or a single merged closed curve. We join them and find the largest closed curve.
                var joined = Curve.JoinCurves(offsets);
                if (joined != null && joined.Length > 0)
                {
                    // Among the joined results, the closed curve with the largest absolute area is
                    // returned. Open pieces are ignored, and if none are closed the result is
                    // null.
                    Curve maxCrv = null;
                    double maxArea = 0.0;
                    foreach (var crv in joined)
                    {
                        if (crv.IsClosed)
                        {
                            var amp = AreaMassProperties.Compute(crv);
                            if (amp != null && Math.Abs(amp.Area) > maxArea)
                            {
                                maxArea = Math.Abs(amp.Area);
                                maxCrv = crv;
                            }
                        }
                    }
                    return maxCrv;
                }
                else if (offsets[0].IsClosed)
                {
                    // Reached only when JoinCurves gives nothing; the first raw offset is used if
                    // it is closed.
                    return offsets[0];
                }
            }
            return null;
        }

        /// <summary>
        /// An extension method. If the hole isn't planar, the offset plane is built from the area
        /// centroid and the cross product of the tangents at the start and at quarter length.
        /// </summary>
        public static Curve OffsetHoleCurveInward(this Curve holeCurve, double toolRadius)
        {
            if (holeCurve == null || !holeCurve.IsClosed) return null;

            // For a hole (inner loop), CCW boundaries are offset by negative distance, CW boundaries by positive.
            if (!holeCurve.TryGetPlane(out Plane offsetPlane))
            {
                var amp = AreaMassProperties.Compute(holeCurve);
                if (amp == null) return null;

                Point3d centroid = amp.Centroid;
                Vector3d v1 = holeCurve.TangentAtStart;
                holeCurve.ClosestPoint(holeCurve.PointAtNormalizedLength(0.25), out double t);
                Vector3d v2 = holeCurve.TangentAt(t);
                Vector3d normal = Vector3d.CrossProduct(v1, v2);
                normal.Unitize();

                offsetPlane = new Plane(centroid, normal);
            }

            // The sign convention is the reverse of OffsetCurveInward. For example, a radius 4
            // tool gives +4 for a clockwise hole and -4 otherwise.
            double signedOffset = holeCurve.ClosedCurveOrientation(offsetPlane) == CurveOrientation.Clockwise 
                ? toolRadius 
                : -toolRadius;

            var offsetCurves = holeCurve.Offset(offsetPlane, signedOffset, 0.001, CurveOffsetCornerStyle.Sharp);
            if (offsetCurves != null && offsetCurves.Length > 0)
            {
                var joined = Curve.JoinCurves(offsetCurves);
                // The first joined curve is returned, not the largest one.
                if (joined != null && joined.Length > 0) return joined[0];
                return offsetCurves[0];
            }
            return null;
        }
    }
}
