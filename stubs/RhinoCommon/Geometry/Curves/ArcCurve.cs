// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.ArcCurve, a circular arc or circle; its domain is by
// default the arc's angle interval in radians.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>
    /// Holds the whole arc as one CurveSegment whose T0 and T1 form the domain; setting the domain,
    /// reversing, transforming and moving an end replace that segment, and trimming builds a new
    /// ArcCurve from part of it.
    /// </summary>
    public class ArcCurve : Curve
    {
        private CurveSegment _arc;

        public ArcCurve(Arc arc)
        {
            Interval angles = arc.AngleDomain;
            Plane plane = arc.Plane;
            _arc = CurveSegment.Arc(plane.Origin, plane.XAxis, plane.YAxis, arc.Radius, angles.T0, angles.T1, angles.T0, angles.T1);
        }

        public ArcCurve(Circle circle)
        {
            Plane plane = circle.Plane;
            _arc = CurveSegment.Arc(plane.Origin, plane.XAxis, plane.YAxis, circle.Radius, 0.0, 2.0 * Math.PI, 0.0, 2.0 * Math.PI);
        }

        internal ArcCurve(CurveSegment arc)
        {
            _arc = arc;
        }

        public override Interval Domain
        {
            get => new Interval(_arc.T0, _arc.T1);
            set
            {
                if (value.T0 < value.T1) _arc = _arc.WithParameters(value.T0, value.T1);
            }
        }

        internal override List<CurveSegment> GetSegments()
        {
            return new List<CurveSegment> { _arc };
        }

        public override Curve DuplicateCurve()
        {
            return new ArcCurve(_arc);
        }

        public override bool Reverse()
        {
            _arc = _arc.Reversed(-_arc.T1, -_arc.T0);
            return true;
        }

        public override bool Transform(Transform xform)
        {
            if (!_arc.Transformed(xform, out CurveSegment moved)) return false;
            _arc = moved;
            return true;
        }

        internal override Curve TrimToInterval(double t0, double t1)
        {
            return new ArcCurve(_arc.Sub(_arc.FractionAt(t0), _arc.FractionAt(t1), t0, t1));
        }

        internal override bool MoveEnd(bool atStart, Point3d p)
        {
            // Keep the arc through its mid point and the other end.
            Point3d mid = _arc.PointAt(0.5);
            CurveSegment arc = atStart
                ? CurveSegment.ArcThrough(p, mid, _arc.To, _arc.T0, _arc.T1)
                : CurveSegment.ArcThrough(_arc.From, mid, p, _arc.T0, _arc.T1);
            if (arc == null) return false;
            _arc = arc;
            return true;
        }
    }
}
