// Stand-in for RhinoCommon (Rhino's SDK): internal area integrals and point classification for Brep faces (not a Rhino type).
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    internal static class BrepMass
    {
        /// <summary>
        /// Area, centroid and flux (the integral of position dot outward normal, three times the enclosed
        /// volume's share) of a trimmed plane or cylinder face, from Green's theorem over its loops.
        /// </summary>
        public static bool FaceMass(BrepFace face, out double area, out Point3d centroid, out double flux)
        {
            double a = 0, mu = 0, mv = 0, ic = 0, isn = 0;
            foreach (BrepLoop loop in face.m_loops)
            {
                foreach (BrepTrim trim in loop.m_trims)
                {
                    trim.m_uv.Integrals(out double da, out double dmu, out double dmv, out double dic, out double dis);
                    a += da;
                    mu += dmu;
                    mv += dmv;
                    ic += dic;
                    isn += dis;
                }
            }
            area = 0.0;
            centroid = Point3d.Unset;
            flux = 0.0;
            if (!(a > 0.0))
            {
                return false;
            }
            double orientation = face.m_reversed ? -1.0 : 1.0;
            Surface srf = face.Srf;
            if (srf is RevSurface cyl)
            {
                double r = cyl.Radius;
                var c = (Vector3d)cyl.Center;
                area = r * a;
                centroid = cyl.Center + (cyl.XAxis * (r * ic) + cyl.YAxis * (r * isn) + cyl.AxisDirection * mv) / a;
                flux = orientation * cyl.NormalSign * r * ((c * cyl.XAxis) * ic + (c * cyl.YAxis) * isn + r * a);
                return true;
            }
            if (srf.TryGetPlane(out Plane plane))
            {
                area = a;
                centroid = plane.PointAt(mu / a, mv / a);
                flux = orientation * (((Vector3d)plane.Origin) * plane.ZAxis) * a;
                return true;
            }
            return false;
        }
    }

    /// <summary>A face's loops in its parameter plane, scaled to lengths, for inside/outside questions.</summary>
    internal sealed class FaceRegion
    {
        private readonly double m_su;
        private readonly double m_sv;
        private readonly List<Seg2> m_segs = new List<Seg2>();

        public FaceRegion(BrepFace face)
        {
            face.Srf.MetricScale(out m_su, out m_sv);
            foreach (BrepLoop loop in face.m_loops)
            {
                foreach (BrepTrim trim in loop.m_trims)
                {
                    m_segs.Add(trim.m_uv.Mapped(m_su, 0.0, m_sv, 0.0));
                }
            }
        }

        /// <summary>1 inside, 0 on the boundary (within tolerance, a length), -1 outside.</summary>
        public int Classify(double u, double v, double tolerance)
        {
            return ClassifyScaled(u * m_su, v * m_sv, tolerance);
        }

        private int ClassifyScaled(double x, double y, double tolerance)
        {
            double winding = 0.0;
            foreach (Seg2 s in m_segs)
            {
                if (s.DistanceTo(x, y) <= tolerance)
                {
                    return 0;
                }
                winding += s.WindingAngle(x, y);
            }
            return Math.Abs(winding) > Math.PI ? 1 : -1;
        }

        /// <summary>
        /// The parameter intervals of a parameter-plane line or arc (whose 3D curve is parameterised the same
        /// way) that lie in the face, boundary included.
        /// </summary>
        public List<double[]> Clip(Seg2 uv, double tolerance)
        {
            Seg2 seg = uv.Mapped(m_su, 0.0, m_sv, 0.0);
            var cuts = new List<double> { 0.0, 1.0 };
            foreach (Seg2 s in m_segs)
            {
                seg.Intersect(s, tolerance, cuts);
            }
            cuts.Sort();
            var result = new List<double[]>();
            for (int i = 0; i + 1 < cuts.Count; i++)
            {
                double t0 = cuts[i], t1 = cuts[i + 1];
                if (t1 - t0 <= 1e-12)
                {
                    continue;
                }
                seg.PointAt(0.5 * (t0 + t1), out double x, out double y);
                if (ClassifyScaled(x, y, tolerance) < 0)
                {
                    continue;
                }
                if (result.Count > 0 && Math.Abs(result[result.Count - 1][1] - t0) <= 1e-12)
                {
                    result[result.Count - 1][1] = t1;
                }
                else
                {
                    result.Add(new[] { t0, t1 });
                }
            }
            return result;
        }
    }
}
