// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Brep, faces of planes and cylinders joined along shared edges.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>
    /// A boundary representation. Surfaces, faces and edges are numbered in the order
    /// they are made; an edge between two faces is one edge used by a trim of each.
    /// </summary>
    public partial class Brep : GeometryBase
    {
        internal readonly List<Surface> m_surfaces = new List<Surface>();
        internal readonly List<BrepFace> m_faces = new List<BrepFace>();
        internal readonly List<BrepTrim> m_trims = new List<BrepTrim>();
        internal readonly List<BrepEdge> m_edges = new List<BrepEdge>();

        public Brep()
        {
        }

        public BrepFaceList Faces => new BrepFaceList(m_faces);

        public BrepEdgeList Edges => new BrepEdgeList(m_edges);

        public BrepSurfaceList Surfaces => new BrepSurfaceList(m_surfaces);

        public Brep DuplicateBrep()
        {
            return CopyFaces(Enumerable.Range(0, m_faces.Count));
        }

        public override GeometryBase Duplicate()
        {
            return DuplicateBrep();
        }

        /// <summary>Every extreme point of a plane or cylinder face lies on its edges, so the edges bound the Brep.</summary>
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return GetBoundingBox(Rhino.Geometry.Transform.Identity);
        }

        public override BoundingBox GetBoundingBox(Plane plane)
        {
            return GetBoundingBox(Rhino.Geometry.Transform.PlaneToPlane(plane, Plane.WorldXY));
        }

        private BoundingBox GetBoundingBox(Transform toBox)
        {
            BoundingBox box = BoundingBox.Empty;
            foreach (BrepEdge edge in m_edges)
            {
                box.Union(edge.m_seg.Transformed(toBox).GetBoundingBox());
            }
            return box;
        }

        /// <summary>Moves, rotates or uniformly scales the Brep; other transforms (mirror, shear, projection) are refused.</summary>
        public override bool Transform(Transform xform)
        {
            if (!IsSimilarity(xform))
            {
                return false;
            }
            var scales = new List<double[]>();
            foreach (Surface srf in m_surfaces)
            {
                double su = 1.0, sv = 1.0;
                if (srf is PlaneSurface ps)
                {
                    ps.TransformSurface(xform, out su, out sv);
                }
                else if (srf is RevSurface rs)
                {
                    rs.TransformSurface(xform, out su, out sv);
                }
                scales.Add(new[] { su, sv });
            }
            foreach (BrepFace face in m_faces)
            {
                double[] s = scales[face.m_surfaceIndex];
                foreach (BrepLoop loop in face.m_loops)
                {
                    foreach (BrepTrim trim in loop.m_trims)
                    {
                        trim.m_uv = trim.m_uv.Mapped(s[0], 0.0, s[1], 0.0);
                    }
                }
            }
            for (int i = 0; i < m_edges.Count; i++)
            {
                BrepEdge edge = m_edges[i];
                m_edges[i] = new BrepEdge(this, i, edge.m_seg.Transformed(xform), edge.m_trims);
            }
            return true;
        }

        /// <summary>Rotation, translation and uniform scale (no mirror, no shear).</summary>
        internal static bool IsSimilarity(Transform xform)
        {
            if (!xform.IsValid || !(xform.Determinant > 0.0) || Math.Abs(xform.M30) + Math.Abs(xform.M31) + Math.Abs(xform.M32) > 1e-12 || Math.Abs(xform.M33 - 1.0) > 1e-12)
            {
                return false;
            }
            var cols = new Vector3d[3];
            for (int j = 0; j < 3; j++)
            {
                cols[j] = new Vector3d(xform[0, j], xform[1, j], xform[2, j]);
            }
            double s = cols[0].Length;
            const double eps = 1e-9;
            return s > 0.0 && Math.Abs(cols[1].Length - s) <= eps * s && Math.Abs(cols[2].Length - s) <= eps * s
                && Math.Abs(cols[0] * cols[1]) <= eps * s * s && Math.Abs(cols[1] * cols[2]) <= eps * s * s
                && Math.Abs(cols[0] * cols[2]) <= eps * s * s;
        }

        /// <summary>Total area of the faces.</summary>
        public double GetArea()
        {
            double area = 0.0;
            foreach (BrepFace face in m_faces)
            {
                if (BrepMass.FaceMass(face, out double a, out _, out _))
                {
                    area += a;
                }
            }
            return area;
        }

        /// <summary>
        /// The closest point on the trimmed faces. ci is the face (s,t its surface parameters) or the edge (s the
        /// edge curve parameter) it lies on; normal is the face normal there. maximumDistance &gt; 0 limits the search.
        /// </summary>
        public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal)
        {
            closestPoint = Point3d.Unset;
            ci = ComponentIndex.Unset;
            s = t = RhinoMath.UnsetValue;
            normal = Vector3d.Unset;
            double best = double.MaxValue;
            BrepFace bestFace = null;
            BrepEdge bestEdge = null;
            double bu = 0.0, bv = 0.0;
            foreach (BrepFace face in m_faces)
            {
                face.Srf.ClosestPoint(testPoint, out double u, out double v);
                if (new FaceRegion(face).Classify(u, v, 1e-9) < 0)
                {
                    continue;
                }
                double d = testPoint.DistanceTo(face.Srf.PointAt(u, v));
                if (d < best)
                {
                    best = d;
                    bestFace = face;
                    bu = u;
                    bv = v;
                }
            }
            Point3d edgePoint = Point3d.Unset;
            foreach (BrepEdge edge in m_edges)
            {
                Point3d q = edge.m_seg.PointAt(edge.m_seg.ClosestParameter(testPoint));
                double d = testPoint.DistanceTo(q);
                if (d < best)
                {
                    best = d;
                    bestEdge = edge;
                    edgePoint = q;
                }
            }
            if (best == double.MaxValue || (maximumDistance > 0.0 && best > maximumDistance))
            {
                return false;
            }
            if (bestEdge != null)
            {
                closestPoint = edgePoint;
                ci = new ComponentIndex(ComponentIndexType.BrepEdge, bestEdge.m_index);
                bestEdge.ClosestPoint(edgePoint, out double te);
                s = te;
                BrepFace face = bestEdge.m_trims[0].Face;
                face.Srf.ClosestPoint(edgePoint, out double u, out double v);
                normal = face.NormalAt(u, v);
                return true;
            }
            closestPoint = bestFace.Srf.PointAt(bu, bv);
            ci = new ComponentIndex(ComponentIndexType.BrepFace, bestFace.m_index);
            s = bu;
            t = bv;
            normal = bestFace.NormalAt(bu, bv);
            return true;
        }

        /// <summary>The curves of a loop, in order, as one curve (a polycurve when there are several).</summary>
        internal static Curve JoinLoop(List<Curve> curves)
        {
            if (curves.Count == 0)
            {
                return null;
            }
            if (curves.Count == 1)
            {
                return curves[0];
            }
            // The pieces already run head to tail; a full circle (a seam loop's rim) is a piece like any other.
            var poly = new PolyCurve();
            double start = curves[0].Domain.T0;
            foreach (Curve c in curves)
            {
                poly.AppendSegment(c, new Interval(start, start + c.Domain.Length));
                start += c.Domain.Length;
            }
            return poly;
        }
    }
}
