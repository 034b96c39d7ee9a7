// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.LineCurve, a straight curve; domain [0, length] by default.
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public class LineCurve : Curve
    {
        private Point3d _from;
        private Point3d _to;
        private Interval _domain;

        public LineCurve(Point3d from, Point3d to)
            : this(from, to, new Interval(0.0, from.DistanceTo(to)))
        {
        }

        public LineCurve(Line line)
            : this(line.From, line.To)
        {
        }

        internal LineCurve(Point3d from, Point3d to, Interval domain)
        {
            _from = from;
            _to = to;
            _domain = domain;
        }

        public override Interval Domain
        {
            get => _domain;
            set
            {
                if (value.T0 < value.T1) _domain = value;
            }
        }

        internal override List<CurveSegment> GetSegments()
        {
            return new List<CurveSegment> { CurveSegment.Line(_from, _to, _domain.T0, _domain.T1) };
        }

        public override Curve DuplicateCurve()
        {
            return new LineCurve(_from, _to, _domain);
        }

        public override bool Reverse()
        {
            Point3d p = _from;
            _from = _to;
            _to = p;
            _domain = new Interval(-_domain.T1, -_domain.T0);
            return true;
        }

        public override bool Transform(Transform xform)
        {
            _from.Transform(xform);
            _to.Transform(xform);
            return true;
        }

        internal override Curve TrimToInterval(double t0, double t1)
        {
            CurveSegment s = GetSegments()[0];
            return new LineCurve(s.PointAt(s.FractionAt(t0)), s.PointAt(s.FractionAt(t1)), new Interval(t0, t1));
        }

        internal override bool MoveEnd(bool atStart, Point3d p)
        {
            if (atStart) _from = p;
            else _to = p;
            return true;
        }
    }
}
