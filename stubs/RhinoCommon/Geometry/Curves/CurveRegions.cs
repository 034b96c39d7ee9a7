// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Curve work on planar regions: orientation, point
// containment, offset (sharp corners) and boolean union / difference / intersection of closed planar curves.
// Exact where simple; otherwise the Clipper2 package does the polygon work and the results are polylines.
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using Rhino.Geometry.Intersect;

namespace Rhino.Geometry
{
    public abstract partial class Curve
    {
        /// <summary>Direction of a closed curve seen from the plane's normal (by its signed area).</summary>
        public CurveOrientation ClosedCurveOrientation(Plane plane)
        {
            if (!IsClosed) return CurveOrientation.Undefined;
            List<CurveSegment> segs = NonDegenerate(GetSegments());
            double size = BoxOf(segs).Diagonal.Length;
            double signedArea = VectorArea(segs) * plane.ZAxis;
            if (Math.Abs(signedArea) <= 1e-14 * size * size) return CurveOrientation.Undefined;
            return signedArea > 0.0 ? CurveOrientation.CounterClockwise : CurveOrientation.Clockwise;
        }

        /// <summary>Where a point lies (projected onto the plane) relative to the region of a closed curve.</summary>
        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!IsClosed || !testPoint.IsValid) return PointContainment.Unset;
            double tol = Math.Max(tolerance, RhinoMath.ZeroTolerance);
            List<CurveSegment> flat = FlatSegments(NonDegenerate(GetSegments()), plane, tol, true, out double _, out double _);
            Point3d q = CurveSegment.ToPlane(plane, testPoint);
            q = new Point3d(q.X, q.Y, 0.0);
            foreach (CurveSegment s in flat)
            {
                if (s.PointAt(s.ClosestFraction(q)).DistanceTo(q) <= tol) return PointContainment.Coincident;
            }
            return Math.Abs(WindingNumber(flat, q)) >= 1 ? PointContainment.Inside : PointContainment.Outside;
        }

        /// <summary>
        /// Offsets a curve lying in (a plane parallel to) the given plane. A positive distance offsets to
        /// the right of the direction of travel seen from the plane's normal, so a counter-clockwise
        /// closed curve grows and a clockwise one shrinks. Corners are sharp (the offset pieces are
        /// extended to meet). Returns null when the offset collapses or the curve is not in the plane.
        /// </summary>
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            // cornerStyle is never read, so corners always come out sharp, whereas Rhino rounds,
            // smooths or chamfers them when that style is asked for.
            double tol = Math.Max(tolerance, RhinoMath.ZeroTolerance);
            List<CurveSegment> segs = NonDegenerate(GetSegments());
            if (segs.Count == 0) return null;
            List<CurveSegment> flat = FlatSegments(segs, plane, tol, false, out double zMin, out double zMax);
            if (flat == null || zMax - zMin > tol) return null;
            double z = 0.5 * (zMin + zMax);
            bool closed = IsClosed;
            if (distance == 0.0) return new[] { DuplicateCurve() };

            List<CurveSegment> exact = OffsetExact(flat, distance, closed, tol);
            if (exact != null)
            {
                return new[] { FromSegments(Lift(exact, plane, z)) };
            }
            // An open curve gives null here whenever the exact line-and-arc offset fails, because
            // the Clipper fallback below works on closed rings only; Rhino still returns offsets
            // for open curves in such cases.
            if (!closed) return null;

            List<List<Point3d>> rings = ClipperOffset(flat, distance, tol);
            if (rings == null || rings.Count == 0) return null;
            // Curves from this fallback are PolylineCurves, with arcs cut into chords within tol,
            // whereas Rhino keeps arcs or smooth curves in its offsets.
            return rings.Select(r => (Curve)RingCurve(r, plane, z)).ToArray();
        }

        public static Curve[] CreateBooleanUnion(IEnumerable<Curve> curves, double tolerance)
        {
            List<Curve> list = curves?.Where(c => c != null).ToList();
            if (list == null || list.Count == 0) return null;
            return BooleanRegions(list, new List<Curve>(), ClipType.Union, tolerance);
        }

        public static Curve[] CreateBooleanIntersection(Curve curveA, Curve curveB, double tolerance)
        {
            if (curveA == null || curveB == null) return null;
            return BooleanRegions(new List<Curve> { curveA }, new List<Curve> { curveB }, ClipType.Intersection, tolerance);
        }

        public static Curve[] CreateBooleanDifference(Curve curveA, IEnumerable<Curve> subtractors, double tolerance)
        {
            if (curveA == null) return null;
            List<Curve> subs = subtractors?.Where(c => c != null).ToList() ?? new List<Curve>();
            return BooleanRegions(new List<Curve> { curveA }, subs, ClipType.Difference, tolerance);
        }

        // ---- flattening into plane coordinates ----

        /// <summary>
        /// The pieces in plane coordinates with z dropped. Arcs not parallel to the plane are
        /// replaced by fine polylines when approximateTilted, else the result is null. zMin/zMax give
        /// the heights the pieces had above the plane.
        /// </summary>
        internal static List<CurveSegment> FlatSegments(List<CurveSegment> segs, Plane plane, double tol, bool approximateTilted,
            out double zMin, out double zMax)
        {
            zMin = double.MaxValue;
            zMax = double.MinValue;
            var flat = new List<CurveSegment>(segs.Count);
            foreach (CurveSegment world in segs)
            {
                CurveSegment s = world.ToPlane(plane);
                if (!s.IsArc)
                {
                    zMin = Math.Min(zMin, Math.Min(s.From.Z, s.To.Z));
                    zMax = Math.Max(zMax, Math.Max(s.From.Z, s.To.Z));
                    flat.Add(CurveSegment.Line(Flat(s.From), Flat(s.To), s.T0, s.T1));
                    continue;
                }
                Vector3d n = s.Normal;
                if (Vector3d.CrossProduct(n, Vector3d.ZAxis).Length * s.Radius <= tol)
                {
                    zMin = Math.Min(zMin, s.Center.Z);
                    zMax = Math.Max(zMax, s.Center.Z);
                    var x = new Vector3d(s.XAxis.X, s.XAxis.Y, 0.0);
                    var y = new Vector3d(s.YAxis.X, s.YAxis.Y, 0.0);
                    x.Unitize();
                    y.Unitize();
                    flat.Add(CurveSegment.Arc(Flat(s.Center), x, y, s.Radius, s.A0, s.A1, s.T0, s.T1));
                    continue;
                }
                if (!approximateTilted) return null;
                int count = ArcDivisions(s, 0.25 * tol);
                for (int k = 0; k < count; k++)
                {
                    Point3d a = s.PointAt(k / (double)count), b = s.PointAt((k + 1) / (double)count);
                    zMin = Math.Min(zMin, a.Z);
                    zMax = Math.Max(zMax, a.Z);
                    flat.Add(CurveSegment.Line(Flat(a), Flat(b), s.ParameterAt(k / (double)count), s.ParameterAt((k + 1) / (double)count)));
                }
            }
            return flat;
        }

        private static Point3d Flat(Point3d p)
        {
            return new Point3d(p.X, p.Y, 0.0);
        }

        /// <summary>Flat pieces back to world coordinates at height z above the plane.</summary>
        private static List<CurveSegment> Lift(List<CurveSegment> flat, Plane plane, double z)
        {
            var result = new List<CurveSegment>(flat.Count);
            var up = new Vector3d(0.0, 0.0, z);
            foreach (CurveSegment s in flat)
            {
                CurveSegment raised = s.IsArc
                    ? CurveSegment.Arc(s.Center + up, s.XAxis, s.YAxis, s.Radius, s.A0, s.A1, s.T0, s.T1)
                    : CurveSegment.Line(s.From + up, s.To + up, s.T0, s.T1);
                result.Add(raised.FromPlane(plane));
            }
            return result;
        }

        /// <summary>A closed polyline curve through flat ring points, at height z above the plane.</summary>
        private static PolylineCurve RingCurve(List<Point3d> ring, Plane plane, double z)
        {
            var pts = ring.Select(p => CurveSegment.FromPlane(plane, new Point3d(p.X, p.Y, z))).ToList();
            pts.Add(pts[0]);
            return new PolylineCurve(pts);
        }

        /// <summary>Number of chords that keep an arc within the given distance.</summary>
        private static int ArcDivisions(CurveSegment arc, double chordError)
        {
            double ratio = Math.Min(1.0, chordError / arc.Radius);
            double step = 2.0 * Math.Acos(1.0 - ratio);
            return Math.Max(2, (int)Math.Ceiling(arc.Sweep / Math.Max(step, 1e-4)));
        }

        /// <summary>Winding number of flat closed pieces about q.</summary>
        private static int WindingNumber(List<CurveSegment> flat, Point3d q)
        {
            double total = 0.0;
            foreach (CurveSegment s in flat)
            {
                Vector3d a = s.From - q, b = s.To - q;
                double swept = Math.Atan2(a.X * b.Y - a.Y * b.X, a.X * b.X + a.Y * b.Y);
                if (s.IsArc && q.DistanceTo(s.Center) < s.Radius)
                {
                    // The arc sweeps a full turn more than its chord when q lies between them.
                    Vector3d chord = s.To - s.From;
                    Vector3d toMid = s.PointAt(0.5) - s.From;
                    Vector3d toQ = q - s.From;
                    double sideMid = chord.X * toMid.Y - chord.Y * toMid.X;
                    double sideQ = chord.X * toQ.Y - chord.Y * toQ.X;
                    if (s.IsFullCircle || sideMid * sideQ > 0.0)
                    {
                        swept += 2.0 * Math.PI * Math.Sign(s.Normal.Z);
                    }
                }
                total += swept;
            }
            return (int)Math.Round(total / (2.0 * Math.PI));
        }

        private static double SignedArea(List<CurveSegment> flat)
        {
            return VectorArea(flat).Z;
        }

        // ---- exact offset ----

        /// <summary>
        /// Offsets flat pieces exactly: lines move sideways, arcs change radius, and neighbouring
        /// pieces are extended or cut back to meet. Pieces that vanish are dropped and their
        /// neighbours made to meet. Null when the result isn't a clean offset (then Clipper decides).
        /// </summary>
        private static List<CurveSegment> OffsetExact(List<CurveSegment> flat, double distance, bool closed, double tol)
        {
            double scale = 1.0 + BoxOf(flat).Diagonal.Length;
            double eps = 1e-9 * scale;
            var alive = Enumerable.Range(0, flat.Count).ToList();
            List<CurveSegment> result = null;
            for (int pass = 0; pass <= flat.Count && alive.Count > 0; pass++)
            {
                int m = alive.Count;
                if (closed && m == 1 && !flat[alive[0]].IsFullCircle) return null;
                // corners[k] is where piece k ends and piece k+1 starts.
                var corners = new Point3d[m];
                int cornerCount = closed ? m : m - 1;
                for (int k = 0; k < cornerCount; k++)
                {
                    int i = alive[k], j = alive[(k + 1) % m];
                    bool adjacent = j == (i + 1) % flat.Count;
                    if (!Meet(flat[i], flat[j], distance, adjacent, out corners[k])) return null;
                }
                var pieces = new List<CurveSegment>(m);
                var collapsed = new List<int>();
                for (int k = 0; k < m; k++)
                {
                    CurveSegment s = flat[alive[k]];
                    Point3d start = closed ? corners[(k + m - 1) % m] : (k == 0 ? OffsetPoint(s, 0.0, distance) : corners[k - 1]);
                    Point3d end = closed || k < m - 1 ? corners[k] : OffsetPoint(s, 1.0, distance);
                    CurveSegment piece = OffsetPiece(s, start, end, distance, closed && m == 1, eps);
                    if (piece == null) collapsed.Add(k);
                    else pieces.Add(piece);
                }
                if (collapsed.Count == 0)
                {
                    result = pieces;
                    break;
                }
                for (int c = collapsed.Count - 1; c >= 0; c--) alive.RemoveAt(collapsed[c]);
            }
            if (result == null || result.Count == 0) return null;
            if (!closed) return result;

            // A clean closed offset: same turning sense, no self-crossings, nowhere nearer the curve than |distance|.
            double before = SignedArea(flat), after = SignedArea(result);
            if (Math.Sign(before) != Math.Sign(after) || Math.Abs(after) <= eps * scale) return null;
            if (SelfIntersects(result, eps)) return null;
            double slack = Math.Max(tol, eps);
            foreach (CurveSegment p in result)
            {
                for (int k = 0; k <= 4; k++)
                {
                    Point3d x = p.PointAt(k / 4.0);
                    foreach (CurveSegment s in flat)
                    {
                        if (s.PointAt(s.ClosestFraction(x)).DistanceTo(x) < Math.Abs(distance) - slack) return null;
                    }
                }
            }
            return result;
        }

        /// <summary>Offset of the point at fraction f of a piece, to its right by distance.</summary>
        private static Point3d OffsetPoint(CurveSegment s, double f, double distance)
        {
            Vector3d t = s.TangentAt(f);
            return s.PointAt(f) + distance * new Vector3d(t.Y, -t.X, 0.0);
        }

        /// <summary>The offset geometry of piece s between the given corner points; null when it vanished.</summary>
        private static CurveSegment OffsetPiece(CurveSegment s, Point3d start, Point3d end, double distance, bool fullCircle, double eps)
        {
            if (!s.IsArc)
            {
                Vector3d u = s.To - s.From;
                if ((end - start) * u <= eps * u.Length) return null;
                return CurveSegment.Line(start, end, s.T0, s.T1);
            }
            double radius = OffsetRadius(s, distance);
            if (radius <= eps) return null;
            if (fullCircle) return CurveSegment.Arc(s.Center, s.XAxis, s.YAxis, radius, s.A0, s.A1, s.T0, s.T1);
            double a0 = Math.Atan2((start - s.Center) * s.YAxis, (start - s.Center) * s.XAxis);
            double a1 = CurveSegment.NormalizeAngle(Math.Atan2((end - s.Center) * s.YAxis, (end - s.Center) * s.XAxis), a0);
            double sweep = a1 - a0;
            if (sweep <= 1e-12 || sweep > s.Sweep + Math.PI) return null;
            return CurveSegment.Arc(s.Center, s.XAxis, s.YAxis, radius, a0, a1, s.T0, s.T1);
        }

        /// <summary>Radius of an arc's offset: the right side of a counter-clockwise arc is outside.</summary>
        private static double OffsetRadius(CurveSegment arc, double distance)
        {
            return arc.Normal.Z > 0.0 ? arc.Radius + distance : arc.Radius - distance;
        }

        /// <summary>Where the offsets of piece a (ending) and piece b (starting) meet, extended as needed.</summary>
        private static bool Meet(CurveSegment a, CurveSegment b, double distance, bool adjacent, out Point3d corner)
        {
            Point3d endA = OffsetPoint(a, 1.0, distance), startB = OffsetPoint(b, 0.0, distance);
            Point3d reference = endA + 0.5 * (startB - endA);
            corner = reference;
            Vector3d ta = a.TangentAt(1.0), tb = b.TangentAt(0.0);
            double cross = ta.X * tb.Y - ta.Y * tb.X;
            if (adjacent && Math.Abs(cross) <= 1e-9 && ta * tb > 0.0) return true;

            var candidates = new List<Point3d>();
            if (!a.IsArc && !b.IsArc)
            {
                if (Math.Abs(cross) <= 1e-12)
                {
                    // Parallel: they meet only when the offsets lie on one line.
                    return Math.Abs((startB - endA).X * ta.Y - (startB - endA).Y * ta.X) <= 1e-9 * (1.0 + endA.DistanceTo(startB));
                }
                Vector3d w = startB - endA;
                double s = (w.X * tb.Y - w.Y * tb.X) / cross;
                corner = endA + s * ta;
                return true;
            }
            if (a.IsArc && b.IsArc)
            {
                CircleCircle(a.Center, OffsetRadius(a, distance), b.Center, OffsetRadius(b, distance), candidates);
            }
            else
            {
                CurveSegment arc = a.IsArc ? a : b;
                Point3d onLine = a.IsArc ? startB : endA;
                Vector3d dir = a.IsArc ? tb : ta;
                LineCircle(onLine, dir, arc.Center, OffsetRadius(arc, distance), candidates);
            }
            if (candidates.Count == 0) return false;
            corner = candidates.OrderBy(p => p.DistanceTo(reference)).First();
            return true;
        }

        private static void LineCircle(Point3d p, Vector3d dir, Point3d center, double radius, List<Point3d> result)
        {
            if (radius <= 0.0) return;
            Vector3d w = p - center;
            double b = w.X * dir.X + w.Y * dir.Y;
            double c = w.X * w.X + w.Y * w.Y - radius * radius;
            double disc = b * b - c;
            if (disc < -1e-12 * radius * radius) return;
            double root = Math.Sqrt(Math.Max(0.0, disc));
            result.Add(p + (-b - root) * dir);
            result.Add(p + (-b + root) * dir);
        }

        private static void CircleCircle(Point3d c0, double r0, Point3d c1, double r1, List<Point3d> result)
        {
            if (r0 <= 0.0 || r1 <= 0.0) return;
            Vector3d d = c1 - c0;
            double dist = Math.Sqrt(d.X * d.X + d.Y * d.Y);
            if (dist <= 1e-12 * (r0 + r1)) return;
            double x = (dist * dist + r0 * r0 - r1 * r1) / (2.0 * dist);
            double h2 = r0 * r0 - x * x;
            if (h2 < -1e-12 * r0 * r0) return;
            double h = Math.Sqrt(Math.Max(0.0, h2));
            double ux = d.X / dist, uy = d.Y / dist;
            result.Add(new Point3d(c0.X + x * ux - h * uy, c0.Y + x * uy + h * ux, 0.0));
            result.Add(new Point3d(c0.X + x * ux + h * uy, c0.Y + x * uy - h * ux, 0.0));
        }

        /// <summary>True when pieces of a closed chain cross or touch other than at their shared corners.</summary>
        private static bool SelfIntersects(List<CurveSegment> ring, double eps)
        {
            int n = ring.Count;
            var boxes = ring.Select(s => BoxOf(new List<CurveSegment> { s })).ToList();
            for (int i = 0; i < n; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    BoundingBox a = boxes[i], b = boxes[j];
                    if (a.Min.X > b.Max.X + eps || b.Min.X > a.Max.X + eps || a.Min.Y > b.Max.Y + eps || b.Min.Y > a.Max.Y + eps) continue;
                    bool next = j == i + 1, wrap = i == 0 && j == n - 1;
                    foreach (SegmentHit hit in SegmentIntersector.Intersect(ring[i], ring[j], eps))
                    {
                        Point3d p = ring[i].PointAt(hit.A);
                        if (next && p.DistanceTo(ring[j].From) <= 100.0 * eps && !hit.IsOverlap) continue;
                        if (wrap && p.DistanceTo(ring[i].From) <= 100.0 * eps && !hit.IsOverlap) continue;
                        return true;
                    }
                }
            }
            return false;
        }

        // ---- Clipper2 bridge ----

        private static int Digits(double tol)
        {
            return Math.Max(0, Math.Min(8, (int)Math.Ceiling(-Math.Log10(tol)) + 2));
        }

        /// <summary>Flat closed pieces as a polygon (arcs divided within tol), without repeating the first point.</summary>
        private static PathD Polygon(List<CurveSegment> flat, double tol)
        {
            var path = new PathD();
            foreach (CurveSegment s in flat)
            {
                int count = s.IsArc ? ArcDivisions(s, tol) : 1;
                for (int k = 0; k < count; k++)
                {
                    Point3d p = s.PointAt(k / (double)count);
                    path.Add(new PointD(p.X, p.Y));
                }
            }
            return path;
        }

        private static List<List<Point3d>> ToRings(PathsD paths, bool reverse)
        {
            var rings = new List<List<Point3d>>();
            foreach (PathD path in paths)
            {
                if (path.Count < 3) continue;
                var ring = path.Select(p => new Point3d(p.x, p.y, 0.0)).ToList();
                if (reverse) ring.Reverse();
                rings.Add(ring);
            }
            return rings;
        }

        private static List<List<Point3d>> ClipperOffset(List<CurveSegment> flat, double distance, double tol)
        {
            PathD path = Polygon(flat, tol);
            double area = Clipper.Area(path);
            if (area == 0.0) return null;
            bool clockwise = area < 0.0;
            if (clockwise) path.Reverse();
            // Right of travel is outside for a counter-clockwise ring.
            double delta = clockwise ? -distance : distance;
            PathsD result = Clipper.InflatePaths(new PathsD { path }, delta, JoinType.Miter, EndType.Polygon, 100.0, Digits(tol));
            List<List<Point3d>> rings = ToRings(result, clockwise);

            // Start each ring at the point nearest to where the original start point moved.
            Point3d start = OffsetPoint(flat[0], 0.0, distance);
            foreach (List<Point3d> ring in rings)
            {
                int best = 0;
                for (int i = 1; i < ring.Count; i++)
                {
                    if (ring[i].DistanceTo(start) < ring[best].DistanceTo(start)) best = i;
                }
                List<Point3d> turned = ring.Skip(best).Concat(ring.Take(best)).ToList();
                ring.Clear();
                ring.AddRange(turned);
            }
            return rings;
        }

        // ---- booleans ----

        private static Curve[] BooleanRegions(List<Curve> subjects, List<Curve> clips, ClipType type, double tolerance)
        {
            double tol = Math.Max(tolerance, RhinoMath.ZeroTolerance);
            var all = subjects.Concat(clips).ToList();
            if (all.Any(c => !c.IsClosed)) return null;
            if (!subjects[0].TryGetPlane(out Plane plane, tol)) return null;

            var flats = new List<List<CurveSegment>>();
            double zMin = double.MaxValue, zMax = double.MinValue;
            foreach (Curve c in all)
            {
                List<CurveSegment> flat = FlatSegments(NonDegenerate(c.GetSegments()), plane, tol, false, out double lo, out double hi);
                if (flat == null) return null;
                zMin = Math.Min(zMin, lo);
                zMax = Math.Max(zMax, hi);
                flats.Add(flat);
            }
            if (zMax - zMin > tol) return null;
            double z = 0.5 * (zMin + zMax);

            if (!AnyCrossing(flats, tol))
            {
                return BooleanNested(all, flats, subjects.Count, type);
            }

            var subjectPaths = new PathsD();
            var clipPaths = new PathsD();
            for (int i = 0; i < flats.Count; i++)
            {
                PathD path = Polygon(flats[i], tol);
                if (Clipper.Area(path) < 0.0) path.Reverse();
                (i < subjects.Count ? subjectPaths : clipPaths).Add(path);
            }
            var clipper = new ClipperD(Digits(tol));
            clipper.AddSubject(subjectPaths);
            if (clipPaths.Count > 0) clipper.AddClip(clipPaths);
            var result = new PathsD();
            clipper.Execute(type, FillRule.NonZero, result);

            if (all.Count == 2)
            {
                // Two crossing curves: the exact answer is kept when it agrees with the polygon one.
                Curve[] exact = BooleanCrossing(all[0], all[1], type, plane, tol);
                if (exact != null && exact.Length == result.Count)
                {
                    double area = exact.Sum(c => VectorArea(NonDegenerate(c.GetSegments())) * plane.ZAxis);
                    double slack = 2.0 * tol * (all[0].GetLength() + all[1].GetLength()) + 1e-9;
                    if (Math.Abs(area - Clipper.Area(result)) <= slack) return exact;
                }
            }
            // Apart from the exact two-curve answer above, boolean results are PolylineCurves with
            // arcs cut into chords within tol, unlike Rhino, which keeps the lines and arcs of the
            // input boundaries.
            return ToRings(result, false).Select(r => (Curve)RingCurve(r, plane, z)).ToArray();
        }

        /// <summary>
        /// Boolean of two closed curves that cross: both are split where they meet and the pieces on the
        /// wanted side of the other curve are joined. Null when the curves overlap or a piece can't be placed.
        /// </summary>
        private static Curve[] BooleanCrossing(Curve first, Curve second, ClipType type, Plane plane, double tol)
        {
            Curve a = first.DuplicateCurve(), b = second.DuplicateCurve();
            foreach (Curve c in new[] { a, b })
            {
                CurveOrientation orientation = c.ClosedCurveOrientation(plane);
                if (orientation == CurveOrientation.Undefined) return null;
                if (orientation == CurveOrientation.Clockwise) c.Reverse();
            }
            var events = Intersection.CurveCurve(a, b, tol, tol);
            if (events == null || events.Count < 2 || events.Any(e => e.IsOverlap)) return null;
            Curve[] piecesA = a.Split(events.Select(e => e.ParameterA));
            Curve[] piecesB = b.Split(events.Select(e => e.ParameterB));
            if (piecesA == null || piecesB == null) return null;

            var keep = new List<Curve>();
            foreach (Curve piece in piecesA)
            {
                if (piece.GetLength() <= tol) continue;
                PointContainment side = b.Contains(piece.PointAtNormalizedLength(0.5), plane, tol);
                if (side != PointContainment.Inside && side != PointContainment.Outside) return null;
                if ((side == PointContainment.Inside) == (type == ClipType.Intersection)) keep.Add(piece);
            }
            foreach (Curve piece in piecesB)
            {
                if (piece.GetLength() <= tol) continue;
                PointContainment side = a.Contains(piece.PointAtNormalizedLength(0.5), plane, tol);
                if (side != PointContainment.Inside && side != PointContainment.Outside) return null;
                if ((side == PointContainment.Inside) == (type == ClipType.Union)) continue;
                if (type == ClipType.Difference) piece.Reverse();
                keep.Add(piece);
            }
            Curve[] joined = JoinCurves(keep, tol);
            return joined.Length > 0 && joined.All(c => c.IsClosed) ? joined : null;
        }

        private static bool AnyCrossing(List<List<CurveSegment>> flats, double tol)
        {
            for (int i = 0; i < flats.Count; i++)
            {
                BoundingBox boxI = BoxOf(flats[i]);
                for (int j = i + 1; j < flats.Count; j++)
                {
                    BoundingBox boxJ = BoxOf(flats[j]);
                    if (boxI.Min.X > boxJ.Max.X + tol || boxJ.Min.X > boxI.Max.X + tol
                        || boxI.Min.Y > boxJ.Max.Y + tol || boxJ.Min.Y > boxI.Max.Y + tol) continue;
                    foreach (CurveSegment a in flats[i])
                    {
                        foreach (CurveSegment b in flats[j])
                        {
                            if (SegmentIntersector.Intersect(a, b, tol).Count > 0) return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>Booleans of regions whose boundaries don't meet: each lies inside another or apart from it.</summary>
        private static Curve[] BooleanNested(List<Curve> all, List<List<CurveSegment>> flats, int subjectCount, ClipType type)
        {
            // inside[i, j]: curve i lies inside curve j.
            int n = all.Count;
            var inside = new bool[n, n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    inside[i, j] = i != j && Math.Abs(WindingNumber(flats[j], flats[i][0].From)) >= 1;
                }
            }
            var result = new List<Curve>();
            switch (type)
            {
                case ClipType.Union:
                    for (int i = 0; i < n; i++)
                    {
                        bool covered = false;
                        for (int j = 0; j < n; j++) covered |= inside[i, j];
                        if (!covered) result.Add(all[i].DuplicateCurve());
                    }
                    break;
                case ClipType.Intersection:
                    if (inside[0, 1]) result.Add(all[0].DuplicateCurve());
                    else if (inside[1, 0]) result.Add(all[1].DuplicateCurve());
                    break;
                default:
                    for (int j = 1; j < n; j++)
                    {
                        if (inside[0, j]) return new Curve[0];
                    }
                    result.Add(all[0].DuplicateCurve());
                    for (int j = 1; j < n; j++)
                    {
                        if (!inside[j, 0]) continue;
                        bool nested = false;
                        for (int k = 1; k < n; k++) nested |= k != j && inside[j, k];
                        if (!nested) result.Add(all[j].DuplicateCurve());
                    }
                    break;
            }
            return result.ToArray();
        }
    }
}
