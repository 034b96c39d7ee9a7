// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Polyline, an ordered list of points joined by straight segments.
using System;
using System.Collections.Generic;
using Rhino.Collections;

namespace Rhino.Geometry
{
    public class Polyline : Point3dList
    {
        public Polyline(IEnumerable<Point3d> collection)
            : base(collection)
        {
        }

        public int SegmentCount => Math.Max(0, Count - 1);
    }
}
