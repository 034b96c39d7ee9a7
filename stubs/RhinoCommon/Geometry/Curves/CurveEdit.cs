// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Curve splitting, joining and exploding.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract partial class Curve
    {
        /// <summary>
        /// Splits at the parameters inside the domain. Pieces keep the curve's parameters. A closed
        /// curve split at n parameters gives n pieces, the piece across the seam joined into one,
        /// unless a parameter is at the seam.
        /// </summary>
        public Curve[] Split(IEnumerable<double> t)
        {
            if (t == null) return null;
            Interval d = Domain;
            double eps = 1e-12 * (Math.Abs(d.T0) + Math.Abs(d.T1) + d.Length);
            var cuts = new List<double>();
            foreach (double x in t.OrderBy(x => x))
            {
                if (x <= d.T0 + eps || x >= d.T1 - eps) continue;
                if (cuts.Count > 0 && x - cuts[cuts.Count - 1] <= eps) continue;
                cuts.Add(x);
            }
            if (cuts.Count == 0) return null;

            bool closed = IsClosed;
            bool atSeam = t.Any(x => Math.Abs(x - d.T0) <= eps || Math.Abs(x - d.T1) <= eps);
            var pieces = new List<Curve>();
            if (!closed || atSeam)
            {
                var bounds = new List<double> { d.T0 };
                bounds.AddRange(cuts);
                bounds.Add(d.T1);
                for (int i = 0; i + 1 < bounds.Count; i++) pieces.Add(TrimToInterval(bounds[i], bounds[i + 1]));
                return pieces.ToArray();
            }

            for (int i = 0; i + 1 < cuts.Count; i++) pieces.Add(TrimToInterval(cuts[i], cuts[i + 1]));
            // The piece from the last cut over the seam to the first cut.
            List<CurveSegment> wrap = TrimToInterval(cuts[cuts.Count - 1], d.T1).GetSegments();
            double shift = d.Length;
            foreach (CurveSegment s in TrimToInterval(d.T0, cuts[0]).GetSegments())
            {
                CurveSegment moved = s.WithParameters(s.T0 + shift, s.T1 + shift);
                CurveSegment last = wrap[wrap.Count - 1];
                if (moved.IsArc && last.IsArc && moved.Center == last.Center && moved.XAxis == last.XAxis
                    && moved.YAxis == last.YAxis && moved.Radius == last.Radius
                    && Math.Abs(moved.A0 + 2.0 * Math.PI - last.A1) <= 1e-12)
                {
                    wrap[wrap.Count - 1] = CurveSegment.Arc(last.Center, last.XAxis, last.YAxis, last.Radius, last.A0,
                        moved.A1 + 2.0 * Math.PI, last.T0, moved.T1);
                }
                else
                {
                    wrap.Add(moved);
                }
            }
            pieces.Add(FromSegments(wrap));
            return pieces.ToArray();
        }

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves)
        {
            return JoinCurves(inputCurves, 0.0);
        }

        /// <summary>
        /// Joins curves end to end where their ends are within joinTolerance, reversing pieces as needed
        /// and closing the small gaps. Chains of several curves become polycurves.
        /// </summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance)
        {
            if (inputCurves == null) return null;
            double tol = Math.Max(joinTolerance, RhinoMath.ZeroTolerance);
            var pool = inputCurves.Where(c => c != null && c.GetSegments().Count > 0).Select(c => c.DuplicateCurve()).ToList();
            var used = new bool[pool.Count];
            var results = new List<Curve>();
            for (int i = 0; i < pool.Count; i++)
            {
                if (used[i]) continue;
                used[i] = true;
                var chain = new LinkedList<Curve>();
                chain.AddLast(pool[i]);
                bool closed = pool[i].IsClosed;
                if (!closed) closed = Extend(chain, pool, used, tol, true);
                if (!closed) Extend(chain, pool, used, tol, false);
                if (chain.Count == 1)
                {
                    results.Add(chain.First.Value);
                    continue;
                }
                var poly = new PolyCurve();
                double start = chain.First.Value.Domain.T0;
                foreach (Curve c in chain)
                {
                    double length = c.Domain.Length;
                    poly.AppendSegment(c, new Interval(start, start + length));
                    start += length;
                }
                poly.RemoveNesting();
                results.Add(poly);
            }
            return results.ToArray();
        }

        /// <summary>Grows the chain at its end (or start) with the nearest fitting curves; true when it closes.</summary>
        private static bool Extend(LinkedList<Curve> chain, List<Curve> pool, bool[] used, double tol, bool atEnd)
        {
            while (true)
            {
                Point3d chainStart = chain.First.Value.PointAtStart, chainEnd = chain.Last.Value.PointAtEnd;
                if (chain.Count > 1 && chainStart.DistanceTo(chainEnd) <= tol)
                {
                    if (chainStart != chainEnd) chain.Last.Value.MoveEnd(false, chainStart);
                    return true;
                }
                Point3d target = atEnd ? chainEnd : chainStart;
                int best = -1;
                bool flip = false;
                double bestDist = double.MaxValue;
                for (int j = 0; j < pool.Count; j++)
                {
                    if (used[j] || pool[j].IsClosed) continue;
                    double ds = pool[j].PointAtStart.DistanceTo(target), de = pool[j].PointAtEnd.DistanceTo(target);
                    // At the chain's end the next curve should start there; at its start the previous one should end there.
                    double keep = atEnd ? ds : de, turn = atEnd ? de : ds;
                    if (keep <= tol && keep < bestDist)
                    {
                        best = j;
                        flip = false;
                        bestDist = keep;
                    }
                    if (turn <= tol && turn < bestDist)
                    {
                        best = j;
                        flip = true;
                        bestDist = turn;
                    }
                }
                if (best < 0) return false;
                used[best] = true;
                Curve next = pool[best];
                if (flip) next.Reverse();
                if (atEnd)
                {
                    if (next.PointAtStart != target) next.MoveEnd(true, target);
                    chain.AddLast(next);
                }
                else
                {
                    if (next.PointAtEnd != target) next.MoveEnd(false, target);
                    chain.AddFirst(next);
                }
            }
        }

        /// <summary>The line and arc pieces of the curve, as LineCurves and ArcCurves.</summary>
        public Curve[] DuplicateSegments()
        {
            var result = new List<Curve>();
            foreach (CurveSegment s in NonDegenerate(GetSegments()))
            {
                result.Add(FromSegments(new List<CurveSegment> { s }));
            }
            return result.ToArray();
        }

        /// <summary>
        /// The curve as a polycurve of lines and arcs. The pieces are already lines and arcs, so the
        /// result is exact; pieces longer than maximumLength (when it is positive) are cut into equal parts.
        /// </summary>
        public PolyCurve ToArcsAndLines(double tolerance, double angleTolerance, double minimumLength, double maximumLength)
        {
            List<CurveSegment> segs = NonDegenerate(GetSegments());
            if (segs.Count == 0) return null;
            var poly = new PolyCurve();
            foreach (CurveSegment s in segs)
            {
                int parts = maximumLength > 0.0 ? Math.Max(1, (int)Math.Ceiling(s.Length / maximumLength - 1e-9)) : 1;
                for (int k = 0; k < parts; k++)
                {
                    double f0 = k / (double)parts, f1 = (k + 1) / (double)parts;
                    CurveSegment piece = parts == 1 ? s : s.Sub(f0, f1, s.ParameterAt(f0), s.ParameterAt(f1));
                    poly.AppendSegment(FromSegments(new List<CurveSegment> { piece }), new Interval(piece.T0, piece.T1));
                }
            }
            return poly;
        }
    }
}
