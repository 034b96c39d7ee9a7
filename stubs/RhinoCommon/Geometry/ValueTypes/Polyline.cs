// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Polyline, an ordered list of points joined by straight segments.
using System;
using System.Collections.Generic;
using Rhino.Collections;

namespace Rhino.Geometry
{
    /// <summary>Parameterised by segment: parameter i + s lies at fraction s along segment i.</summary>
    public class Polyline : Point3dList
    {
        public Polyline()
        {
        }

        public Polyline(int initialCapacity)
            : base(initialCapacity)
        {
        }

        public Polyline(IEnumerable<Point3d> collection)
            : base(collection)
        {
        }

        /// <summary>At least two points, all valid, and at least one segment of non-zero length.</summary>
        public bool IsValid
        {
            get
            {
                if (Count < 2)
                {
                    return false;
                }
                bool hasLength = false;
                for (int i = 0; i < Count; i++)
                {
                    if (!this[i].IsValid)
                    {
                        return false;
                    }
                    if (i > 0 && this[i] != this[i - 1])
                    {
                        hasLength = true;
                    }
                }
                return hasLength;
            }
        }

        /// <summary>True when there are at least four points and the last one equals the first.</summary>
        public bool IsClosed => Count >= 4 && this[0] == this[Count - 1];

        public bool IsClosedWithinTolerance(double tolerance)
        {
            return Count >= 4 && this[0].DistanceTo(this[Count - 1]) <= tolerance;
        }

        public int SegmentCount => Math.Max(0, Count - 1);

        public double Length
        {
            get
            {
                double length = 0.0;
                for (int i = 1; i < Count; i++)
                {
                    length += this[i - 1].DistanceTo(this[i]);
                }
                return length;
            }
        }

        public Line SegmentAt(int index)
        {
            if (index < 0 || index >= SegmentCount)
            {
                return Line.Unset;
            }
            return new Line(this[index], this[index + 1]);
        }

        public Line[] GetSegments()
        {
            var segments = new Line[SegmentCount];
            for (int i = 0; i < segments.Length; i++)
            {
                segments[i] = new Line(this[i], this[i + 1]);
            }
            return segments;
        }

        public Point3d PointAt(double t)
        {
            if (Count == 0)
            {
                return Point3d.Unset;
            }
            if (Count == 1)
            {
                return this[0];
            }
            Split(t, out int i, out double s);
            return new Line(this[i], this[i + 1]).PointAt(s);
        }

        /// <summary>Unit direction of the segment containing parameter t.</summary>
        public Vector3d TangentAt(double t)
        {
            if (Count < 2)
            {
                return Vector3d.Unset;
            }
            Split(t, out int i, out _);
            Vector3d v = this[i + 1] - this[i];
            v.Unitize();
            return v;
        }

        public double ClosestParameter(Point3d testPoint)
        {
            if (Count == 0)
            {
                return RhinoMath.UnsetValue;
            }
            double best = 0.0;
            double bestDistance = double.MaxValue;
            for (int i = 0; i + 1 < Count; i++)
            {
                var line = new Line(this[i], this[i + 1]);
                double s = Math.Max(0.0, Math.Min(1.0, line.ClosestParameter(testPoint)));
                double d = line.PointAt(s).DistanceToSquared(testPoint);
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = i + s;
                }
            }
            return best;
        }

        public Point3d ClosestPoint(Point3d testPoint)
        {
            return PointAt(ClosestParameter(testPoint));
        }

        /// <summary>Average of the vertices (the repeated end of a closed polyline counted once).</summary>
        public Point3d CenterPoint()
        {
            int n = IsClosed ? Count - 1 : Count;
            if (n <= 0)
            {
                return Point3d.Unset;
            }
            double x = 0, y = 0, z = 0;
            for (int i = 0; i < n; i++)
            {
                x += this[i].X;
                y += this[i].Y;
                z += this[i].Z;
            }
            return new Point3d(x / n, y / n, z / n);
        }

        /// <summary>Removes points closer than tolerance to the previous kept point (keeping the last point); returns how many went.</summary>
        public int DeleteShortSegments(double tolerance)
        {
            if (Count < 3)
            {
                return 0;
            }
            var kept = new List<Point3d> { this[0] };
            for (int i = 1; i < Count - 1; i++)
            {
                if (this[i].DistanceTo(kept[kept.Count - 1]) > tolerance)
                {
                    kept.Add(this[i]);
                }
            }
            Point3d last = this[Count - 1];
            if (kept.Count > 1 && last.DistanceTo(kept[kept.Count - 1]) <= tolerance)
            {
                kept[kept.Count - 1] = last;
            }
            else
            {
                kept.Add(last);
            }
            int removed = Count - kept.Count;
            Clear();
            AddRange(kept);
            return removed;
        }

        public new Polyline Duplicate()
        {
            return new Polyline(this);
        }

        /// <summary>Segment index and fraction along it for parameter t (clamped to the polyline).</summary>
        private void Split(double t, out int index, out double s)
        {
            int last = Count - 2;
            if (t <= 0.0)
            {
                index = 0;
                s = Math.Max(t, 0.0);
                return;
            }
            index = (int)Math.Floor(t);
            if (index > last)
            {
                index = last;
            }
            s = Math.Min(t - index, 1.0);
        }
    }
}
