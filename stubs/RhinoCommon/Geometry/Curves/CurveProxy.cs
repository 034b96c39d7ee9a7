// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.CurveProxy, a curve that stands for another curve
// (BrepEdge derives from it); every Curve query is answered through the curve it stands for.
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public class CurveProxy : Curve
    {
        private readonly Curve _curve;
        private bool _reversed;
        private Interval? _domain;

        protected CurveProxy(Curve curve)
        {
            _curve = curve;
        }

        public override Interval Domain
        {
            get
            {
                if (_domain.HasValue) return _domain.Value;
                Interval d = _curve.Domain;
                return _reversed ? new Interval(-d.T1, -d.T0) : d;
            }
            set
            {
                if (value.T0 < value.T1) _domain = value;
            }
        }

        internal override List<CurveSegment> GetSegments()
        {
            List<CurveSegment> segs = _curve.GetSegments();
            Interval d = _curve.Domain;
            if (_reversed)
            {
                var reversed = new List<CurveSegment>(segs.Count);
                for (int i = segs.Count - 1; i >= 0; i--) reversed.Add(segs[i].Reversed(-segs[i].T1, -segs[i].T0));
                segs = reversed;
                d = new Interval(-d.T1, -d.T0);
            }
            return _domain.HasValue ? Remap(segs, d, _domain.Value) : segs;
        }

        /// <summary>A copy of the curve it stands for, with this proxy's direction and domain.</summary>
        public override Curve DuplicateCurve()
        {
            Curve copy = _curve.DuplicateCurve();
            if (_reversed) copy.Reverse();
            if (_domain.HasValue) copy.Domain = _domain.Value;
            return copy;
        }

        public override bool Reverse()
        {
            Interval d = Domain;
            _reversed = !_reversed;
            if (_domain.HasValue) _domain = new Interval(-d.T1, -d.T0);
            return true;
        }

        /// <summary>A proxy can't be moved on its own (as in Rhino): transform the owner instead.</summary>
        public override bool Transform(Transform xform)
        {
            return false;
        }

        internal override Curve TrimToInterval(double t0, double t1)
        {
            return DuplicateCurve().TrimToInterval(t0, t1);
        }

        internal override bool MoveEnd(bool atStart, Point3d p)
        {
            return false;
        }
    }
}
