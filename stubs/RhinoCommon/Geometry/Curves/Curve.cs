// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Curve, evaluation and measurement of curves made of
// line and circular-arc pieces (exact for them). Shape tests, editing and planar-region work are in the
// other Curve*.cs files of this folder.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public abstract partial class Curve : GeometryBase
    {
        internal Curve()
        {
        }

        /// <summary>The line / arc pieces of the curve, in order, each with the curve parameters it covers.</summary>
        internal abstract List<CurveSegment> GetSegments();

        /// <summary>The part of the curve between parameters t0 &lt; t1, of the same kind, keeping its parameters.</summary>
        internal abstract Curve TrimToInterval(double t0, double t1);

        /// <summary>Moves the start (or end) point of the curve to p; used to close small gaps when joining.</summary>
        internal abstract bool MoveEnd(bool atStart, Point3d p);

        public abstract Interval Domain { get; set; }

        public abstract Curve DuplicateCurve();

        /// <summary>Reverses the direction; the domain [a, b] becomes [-b, -a], as in Rhino.</summary>
        public abstract bool Reverse();

        public override GeometryBase Duplicate()
        {
            return DuplicateCurve();
        }

        public bool IsClosed
        {
            get
            {
                List<CurveSegment> segs = GetSegments();
                if (segs.Count == 0) return false;
                if (segs.Count == 1 && segs[0].IsArc) return segs[0].IsFullCircle;
                if (!PointsCoincide(segs[0].From, segs[segs.Count - 1].To)) return false;
                int lines = 0;
                foreach (CurveSegment s in segs)
                {
                    if (s.Length <= 0.0) continue;
                    if (s.IsArc) return true;
                    lines++;
                }
                // A closed line-only curve needs at least three sides (a polyline of four points).
                return lines >= 3;
            }
        }

        public Point3d PointAtStart
        {
            get
            {
                List<CurveSegment> segs = GetSegments();
                return segs.Count == 0 ? Point3d.Unset : segs[0].From;
            }
        }

        public Point3d PointAtEnd
        {
            get
            {
                List<CurveSegment> segs = GetSegments();
                return segs.Count == 0 ? Point3d.Unset : segs[segs.Count - 1].To;
            }
        }

        public Vector3d TangentAtStart => TangentAt(Domain.T0);

        public Vector3d TangentAtEnd
        {
            get
            {
                List<CurveSegment> segs = GetSegments();
                if (segs.Count == 0) return Vector3d.Unset;
                for (int i = segs.Count - 1; i >= 0; i--)
                {
                    if (segs[i].Length > 0.0) return segs[i].TangentAt(1.0);
                }
                return Vector3d.Zero;
            }
        }

        public Point3d PointAt(double t)
        {
            List<CurveSegment> segs = GetSegments();
            if (segs.Count == 0) return Point3d.Unset;
            CurveSegment s = segs[SegmentIndexAt(segs, t)];
            return s.PointAt(s.FractionAt(t));
        }

        /// <summary>Unit tangent at t (from the piece that starts at t when t is at a corner).</summary>
        public Vector3d TangentAt(double t)
        {
            List<CurveSegment> segs = GetSegments();
            if (segs.Count == 0) return Vector3d.Unset;
            int i = SegmentIndexAt(segs, t);
            if (segs[i].Length > 0.0) return segs[i].TangentAt(segs[i].FractionAt(t));
            for (int j = i + 1; j < segs.Count; j++)
            {
                if (segs[j].Length > 0.0) return segs[j].TangentAt(0.0);
            }
            for (int j = i - 1; j >= 0; j--)
            {
                if (segs[j].Length > 0.0) return segs[j].TangentAt(1.0);
            }
            return Vector3d.Zero;
        }

        public double GetLength()
        {
            return CurveSegment.TotalLength(GetSegments());
        }

        /// <summary>The parameter at arc length segmentLength from the start.</summary>
        public bool LengthParameter(double segmentLength, out double t)
        {
            t = RhinoMath.UnsetValue;
            List<CurveSegment> segs = GetSegments();
            double total = CurveSegment.TotalLength(segs);
            if (segs.Count == 0 || total <= 0.0) return false;
            double slack = 1e-8 * total;
            if (segmentLength < -slack || segmentLength > total + slack) return false;
            t = ParameterAtLength(segs, Math.Max(0.0, Math.Min(total, segmentLength)));
            return true;
        }

        /// <summary>The point at a normalized arc length (0 = start, 1 = end).</summary>
        public Point3d PointAtNormalizedLength(double length)
        {
            if (length < -1e-8 || length > 1.0 + 1e-8) return Point3d.Unset;
            List<CurveSegment> segs = GetSegments();
            double total = CurveSegment.TotalLength(segs);
            if (segs.Count == 0) return Point3d.Unset;
            double target = Math.Max(0.0, Math.Min(1.0, length)) * total;
            double t = ParameterAtLength(segs, target);
            CurveSegment s = segs[SegmentIndexAt(segs, t)];
            return s.PointAt(s.FractionAt(t));
        }

        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            t = RhinoMath.UnsetValue;
            List<CurveSegment> segs = GetSegments();
            if (segs.Count == 0 || !testPoint.IsValid) return false;
            double best = double.MaxValue;
            foreach (CurveSegment s in segs)
            {
                double f = s.ClosestFraction(testPoint);
                double d = testPoint.DistanceToSquared(s.PointAt(f));
                if (d < best)
                {
                    best = d;
                    t = s.ParameterAt(f);
                }
            }
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return BoxOf(GetSegments());
        }

        public override BoundingBox GetBoundingBox(Plane plane)
        {
            List<CurveSegment> segs = GetSegments();
            var local = new List<CurveSegment>(segs.Count);
            foreach (CurveSegment s in segs) local.Add(s.ToPlane(plane));
            return BoxOf(local);
        }

        // ---- helpers shared by the curve kinds ----

        internal static BoundingBox BoxOf(List<CurveSegment> segs)
        {
            if (segs.Count == 0) return BoundingBox.Empty;
            Point3d min = segs[0].From, max = segs[0].From;
            foreach (CurveSegment s in segs) s.AddToBox(ref min, ref max);
            return new BoundingBox(min, max);
        }

        /// <summary>Index of the piece holding parameter t; at a shared end the later piece.</summary>
        internal static int SegmentIndexAt(List<CurveSegment> segs, double t)
        {
            int index = -1;
            for (int i = 0; i < segs.Count; i++)
            {
                if (segs[i].T1 <= segs[i].T0) continue;
                index = i;
                if (t < segs[i].T1) break;
            }
            return index < 0 ? 0 : index;
        }

        internal static double ParameterAtLength(List<CurveSegment> segs, double length)
        {
            double acc = 0.0;
            for (int i = 0; i < segs.Count; i++)
            {
                double len = segs[i].Length;
                if (length <= acc + len || i == segs.Count - 1)
                {
                    double s = len > 0.0 ? (length - acc) / len : 0.0;
                    s = Math.Max(0.0, Math.Min(1.0, s));
                    return segs[i].ParameterAt(s);
                }
                acc += len;
            }
            return segs.Count > 0 ? segs[segs.Count - 1].T1 : RhinoMath.UnsetValue;
        }

        /// <summary>Points the same up to round-off (relative to their size).</summary>
        internal static bool PointsCoincide(Point3d a, Point3d b)
        {
            double scale = 1.0 + Math.Max(a.MaximumCoordinate, b.MaximumCoordinate);
            return a.DistanceTo(b) <= RhinoMath.ZeroTolerance * scale;
        }

        /// <summary>Maps the pieces linearly from parameter interval 'from' onto 'to'.</summary>
        internal static List<CurveSegment> Remap(List<CurveSegment> segs, Interval from, Interval to)
        {
            var result = new List<CurveSegment>(segs.Count);
            double len = from.T1 - from.T0;
            foreach (CurveSegment s in segs)
            {
                double a = len == 0.0 ? 0.0 : (s.T0 - from.T0) / len;
                double b = len == 0.0 ? 1.0 : (s.T1 - from.T0) / len;
                result.Add(s.WithParameters(to.T0 + a * (to.T1 - to.T0), to.T0 + b * (to.T1 - to.T0)));
            }
            return result;
        }

        /// <summary>A curve of the simplest kind for a chain of pieces (line, arc, polyline or polycurve).</summary>
        internal static Curve FromSegments(List<CurveSegment> segs)
        {
            if (segs.Count == 0) return null;
            if (segs.Count == 1)
            {
                CurveSegment s = segs[0];
                if (s.IsArc) return new ArcCurve(s);
                return new LineCurve(s.From, s.To, new Interval(s.T0, s.T1));
            }
            bool allLines = true;
            foreach (CurveSegment s in segs) allLines &= !s.IsArc;
            if (allLines)
            {
                var pts = new List<Point3d>(segs.Count + 1);
                var ts = new List<double>(segs.Count + 1);
                foreach (CurveSegment s in segs)
                {
                    pts.Add(s.From);
                    ts.Add(s.T0);
                }
                pts.Add(segs[segs.Count - 1].To);
                ts.Add(segs[segs.Count - 1].T1);
                return new PolylineCurve(pts, ts);
            }
            var poly = new PolyCurve();
            foreach (CurveSegment s in segs)
            {
                poly.AppendSegment(FromSegments(new List<CurveSegment> { s }), new Interval(s.T0, s.T1));
            }
            return poly;
        }
    }
}
