// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Intersect.Intersection members for Breps and surfaces
// (CurveBrep, BrepBrep, RayShoot).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public static partial class Intersection
    {
        /// <summary>
        /// Where a curve (lines and arcs) meets the trimmed faces of a Brep: crossing points, and the parts of the
        /// curve that lie on a face. Circles and arcs against cylinders are exact when the arc's plane is at right
        /// angles to the axis and found numerically otherwise.
        /// </summary>
        public static bool CurveBrep(Curve curve, Brep brep, double tolerance, out Curve[] overlapCurves, out Point3d[] intersectionPoints)
        {
            overlapCurves = new Curve[0];
            intersectionPoints = new Point3d[0];
            if (curve == null || brep == null)
            {
                return false;
            }
            var overlaps = new List<Seg3>();
            var points = new List<Point3d>();
            List<Seg3> segs = Seg3.FromCurve(curve, tolerance);
            foreach (BrepFace face in brep.m_faces)
            {
                var region = new FaceRegion(face);
                foreach (Seg3 seg in segs)
                {
                    var hits = new List<Point3d>();
                    var on = new List<Seg3>();
                    // In this stub only cylinder (RevSurface) and planar faces are tested, so a
                    // face on any other kind of surface gives no points or overlaps, whereas Rhino
                    // intersects curves with general Brep faces.
                    if (face.Srf is RevSurface cyl)
                    {
                        SegCylinder(seg, cyl, tolerance, hits, on);
                    }
                    else if (face.Srf.TryGetPlane(out Plane plane))
                    {
                        SegPlane(seg, plane, tolerance, hits, on);
                    }
                    foreach (Point3d p in hits)
                    {
                        face.Srf.ClosestPoint(p, out double u, out double v);
                        if (p.DistanceTo(face.Srf.PointAt(u, v)) <= tolerance && region.Classify(u, v, tolerance) >= 0)
                        {
                            points.Add(p);
                        }
                    }
                    foreach (Seg3 s in on)
                    {
                        foreach (double[] iv in region.Clip(face.Srf.PullbackSegment(s), tolerance))
                        {
                            Seg3 piece = s.Sub(iv[0], iv[1]);
                            if (piece.Length > tolerance)
                            {
                                overlaps.Add(piece);
                            }
                            else
                            {
                                points.Add(piece.PointAt(0.5));
                            }
                        }
                    }
                }
            }
            List<Seg3> unique = Distinct(overlaps, tolerance);
            var distinctPoints = new List<Point3d>();
            foreach (Point3d p in points)
            {
                if (!distinctPoints.Any(q => q.DistanceTo(p) <= tolerance) && !unique.Any(s => s.DistanceTo(p) <= tolerance))
                {
                    distinctPoints.Add(p);
                }
            }
            overlapCurves = unique.Select(s => s.ToCurve()).ToArray();
            intersectionPoints = distinctPoints.ToArray();
            return true;
        }

        /// <summary>
        /// The curves where the trimmed faces of two Breps meet, joined. Handles plane-plane (including coplanar
        /// faces, which give the boundary of their overlap) and plane-cylinder pairs where the plane is at right
        /// angles or parallel to the axis; other pairs contribute nothing.
        /// </summary>
        public static bool BrepBrep(Brep brepA, Brep brepB, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
        {
            intersectionCurves = new Curve[0];
            // In this stub intersectionPoints stays empty on every path, unlike Rhino, which can
            // report isolated points where two Breps meet.
            intersectionPoints = new Point3d[0];
            if (brepA == null || brepB == null)
            {
                return false;
            }
            var pieces = new List<Seg3>();
            foreach (BrepFace fa in brepA.m_faces)
            {
                foreach (BrepFace fb in brepB.m_faces)
                {
                    FaceFace(fa, fb, tolerance, pieces);
                }
            }
            List<Seg3> unique = Distinct(pieces, tolerance);
            if (unique.Count > 0)
            {
                intersectionCurves = Curve.JoinCurves(unique.Select(s => s.ToCurve()), tolerance) ?? new Curve[0];
            }
            return true;
        }

        /// <summary>
        /// Shoots a ray at surfaces and Breps (whose faces count untrimmed, as Rhino documents) and reflects it at
        /// each hit, up to maxReflections hits; returns the hit points, first hit first.
        /// </summary>
        public static Point3d[] RayShoot(Ray3d ray, IEnumerable<GeometryBase> geometry, int maxReflections)
        {
            if (geometry == null)
            {
                throw new ArgumentNullException(nameof(geometry));
            }
            var surfaces = new List<Surface>();
            foreach (GeometryBase g in geometry)
            {
                if (g is Brep brep)
                {
                    surfaces.AddRange(brep.m_faces.Select(f => f.Srf));
                }
                else if (g is BrepFace face)
                {
                    surfaces.Add(face.Srf);
                }
                else if (g is Surface srf)
                {
                    surfaces.Add(srf);
                }
            }
            var hits = new List<Point3d>();
            Point3d from = ray.Position;
            Vector3d dir = ray.Direction;
            if (!dir.Unitize())
            {
                return hits.ToArray();
            }
            const double minDistance = 1e-6;
            for (int k = 0; k < maxReflections; k++)
            {
                double best = double.MaxValue;
                Surface hitSurface = null;
                foreach (Surface s in surfaces)
                {
                    double t = RaySurface(from, dir, s, minDistance);
                    if (t < best)
                    {
                        best = t;
                        hitSurface = s;
                    }
                }
                if (hitSurface == null)
                {
                    break;
                }
                Point3d hit = from + dir * best;
                hits.Add(hit);
                hitSurface.ClosestPoint(hit, out double u, out double v);
                Vector3d n = hitSurface.NormalAt(u, v);
                dir = dir - n * (2.0 * (dir * n));
                from = hit;
            }
            return hits.ToArray();
        }

        /// <summary>Distance along the ray to its first hit beyond minDistance on the untrimmed surface, or MaxValue.</summary>
        private static double RaySurface(Point3d from, Vector3d dir, Surface surface, double minDistance)
        {
            var candidates = new List<double>();
            // Only cylinders and planar surfaces give candidate distances here, so in this stub a
            // ray passes through any other kind of surface, which Rhino's ray shooting would hit.
            if (surface is RevSurface cyl)
            {
                Vector3d axis = cyl.AxisDirection;
                Vector3d w = from - cyl.Center;
                Vector3d a = dir - axis * (dir * axis);
                Vector3d b = w - axis * (w * axis);
                double qa = a * a, qb = 2.0 * (a * b), qc = b * b - cyl.Radius * cyl.Radius;
                double disc = qb * qb - 4.0 * qa * qc;
                if (qa > 1e-20 && disc >= 0.0)
                {
                    double sq = Math.Sqrt(disc);
                    candidates.Add((-qb - sq) / (2.0 * qa));
                    candidates.Add((-qb + sq) / (2.0 * qa));
                }
            }
            else if (surface.TryGetPlane(out Plane plane))
            {
                double den = dir * plane.ZAxis;
                if (Math.Abs(den) > 1e-15)
                {
                    candidates.Add(((plane.Origin - from) * plane.ZAxis) / den);
                }
            }
            double best = double.MaxValue;
            foreach (double t in candidates)
            {
                if (t <= minDistance || t >= best)
                {
                    continue;
                }
                Point3d p = from + dir * t;
                surface.ClosestPoint(p, out double u, out double v);
                if (p.DistanceTo(surface.PointAt(u, v)) <= 1e-6 * Math.Max(1.0, t))
                {
                    best = t;
                }
            }
            return best;
        }

        /// <summary>Crossing points of a segment with a plane, or the segment itself when it lies in the plane.</summary>
        private static void SegPlane(Seg3 seg, Plane plane, double tolerance, List<Point3d> hits, List<Seg3> on)
        {
            Vector3d n = plane.ZAxis;
            if (!seg.IsArc)
            {
                double d0 = (seg.P0 - plane.Origin) * n, d1 = (seg.P1 - plane.Origin) * n;
                if (Math.Abs(d0) <= tolerance && Math.Abs(d1) <= tolerance)
                {
                    on.Add(seg);
                }
                else if (Math.Abs(d0) <= tolerance)
                {
                    hits.Add(seg.P0);
                }
                else if (Math.Abs(d1) <= tolerance)
                {
                    hits.Add(seg.P1);
                }
                else if (d0 * d1 < 0.0)
                {
                    hits.Add(seg.PointAt(d0 / (d0 - d1)));
                }
                return;
            }
            double k = (seg.Center - plane.Origin) * n, ca = seg.X * n, sa = seg.Y * n;
            double rho = seg.Radius * Math.Sqrt(ca * ca + sa * sa);
            if (rho <= tolerance)
            {
                if (Math.Abs(k) <= tolerance)
                {
                    on.Add(seg);
                }
                return;
            }
            // k + R*(cos a*ca + sin a*sa) = 0, i.e. cos(a - phi) = -k / rho.
            double c = -k / rho;
            if (Math.Abs(c) > 1.0 + tolerance / rho)
            {
                return;
            }
            double phi = Math.Atan2(sa, ca), delta = Math.Acos(Math.Max(-1.0, Math.Min(1.0, c)));
            foreach (double a in new[] { phi - delta, phi + delta })
            {
                double t = Seg2.AngleOnArc(a, 0.0, seg.Sweep);
                if (t >= 0.0)
                {
                    hits.Add(seg.PointAt(t));
                }
            }
        }

        /// <summary>Crossing points of a segment with a cylinder (untrimmed, unbounded), or the segment when it lies on it.</summary>
        private static void SegCylinder(Seg3 seg, RevSurface cyl, double tolerance, List<Point3d> hits, List<Seg3> on)
        {
            Vector3d axis = cyl.AxisDirection;
            double r = cyl.Radius;
            Func<Point3d, double> radial = p =>
            {
                Vector3d w = p - cyl.Center;
                return (w - axis * (w * axis)).Length;
            };
            if (!seg.IsArc)
            {
                Vector3d d = seg.P1 - seg.P0, w = seg.P0 - cyl.Center;
                Vector3d a = d - axis * (d * axis), b = w - axis * (w * axis);
                double qa = a * a;
                if (qa <= 1e-20 * (d * d))
                {
                    if (Math.Abs(b.Length - r) <= tolerance)
                    {
                        on.Add(seg);
                    }
                    return;
                }
                double qb = 2.0 * (a * b), qc = b * b - r * r, disc = qb * qb - 4.0 * qa * qc;
                double tt = -qb / (2.0 * qa);
                if (disc < 0.0)
                {
                    if (tt >= 0.0 && tt <= 1.0 && Math.Abs(radial(seg.PointAt(tt)) - r) <= tolerance)
                    {
                        hits.Add(seg.PointAt(tt));
                    }
                    return;
                }
                double sq = Math.Sqrt(disc);
                foreach (double t in new[] { (-qb - sq) / (2.0 * qa), (-qb + sq) / (2.0 * qa) })
                {
                    if (t >= -1e-12 && t <= 1.0 + 1e-12)
                    {
                        hits.Add(seg.PointAt(Math.Max(0.0, Math.Min(1.0, t))));
                    }
                }
                return;
            }
            if (Math.Abs(Math.Abs(seg.Normal * axis) - 1.0) <= 1e-9)
            {
                // The arc's plane is at right angles to the axis: two circles in one plane.
                Vector3d w = seg.Center - cyl.Center;
                Vector3d offset = w - axis * (w * axis);
                double e = offset.Length;
                if (e <= tolerance && Math.Abs(seg.Radius - r) <= tolerance)
                {
                    on.Add(seg);
                    return;
                }
                if (e <= tolerance || e > seg.Radius + r + tolerance || e < Math.Abs(seg.Radius - r) - tolerance)
                {
                    return;
                }
                // Points on the arc at distance r from the axis point (the arc centre minus the offset).
                Vector3d toAxis = -offset / e;
                double along = (e * e + seg.Radius * seg.Radius - r * r) / (2.0 * e);
                double h = Math.Sqrt(Math.Max(0.0, seg.Radius * seg.Radius - along * along));
                Vector3d side = Vector3d.CrossProduct(seg.Normal, toAxis);
                foreach (Vector3d dir in new[] { toAxis * along + side * h, toAxis * along - side * h })
                {
                    double t = Seg2.AngleOnArc(Math.Atan2(dir * seg.Y, dir * seg.X), 0.0, seg.Sweep);
                    if (t >= 0.0)
                    {
                        hits.Add(seg.PointAt(t));
                    }
                }
                return;
            }
            // Any other arc: sign changes of the distance to the cylinder, refined by bisection.
            const int samples = 720;
            double prevT = 0.0, prevF = radial(seg.PointAt(0.0)) - r;
            for (int i = 1; i <= samples; i++)
            {
                double t = i / (double)samples, f = radial(seg.PointAt(t)) - r;
                if (Math.Abs(prevF) <= tolerance * 1e-3)
                {
                    hits.Add(seg.PointAt(prevT));
                }
                else if (prevF * f < 0.0)
                {
                    double lo = prevT, hi = t, flo = prevF;
                    for (int j = 0; j < 60; j++)
                    {
                        double mid = 0.5 * (lo + hi), fm = radial(seg.PointAt(mid)) - r;
                        if (flo * fm <= 0.0)
                        {
                            hi = mid;
                        }
                        else
                        {
                            lo = mid;
                            flo = fm;
                        }
                    }
                    hits.Add(seg.PointAt(0.5 * (lo + hi)));
                }
                prevT = t;
                prevF = f;
            }
            if (Math.Abs(prevF) <= tolerance * 1e-3)
            {
                hits.Add(seg.PointAt(1.0));
            }
        }

        /// <summary>Adds the curves where two trimmed faces meet.</summary>
        private static void FaceFace(BrepFace fa, BrepFace fb, double tolerance, List<Seg3> pieces)
        {
            var candidates = new List<Seg3>();
            bool planeA = fa.Srf.TryGetPlane(out Plane pa), planeB = fb.Srf.TryGetPlane(out Plane pb);
            if (planeA && planeB)
            {
                Vector3d dir = Vector3d.CrossProduct(pa.ZAxis, pb.ZAxis);
                if (dir.Length <= 1e-10)
                {
                    if (Math.Abs((pb.Origin - pa.Origin) * pa.ZAxis) <= tolerance)
                    {
                        // Coplanar: the overlap's boundary is each face's edges where they lie in the other face.
                        AddClipped(EdgeSegs(fa), fb, tolerance, pieces);
                        AddClipped(EdgeSegs(fb), fa, tolerance, pieces);
                    }
                    return;
                }
                dir.Unitize();
                // A point on both planes, then a line long enough to cross both faces.
                Vector3d na = pa.ZAxis, nb = pb.ZAxis;
                double da = ((Vector3d)pa.Origin) * na, db = ((Vector3d)pb.Origin) * nb, nn = na * nb;
                double det = 1.0 - nn * nn;
                Point3d p0 = Point3d.Origin + na * ((da - db * nn) / det) + nb * ((db - da * nn) / det);
                double lo = double.MaxValue, hi = double.MinValue;
                foreach (BrepFace f in new[] { fa, fb })
                {
                    foreach (Point3d corner in f.GetBoundingBox(true).GetCorners())
                    {
                        double s = (corner - p0) * dir;
                        lo = Math.Min(lo, s);
                        hi = Math.Max(hi, s);
                    }
                }
                candidates.Add(Seg3.Line(p0 + dir * (lo - 1.0), p0 + dir * (hi + 1.0)));
            }
            else if (planeA != planeB)
            {
                BrepFace planeFace = planeA ? fa : fb, cylFace = planeA ? fb : fa;
                Plane plane = planeA ? pa : pb;
                if (!(cylFace.Srf is RevSurface cyl))
                {
                    return;
                }
                Vector3d axis = cyl.AxisDirection, n = plane.ZAxis;
                Interval angle = cyl.Domain(0), height = cyl.Domain(1);
                if (Math.Abs(Math.Abs(n * axis) - 1.0) <= 1e-9)
                {
                    double h = (plane.Origin - cyl.Center) * axis;
                    if (h >= height.Min - tolerance && h <= height.Max + tolerance)
                    {
                        candidates.Add(cyl.MapSegment(Seg2.Line(angle.T0, h, angle.T1, h)));
                    }
                }
                else if (Math.Abs(n * axis) <= 1e-9)
                {
                    double dist = (cyl.Center - plane.Origin) * n;
                    double r = cyl.Radius;
                    if (Math.Abs(dist) > r + tolerance)
                    {
                        return;
                    }
                    Vector3d across = Vector3d.CrossProduct(axis, n);
                    double half = Math.Abs(dist) >= r - tolerance ? 0.0 : Math.Sqrt(r * r - dist * dist);
                    foreach (double sgn in half > 0.0 ? new[] { -1.0, 1.0 } : new[] { 0.0 })
                    {
                        Point3d foot = cyl.Center - n * dist + across * (sgn * half);
                        candidates.Add(Seg3.Line(foot + axis * height.T0, foot + axis * height.T1));
                    }
                }
            }
            foreach (Seg3 c in candidates)
            {
                List<double[]> inA = new FaceRegion(fa).Clip(fa.Srf.PullbackSegment(c), tolerance);
                List<double[]> inB = new FaceRegion(fb).Clip(fb.Srf.PullbackSegment(c), tolerance);
                foreach (double[] a in inA)
                {
                    foreach (double[] b in inB)
                    {
                        double t0 = Math.Max(a[0], b[0]), t1 = Math.Min(a[1], b[1]);
                        if (t1 > t0)
                        {
                            Seg3 piece = c.Sub(t0, t1);
                            if (piece.Length > tolerance)
                            {
                                pieces.Add(piece);
                            }
                        }
                    }
                }
            }
        }

        private static IEnumerable<Seg3> EdgeSegs(BrepFace face)
        {
            return face.m_loops.SelectMany(l => l.m_trims).Select(t => face.Brep.m_edges[t.m_edge].m_seg);
        }

        private static void AddClipped(IEnumerable<Seg3> segs, BrepFace face, double tolerance, List<Seg3> pieces)
        {
            var region = new FaceRegion(face);
            foreach (Seg3 s in segs)
            {
                foreach (double[] iv in region.Clip(face.Srf.PullbackSegment(s), tolerance))
                {
                    Seg3 piece = s.Sub(iv[0], iv[1]);
                    if (piece.Length > tolerance)
                    {
                        pieces.Add(piece);
                    }
                }
            }
        }

        /// <summary>Drops segments lying on an earlier (or longer) one.</summary>
        private static List<Seg3> Distinct(List<Seg3> segs, double tolerance)
        {
            var result = new List<Seg3>();
            foreach (Seg3 s in segs.OrderByDescending(x => x.Length))
            {
                if (!result.Any(r => LiesOn(s, r, tolerance)))
                {
                    result.Add(s);
                }
            }
            return segs.Where(result.Contains).ToList();
        }

        private static bool LiesOn(Seg3 s, Seg3 on, double tolerance)
        {
            for (int i = 0; i <= 4; i++)
            {
                if (on.DistanceTo(s.PointAt(i / 4.0)) > tolerance)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
