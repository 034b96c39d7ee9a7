// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.PolyCurve, a chain of curves; segment i covers its own
// part of the domain, which by default is the concatenation of the segments' domains.
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public class PolyCurve : Curve
    {
        private readonly List<Curve> _segments = new List<Curve>();
        private readonly List<double> _t = new List<double>();

        public PolyCurve()
        {
        }

        public int SegmentCount => _segments.Count;

        public Curve SegmentCurve(int index)
        {
            return index >= 0 && index < _segments.Count ? _segments[index] : null;
        }

        /// <summary>Replaces nested polycurves by their segments; true when there were any.</summary>
        public bool RemoveNesting()
        {
            bool nested = false;
            var segments = new List<Curve>();
            var t = new List<double>();
            for (int i = 0; i < _segments.Count; i++)
            {
                if (t.Count == 0) t.Add(_t[i]);
                if (_segments[i] is PolyCurve inner)
                {
                    nested = true;
                    inner.RemoveNesting();
                    Interval d = inner.Domain;
                    for (int j = 0; j < inner._segments.Count; j++)
                    {
                        segments.Add(inner._segments[j]);
                        double f = (inner._t[j + 1] - d.T0) / d.Length;
                        t.Add(j == inner._segments.Count - 1 ? _t[i + 1] : _t[i] + f * (_t[i + 1] - _t[i]));
                    }
                }
                else
                {
                    segments.Add(_segments[i]);
                    t.Add(_t[i + 1]);
                }
            }
            _segments.Clear();
            _segments.AddRange(segments);
            _t.Clear();
            _t.AddRange(t);
            return nested;
        }

        public override Interval Domain
        {
            get => _t.Count == 0 ? Interval.Unset : new Interval(_t[0], _t[_t.Count - 1]);
            set
            {
                if (_t.Count < 2 || !(value.T0 < value.T1)) return;
                double a = _t[0], b = _t[_t.Count - 1];
                for (int i = 0; i < _t.Count; i++)
                {
                    _t[i] = value.T0 + (_t[i] - a) / (b - a) * (value.T1 - value.T0);
                }
                _t[_t.Count - 1] = value.T1;
            }
        }

        internal void AppendSegment(Curve curve, Interval range)
        {
            if (_t.Count == 0) _t.Add(range.T0);
            _segments.Add(curve);
            _t.Add(range.T1);
        }

        internal override List<CurveSegment> GetSegments()
        {
            var segs = new List<CurveSegment>();
            for (int i = 0; i < _segments.Count; i++)
            {
                Curve c = _segments[i];
                segs.AddRange(Remap(c.GetSegments(), c.Domain, new Interval(_t[i], _t[i + 1])));
            }
            return segs;
        }

        public override Curve DuplicateCurve()
        {
            var copy = new PolyCurve();
            for (int i = 0; i < _segments.Count; i++)
            {
                copy.AppendSegment(_segments[i].DuplicateCurve(), new Interval(_t[i], _t[i + 1]));
            }
            return copy;
        }

        public override bool Reverse()
        {
            _segments.Reverse();
            foreach (Curve c in _segments) c.Reverse();
            _t.Reverse();
            for (int i = 0; i < _t.Count; i++) _t[i] = -_t[i];
            return true;
        }

        public override bool Transform(Transform xform)
        {
            var moved = new List<Curve>(_segments.Count);
            foreach (Curve c in _segments)
            {
                Curve copy = c.DuplicateCurve();
                if (!copy.Transform(xform)) return false;
                moved.Add(copy);
            }
            _segments.Clear();
            _segments.AddRange(moved);
            return true;
        }

        internal override Curve TrimToInterval(double t0, double t1)
        {
            var result = new PolyCurve();
            for (int i = 0; i < _segments.Count; i++)
            {
                double a = System.Math.Max(t0, _t[i]), b = System.Math.Min(t1, _t[i + 1]);
                if (!(a < b)) continue;
                Curve c = _segments[i];
                Interval d = c.Domain;
                double span = _t[i + 1] - _t[i];
                double ca = d.T0 + (a - _t[i]) / span * d.Length;
                double cb = d.T0 + (b - _t[i]) / span * d.Length;
                if (a == _t[i]) ca = d.T0;
                if (b == _t[i + 1]) cb = d.T1;
                Curve piece = ca == d.T0 && cb == d.T1 ? c.DuplicateCurve() : c.TrimToInterval(ca, cb);
                result.AppendSegment(piece, new Interval(a, b));
            }
            return result;
        }

        internal override bool MoveEnd(bool atStart, Point3d p)
        {
            if (_segments.Count == 0) return false;
            return _segments[atStart ? 0 : _segments.Count - 1].MoveEnd(atStart, p);
        }
    }
}
