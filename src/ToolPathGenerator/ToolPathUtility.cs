using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace lornenor.ToolPathGenerator
{
    /// <summary>
    /// Path steps shared by the KUKA generators and MovePathUtility. Planes follow one convention
    /// throughout: Z points out of the material (the tool points along -Z, as the NC writer
    /// assumes), and X is set by turning a reference frame over the shortest way onto that Z.
    /// </summary>
    public static class ToolPathUtility
    {
        /// <summary>Distance under which two points count as the same (model tolerance).</summary>
        private const double Tolerance = 0.001;

        /// <summary>
        /// A recessed feature leaves along its tool axis only while that axis is within 60° of the
        /// home normal; a steeper axis would meet the home plane more than twice as far away.
        /// </summary>
        private const double MinAxisToHomeCosine = 0.5;

        /// <summary>
        /// Keeps the origin and Z axis and turns world XY over the shortest way onto that Z. A Z-up
        /// home (the robot home) therefore stays world XY, and every other home is that pose tilted
        /// without any twist about the tool, so moves between homes only tilt the tool.
        /// </summary>
        public static Plane OrientHomePlane(Plane home)
        {
            return AlignToReference(home.Origin, home.ZAxis, Plane.WorldXY);
        }

        /// <summary>
        /// Adds an approach move before the first target and a retract move after the last, both
        /// ending on the home plane and typed Move with the tool ID of the plane they lead to or
        /// from. A recessed feature (isFaceContour false) enters and leaves along the tool axis of
        /// that plane, so a tool in an inclined hole or pocket never drags across its wall. A face
        /// contour (true) lies on the face the home looks at, and on a curved face its first and
        /// last normals can lean far off; it goes straight along the home normal instead. Nothing
        /// is added when there are no planes, and a move of zero length is left out.
        /// </summary>
        public static void AddApproachPaths(
            List<Plane> planeList,
            List<ToolPathPlaneModel> planeModels,
            List<Curve> toolPathCurve,
            List<ToolPathCurveModel> curveModels,
            Plane homePosition,
            bool isFaceContour)
        {
            if (planeList.Count == 0 || planeModels.Count == 0)
                return;

            Plane first = planeList[0];
            Plane last = planeList[planeList.Count - 1];
            string firstToolId = planeModels[0].ToolID;
            string lastToolId = planeModels[planeModels.Count - 1].ToolID;

            Point3d approachPoint = PointOnHomePlane(first, homePosition, isFaceContour);
            if (approachPoint.DistanceTo(first.Origin) > Tolerance)
            {
                var approachPlane = new Plane(approachPoint, first.XAxis, first.YAxis);
                planeList.Insert(0, approachPlane);
                planeModels.Insert(0, new ToolPathPlaneModel(approachPlane, ToolPathType.Move, firstToolId));

                var approachCurve = new LineCurve(approachPoint, first.Origin);
                toolPathCurve.Insert(0, approachCurve);
                curveModels.Insert(0, new ToolPathCurveModel(approachCurve, ToolPathType.Move, firstToolId));
            }

            Point3d retractPoint = PointOnHomePlane(last, homePosition, isFaceContour);
            if (retractPoint.DistanceTo(last.Origin) > Tolerance)
            {
                var retractPlane = new Plane(retractPoint, last.XAxis, last.YAxis);
                planeList.Add(retractPlane);
                planeModels.Add(new ToolPathPlaneModel(retractPlane, ToolPathType.Move, lastToolId));

                var retractCurve = new LineCurve(last.Origin, retractPoint);
                toolPathCurve.Add(retractCurve);
                curveModels.Add(new ToolPathCurveModel(retractCurve, ToolPathType.Move, lastToolId));
            }
        }

        /// <summary>
        /// Gives every plane, in the list and in each model, the home's X axis turned the shortest
        /// way onto the plane's own Z. Origins and Z axes stay; a plane facing like the home gets
        /// exactly the home's axes, so the wrist does not turn along a flat path.
        /// </summary>
        public static void OrientPlanesForRobot(Plane homePosition, List<Plane> planeList, List<ToolPathPlaneModel> planeModels)
        {
            for (int i = 0; i < planeList.Count; i++)
                planeList[i] = AlignToReference(planeList[i].Origin, planeList[i].ZAxis, homePosition);

            foreach (var model in planeModels)
                model.ToolPathPlane = AlignToReference(model.ToolPathPlane.Origin, model.ToolPathPlane.ZAxis, homePosition);
        }

        /// <summary>
        /// Samples each model curve from its start every planeInterval along its length, and always
        /// at its end. Each plane's Z is the given normal and its X the curve direction where that
        /// is not along the normal. Every plane gets a model with the curve model's path type and
        /// tool ID. A sample on the previous plane's position is skipped, so curves that meet end
        /// to start do not repeat the shared point. A non-positive interval samples ends only.
        /// </summary>
        public static void GeneratePlanesFromToolPathModels(
            List<ToolPathCurveModel> curveModels,
            List<Plane> planeList,
            List<ToolPathPlaneModel> planeModels,
            Vector3d normal,
            double planeInterval)
        {
            Vector3d z = normal;
            z.Unitize();

            foreach (var model in curveModels)
            {
                Curve curve = model.ToolPathCurve;
                if (curve == null)
                    continue;

                double length = curve.GetLength();
                var parameters = new List<double>();
                if (planeInterval > 0)
                {
                    for (int i = 0; i * planeInterval < length - Tolerance; i++)
                    {
                        curve.LengthParameter(i * planeInterval, out double t);
                        parameters.Add(t);
                    }
                }
                else
                {
                    parameters.Add(curve.Domain.Min);
                }
                parameters.Add(curve.Domain.Max);

                foreach (double t in parameters)
                {
                    Point3d point = curve.PointAt(t);
                    if (planeList.Count > 0 && planeList[planeList.Count - 1].Origin.DistanceTo(point) <= Tolerance)
                        continue;

                    Vector3d x = curve.TangentAt(t);
                    x -= (x * z) * z;
                    Plane plane = x.Unitize()
                        ? new Plane(point, x, Vector3d.CrossProduct(z, x))
                        : new Plane(point, z);

                    planeList.Add(plane);
                    planeModels.Add(new ToolPathPlaneModel(plane, model.ToolPathType, model.ToolID));
                }
            }
        }

        /// <summary>
        /// Keeps the order of the passes and makes each start where the one before it ended: a
        /// closed curve gets its seam moved to its point nearest the previous end, an open curve is
        /// reversed when its end is the nearer. The first curve is left as it is.
        /// </summary>
        public static void OptimizeCurveStartPoints(List<Curve> curves)
        {
            for (int i = 1; i < curves.Count; i++)
            {
                Curve curve = curves[i];
                if (curve == null || curves[i - 1] == null)
                    continue;
                Point3d previousEnd = curves[i - 1].PointAtEnd;

                if (!curve.IsClosed)
                {
                    if (previousEnd.DistanceTo(curve.PointAtEnd) < previousEnd.DistanceTo(curve.PointAtStart))
                        curve.Reverse();
                    continue;
                }

                if (!curve.ClosestPoint(previousEnd, out double t))
                    continue;
                if (curve.PointAt(t).DistanceTo(curve.PointAtStart) <= Tolerance)
                    continue;

                // A closed curve split at one parameter inside its domain is one piece: the same
                // loop, now starting and ending at t.
                Curve[] pieces = curve.Split(new[] { t });
                if (pieces != null && pieces.Length == 1)
                    curves[i] = pieces[0];
            }
        }

        /// <summary>
        /// Links parallel passes into one back-and-forth path: each pass after the first is
        /// reversed in place when its end lies nearer the previous pass's end, and a straight
        /// connector joins the two. Returns the passes and connectors in path order, ready to be
        /// joined. The reversal is made on the caller's curves, so planes taken later from their
        /// start and end points follow the same zigzag.
        /// </summary>
        public static List<Curve> CreateZigzagSegments(List<Curve> isoCurves)
        {
            var segments = new List<Curve>();
            for (int i = 0; i < isoCurves.Count; i++)
            {
                Curve curve = isoCurves[i];
                if (i > 0)
                {
                    Point3d previousEnd = isoCurves[i - 1].PointAtEnd;
                    if (previousEnd.DistanceTo(curve.PointAtEnd) < previousEnd.DistanceTo(curve.PointAtStart))
                        curve.Reverse();
                    if (previousEnd.DistanceTo(curve.PointAtStart) > Tolerance)
                        segments.Add(new LineCurve(previousEnd, curve.PointAtStart));
                }
                segments.Add(curve);
            }
            return segments;
        }

        /// <summary>
        /// Where a move from the target plane reaches the home plane: along the target's Z axis,
        /// unless straightToHome is set or that axis leans more than 60° off the home normal; then
        /// straight along the home normal.
        /// </summary>
        private static Point3d PointOnHomePlane(Plane target, Plane home, bool straightToHome)
        {
            if (!straightToHome)
            {
                double axisCosine = target.ZAxis * home.ZAxis;
                if (axisCosine >= MinAxisToHomeCosine)
                {
                    double heightBelowHome = (home.Origin - target.Origin) * home.ZAxis;
                    return target.Origin + target.ZAxis * (heightBelowHome / axisCosine);
                }
            }
            return home.ClosestPoint(target.Origin);
        }

        /// <summary>
        /// A plane at origin with the given Z whose X is the reference's X turned by the shortest
        /// rotation that takes the reference Z onto Z (R = I + [c]x + [c]x^2 / (1 + d), with
        /// c = refZ x Z and d = refZ . Z). When Z is exactly opposite the reference Z that rotation
        /// is not defined, and the reference X, which then already lies in the plane, is kept.
        /// </summary>
        private static Plane AlignToReference(Point3d origin, Vector3d zAxis, Plane reference)
        {
            Vector3d z = zAxis;
            z.Unitize();
            Vector3d refX = reference.XAxis;
            Vector3d refZ = reference.ZAxis;

            Vector3d c = Vector3d.CrossProduct(refZ, z);
            double d = refZ * z;
            Vector3d x;
            if (1.0 + d > 1e-12)
            {
                Vector3d cx = Vector3d.CrossProduct(c, refX);
                x = refX + cx + Vector3d.CrossProduct(c, cx) * (1.0 / (1.0 + d));
            }
            else
            {
                x = refX - (refX * z) * z;
            }
            x.Unitize();
            return new Plane(origin, x, Vector3d.CrossProduct(z, x));
        }
    }
}
