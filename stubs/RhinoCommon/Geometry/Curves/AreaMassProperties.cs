// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.AreaMassProperties, area and centroid; this file has
// the closed planar curve case (the Brep developer adds Compute(Surface) / Compute(Brep) in their own file).
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public sealed partial class AreaMassProperties
    {
        /// <summary>For the Compute overloads: an area (positive) and the area centroid.</summary>
        internal AreaMassProperties(double area, Point3d centroid)
        {
            Area = area;
            Centroid = centroid;
        }

        public double Area { get; }

        public Point3d Centroid { get; }

        /// <summary>Area and centroid of the region bounded by a closed planar curve; null for other curves.</summary>
        public static AreaMassProperties Compute(Curve closedPlanarCurve)
        {
            if (closedPlanarCurve == null || !closedPlanarCurve.IsClosed) return null;
            if (!closedPlanarCurve.TryGetPlane(out Plane _, 1e-6)) return null;
            List<CurveSegment> segs = Curve.NonDegenerate(closedPlanarCurve.GetSegments());
            Vector3d vectorArea = Curve.VectorArea(segs);
            double area = vectorArea.Length;
            if (area <= 0.0) return null;
            Vector3d n = vectorArea / area;

            // Fan of triangles from the start point over the chords, plus the circular segment
            // between each arc and its chord.
            Point3d o = segs[0].From;
            double sum = 0.0;
            Vector3d moment = Vector3d.Zero;
            foreach (CurveSegment s in segs)
            {
                double a = 0.5 * (Vector3d.CrossProduct(s.From - o, s.To - o) * n);
                sum += a;
                moment += a * ((s.From - o) + (s.To - o)) / 3.0;
                if (!s.IsArc) continue;
                double phi = s.Sweep;
                double lens = phi - Math.Sin(phi);
                if (lens <= 1e-15) continue;
                double segmentArea = 0.5 * s.Radius * s.Radius * lens * Math.Sign(s.Normal * n);
                Vector3d toMid = s.PointAt(0.5) - s.Center;
                toMid.Unitize();
                double h = Math.Sin(0.5 * phi);
                Point3d c = s.Center + (4.0 * s.Radius * h * h * h / (3.0 * lens)) * toMid;
                sum += segmentArea;
                moment += segmentArea * (c - o);
            }
            if (sum == 0.0) return null;
            return new AreaMassProperties(area, o + moment / sum);
        }
    }
}
