// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.PolylineCurve, a curve through points joined by lines;
// parameter i is at point i by default, and each point keeps its own parameter.
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public class PolylineCurve : Curve
    {
        private readonly List<Point3d> _points;
        private readonly List<double> _parameters;

        public PolylineCurve(IEnumerable<Point3d> points)
        {
            _points = new List<Point3d>(points);
            _parameters = new List<double>(_points.Count);
            for (int i = 0; i < _points.Count; i++) _parameters.Add(i);
        }

        public PolylineCurve(IEnumerable<Point3d> points, IEnumerable<double> parameters)
        {
            _points = new List<Point3d>(points);
            _parameters = new List<double>(parameters);
        }

        public override Interval Domain
        {
            get => _parameters.Count == 0 ? Interval.Unset : new Interval(_parameters[0], _parameters[_parameters.Count - 1]);
            set
            {
                if (_parameters.Count < 2 || !(value.T0 < value.T1)) return;
                double a = _parameters[0], b = _parameters[_parameters.Count - 1];
                for (int i = 0; i < _parameters.Count; i++)
                {
                    _parameters[i] = value.T0 + (_parameters[i] - a) / (b - a) * (value.T1 - value.T0);
                }
                _parameters[_parameters.Count - 1] = value.T1;
            }
        }

        internal override List<CurveSegment> GetSegments()
        {
            var segs = new List<CurveSegment>(_points.Count);
            for (int i = 0; i + 1 < _points.Count; i++)
            {
                segs.Add(CurveSegment.Line(_points[i], _points[i + 1], _parameters[i], _parameters[i + 1]));
            }
            return segs;
        }

        public override Curve DuplicateCurve()
        {
            return new PolylineCurve(_points, _parameters);
        }

        public override bool Reverse()
        {
            _points.Reverse();
            _parameters.Reverse();
            for (int i = 0; i < _parameters.Count; i++) _parameters[i] = -_parameters[i];
            return true;
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < _points.Count; i++)
            {
                Point3d p = _points[i];
                p.Transform(xform);
                _points[i] = p;
            }
            return true;
        }

        internal override Curve TrimToInterval(double t0, double t1)
        {
            var pts = new List<Point3d> { PointAt(t0) };
            var ts = new List<double> { t0 };
            for (int i = 0; i < _points.Count; i++)
            {
                if (_parameters[i] > t0 && _parameters[i] < t1)
                {
                    pts.Add(_points[i]);
                    ts.Add(_parameters[i]);
                }
            }
            pts.Add(PointAt(t1));
            ts.Add(t1);
            return new PolylineCurve(pts, ts);
        }

        internal override bool MoveEnd(bool atStart, Point3d p)
        {
            if (_points.Count == 0) return false;
            _points[atStart ? 0 : _points.Count - 1] = p;
            return true;
        }
    }
}
