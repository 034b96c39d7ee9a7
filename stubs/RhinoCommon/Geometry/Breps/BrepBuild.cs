// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Brep construction (CreatePlanarBreps, JoinBreps, surfaces to Breps).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial class Brep
    {
        internal int AddSurface(Surface surface)
        {
            m_surfaces.Add(surface);
            return m_surfaces.Count - 1;
        }

        internal BrepFace AddFace(int surfaceIndex)
        {
            var face = new BrepFace(this, m_faces.Count, surfaceIndex);
            m_faces.Add(face);
            return face;
        }

        internal BrepLoop AddLoop(BrepFace face, BrepLoopType type)
        {
            var loop = new BrepLoop(this, face, type);
            face.m_loops.Add(loop);
            return loop;
        }

        internal int AddEdge(Seg3 seg)
        {
            m_edges.Add(new BrepEdge(this, m_edges.Count, seg, new List<BrepTrim>()));
            return m_edges.Count - 1;
        }

        internal BrepTrim AddTrim(BrepLoop loop, int edge, bool reversed, Seg2 uv)
        {
            var trim = new BrepTrim(this, loop, edge, reversed, uv);
            m_trims.Add(trim);
            loop.m_trims.Add(trim);
            m_edges[edge].m_trims.Add(trim);
            return trim;
        }

        /// <summary>
        /// A one-face Brep of an untrimmed surface. Its loop runs along v = v0, u = u1, v = v1 and u = u0; its
        /// edges are made in that order, and a surface closed in u has one seam edge used twice.
        /// </summary>
        internal static Brep FromSurface(Surface surface)
        {
            var brep = new Brep();
            BrepFace face = brep.AddFace(brep.AddSurface(surface));
            BrepLoop loop = brep.AddLoop(face, BrepLoopType.Outer);
            Interval u = surface.Domain(0), v = surface.Domain(1);
            Seg2 south = Seg2.Line(u.T0, v.T0, u.T1, v.T0);
            Seg2 east = Seg2.Line(u.T1, v.T0, u.T1, v.T1);
            Seg2 north = Seg2.Line(u.T1, v.T1, u.T0, v.T1);
            Seg2 west = Seg2.Line(u.T0, v.T1, u.T0, v.T0);
            int es = brep.AddEdge(surface.MapSegment(south));
            int ee = brep.AddEdge(surface.MapSegment(east));
            int en = brep.AddEdge(surface.MapSegment(north.Reversed()));
            int ew = surface.IsClosed(0) ? ee : brep.AddEdge(surface.MapSegment(west.Reversed()));
            brep.AddTrim(loop, es, false, south);
            brep.AddTrim(loop, ee, false, east);
            brep.AddTrim(loop, en, true, north);
            brep.AddTrim(loop, ew, true, west);
            return brep;
        }

        /// <summary>A new Brep holding copies of the given faces; their edges keep their relative order.</summary>
        internal Brep CopyFaces(IEnumerable<int> faceIndices)
        {
            var brep = new Brep();
            brep.AppendFaces(this, faceIndices.ToList());
            return brep;
        }

        private void AppendFaces(Brep source, List<int> faceIndices)
        {
            var edgeMap = new Dictionary<int, int>();
            var used = new SortedSet<int>();
            foreach (int f in faceIndices)
            {
                foreach (BrepLoop loop in source.m_faces[f].m_loops)
                {
                    foreach (BrepTrim trim in loop.m_trims)
                    {
                        used.Add(trim.m_edge);
                    }
                }
            }
            foreach (int e in used)
            {
                edgeMap[e] = AddEdge(source.m_edges[e].m_seg.Copy());
            }
            foreach (int f in faceIndices)
            {
                BrepFace sourceFace = source.m_faces[f];
                BrepFace face = AddFace(AddSurface(sourceFace.Srf.CopySurface()));
                face.m_reversed = sourceFace.m_reversed;
                foreach (BrepLoop sourceLoop in sourceFace.m_loops)
                {
                    BrepLoop loop = AddLoop(face, sourceLoop.m_type);
                    foreach (BrepTrim trim in sourceLoop.m_trims)
                    {
                        AddTrim(loop, edgeMap[trim.m_edge], trim.m_reversed, trim.m_uv);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a face over by reversing its surface's v direction (over the same domain) and its loops, so the
        /// face keeps OrientationIsReversed false, as Rhino's BrepFaceList.Flip(true) leaves it.
        /// </summary>
        internal void FlipFace(BrepFace face)
        {
            Surface surface = face.Srf;
            Interval v = surface.Domain(1);
            surface.ReverseV();
            foreach (BrepLoop loop in face.m_loops)
            {
                // Reversed, but still starting with the same trim.
                loop.m_trims.Reverse();
                loop.m_trims.Insert(0, loop.m_trims[loop.m_trims.Count - 1]);
                loop.m_trims.RemoveAt(loop.m_trims.Count - 1);
                foreach (BrepTrim trim in loop.m_trims)
                {
                    trim.m_uv = trim.m_uv.Mapped(1.0, 0.0, -1.0, v.T0 + v.T1).Reversed();
                    trim.m_reversed = !trim.m_reversed;
                }
            }
        }

        /// <summary>
        /// One planar face per outermost closed planar curve; curves inside it (in its plane) become its inner
        /// loops, and curves inside those start new faces. Each curve segment becomes an edge.
        /// </summary>
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            if (inputLoops == null)
            {
                return null;
            }
            var loops = new List<List<Seg3>>();
            var planes = new List<Plane>();
            foreach (Curve curve in inputLoops)
            {
                if (curve == null || !curve.IsClosed)
                {
                    continue;
                }
                List<Seg3> segs = Seg3.FromCurve(curve, tolerance);
                if (segs.Count == 0 || !TryGetLoopPlane(segs, tolerance, out Plane plane))
                {
                    continue;
                }
                loops.Add(segs);
                planes.Add(plane);
            }
            int n = loops.Count;
            var depth = new int[n];
            var parent = Enumerable.Repeat(-1, n).ToArray();
            var areas = new double[n];
            for (int i = 0; i < n; i++)
            {
                areas[i] = Math.Abs(LoopArea(loops[i].Select(new PlaneSurface(planes[i], new Interval(0, 1), new Interval(0, 1)).PullbackSegment)));
            }
            for (int j = 0; j < n; j++)
            {
                for (int i = 0; i < n; i++)
                {
                    if (i != j && areas[i] > areas[j] && Inside(loops[i], planes[i], loops[j][0].PointAt(0.5), tolerance))
                    {
                        depth[j]++;
                        if (parent[j] < 0 || areas[i] < areas[parent[j]])
                        {
                            parent[j] = i;
                        }
                    }
                }
            }
            var result = new List<Brep>();
            for (int i = 0; i < n; i++)
            {
                if (depth[i] % 2 != 0)
                {
                    continue;
                }
                var inner = Enumerable.Range(0, n).Where(j => parent[j] == i && depth[j] == depth[i] + 1).Select(j => loops[j]);
                result.Add(PlanarFace(loops[i], planes[i], inner));
            }
            return result.Count > 0 ? result.ToArray() : null;
        }

        /// <summary>The loop's plane, its normal turned so that the loop runs counter-clockwise around it.</summary>
        private static bool TryGetLoopPlane(List<Seg3> segs, double tolerance, out Plane plane)
        {
            var points = new List<Point3d>();
            foreach (Seg3 s in segs)
            {
                int k = s.IsArc ? 32 : 1;
                for (int i = 0; i < k; i++)
                {
                    points.Add(s.PointAt(i / (double)k));
                }
            }
            // Newell's normal of the polygon through the samples.
            var normal = new Vector3d(0, 0, 0);
            var centre = new Vector3d(0, 0, 0);
            for (int i = 0; i < points.Count; i++)
            {
                Point3d a = points[i], b = points[(i + 1) % points.Count];
                normal += new Vector3d((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
                centre += (Vector3d)a;
            }
            plane = Plane.Unset;
            if (!normal.Unitize())
            {
                return false;
            }
            Seg3 arc = segs.FirstOrDefault(s => s.IsArc);
            if (arc != null && Math.Abs(arc.Normal * normal) > 1.0 - 1e-9)
            {
                // An arc gives the exact normal.
                normal = arc.Normal * Math.Sign(arc.Normal * normal);
            }
            Point3d c = (Point3d)(centre / points.Count);
            if (points.Any(p => Math.Abs((p - c) * normal) > tolerance))
            {
                return false;
            }
            plane = FrameFor(c, normal);
            return true;
        }

        /// <summary>
        /// The plane with the given normal through the point: x along the world x axis (or the y axis when the
        /// normal is near x), origin nearest the world origin, so (u,v) are near world coordinates.
        /// </summary>
        internal static Plane FrameFor(Point3d onPlane, Vector3d normal)
        {
            Vector3d x = Vector3d.XAxis - normal * normal.X;
            if (x.Length < 0.5)
            {
                x = Vector3d.YAxis - normal * normal.Y;
            }
            x.Unitize();
            Vector3d y = Vector3d.CrossProduct(normal, x);
            Point3d origin = Point3d.Origin + normal * (((Vector3d)onPlane) * normal);
            return new Plane(origin, x, y);
        }

        private static double LoopArea(IEnumerable<Seg2> segs)
        {
            double area = 0.0;
            foreach (Seg2 s in segs)
            {
                s.Integrals(out double a, out _, out _, out _, out _);
                area += a;
            }
            return area;
        }

        private static bool Inside(List<Seg3> loop, Plane plane, Point3d p, double tolerance)
        {
            if (Math.Abs((p - plane.Origin) * plane.ZAxis) > tolerance)
            {
                return false;
            }
            var srf = new PlaneSurface(plane, new Interval(0, 1), new Interval(0, 1));
            plane.ClosestParameter(p, out double u, out double v);
            double angle = loop.Sum(s => srf.PullbackSegment(s).WindingAngle(u, v));
            return Math.Abs(angle) > Math.PI;
        }

        private static Brep PlanarFace(List<Seg3> outer, Plane plane, IEnumerable<List<Seg3>> inners)
        {
            var probe = new PlaneSurface(plane, new Interval(0, 1), new Interval(0, 1));
            List<Seg2> outerUv = outer.Select(probe.PullbackSegment).ToList();
            BoundingBox box = BoundingBox.Empty;
            Transform toPlane = Rhino.Geometry.Transform.PlaneToPlane(plane, Plane.WorldXY);
            foreach (Seg3 s in outer)
            {
                box.Union(s.Transformed(toPlane).GetBoundingBox());
            }
            var brep = new Brep();
            var surface = new PlaneSurface(plane, new Interval(box.Min.X, box.Max.X), new Interval(box.Min.Y, box.Max.Y));
            BrepFace face = brep.AddFace(brep.AddSurface(surface));
            AddPlanarLoop(brep, face, BrepLoopType.Outer, outer, outerUv);
            foreach (List<Seg3> inner in inners)
            {
                List<Seg3> segs = inner;
                List<Seg2> uv = inner.Select(probe.PullbackSegment).ToList();
                if (LoopArea(uv) > 0.0)
                {
                    // Inner loops run clockwise in the parameter plane.
                    segs = segs.Select(s => s.Reversed()).Reverse().ToList();
                    uv = uv.Select(s => s.Reversed()).Reverse().ToList();
                }
                AddPlanarLoop(brep, face, BrepLoopType.Inner, segs, uv);
            }
            return brep;
        }

        private static void AddPlanarLoop(Brep brep, BrepFace face, BrepLoopType type, List<Seg3> segs, List<Seg2> uv)
        {
            BrepLoop loop = brep.AddLoop(face, type);
            for (int i = 0; i < segs.Count; i++)
            {
                brep.AddTrim(loop, brep.AddEdge(segs[i]), false, uv[i]);
            }
        }

        /// <summary>
        /// Joins the Breps along coincident naked edges (edges must match end to end). The earlier edge survives,
        /// both faces' trims use it, and each face keeps its loops. Faces are turned to agree with their
        /// neighbours, and a closed result is turned so that its normals point outwards. One Brep is returned per
        /// connected set of faces.
        /// </summary>
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            if (brepsToJoin == null)
            {
                return null;
            }
            var all = new Brep();
            foreach (Brep b in brepsToJoin)
            {
                if (b != null)
                {
                    all.AppendFaces(b, Enumerable.Range(0, b.m_faces.Count).ToList());
                }
            }
            if (all.m_faces.Count == 0)
            {
                return null;
            }
            all.MergeEdges(tolerance);
            List<List<int>> components = all.OrientFaces();
            if (components.Count == 1)
            {
                return new[] { all };
            }
            return components.Select(c => all.CopyFaces(c)).ToArray();
        }

        private void MergeEdges(double tolerance)
        {
            var alive = Enumerable.Repeat(true, m_edges.Count).ToArray();
            for (int j = 0; j < m_edges.Count; j++)
            {
                if (m_edges[j].m_trims.Count != 1)
                {
                    continue;
                }
                for (int i = 0; i < j; i++)
                {
                    BrepEdge a = m_edges[i], b = m_edges[j];
                    if (!alive[i] || a.m_trims.Count != 1 || !a.m_seg.Coincides(b.m_seg, tolerance, out bool reversed))
                    {
                        continue;
                    }
                    if (a.m_seg.IsClosed && a.m_seg.P0.DistanceTo(b.m_seg.P0) > tolerance
                        && a.m_trims[0].m_loop.m_trims.Count == 1 && b.m_trims[0].m_loop.m_trims.Count > 1)
                    {
                        // A closed edge takes the seam point of the loop that has other trims meeting it there.
                        a = new BrepEdge(this, i, a.m_seg.Reseamed(b.m_seg.P0), a.m_trims);
                        m_edges[i] = a;
                    }
                    BrepTrim trim = b.m_trims[0];
                    trim.m_edge = i;
                    trim.m_reversed ^= reversed;
                    a.m_trims.Add(trim);
                    b.m_trims.Clear();
                    alive[j] = false;
                    break;
                }
            }
            var map = new int[m_edges.Count];
            var kept = new List<BrepEdge>();
            for (int i = 0; i < m_edges.Count; i++)
            {
                map[i] = alive[i] ? kept.Count : -1;
                if (alive[i])
                {
                    m_edges[i].m_index = kept.Count;
                    kept.Add(m_edges[i]);
                }
            }
            m_edges.Clear();
            m_edges.AddRange(kept);
            foreach (BrepTrim trim in m_trims)
            {
                trim.m_edge = map[trim.m_edge];
            }
        }

        /// <summary>
        /// Turns faces so that each shared edge is run in opposite directions by its two faces, then turns each
        /// closed connected set outwards. Returns the connected sets of face indices.
        /// </summary>
        private List<List<int>> OrientFaces()
        {
            var component = Enumerable.Repeat(-1, m_faces.Count).ToArray();
            var components = new List<List<int>>();
            for (int start = 0; start < m_faces.Count; start++)
            {
                if (component[start] >= 0)
                {
                    continue;
                }
                var members = new List<int> { start };
                component[start] = components.Count;
                var queue = new Queue<int>();
                queue.Enqueue(start);
                while (queue.Count > 0)
                {
                    BrepFace face = m_faces[queue.Dequeue()];
                    foreach (BrepTrim trim in face.m_loops.SelectMany(l => l.m_trims).ToList())
                    {
                        foreach (BrepTrim other in m_edges[trim.m_edge].m_trims.ToList())
                        {
                            BrepFace neighbour = other.Face;
                            if (neighbour == face || component[neighbour.m_index] >= 0)
                            {
                                continue;
                            }
                            if ((trim.m_reversed ^ face.m_reversed) == (other.m_reversed ^ neighbour.m_reversed))
                            {
                                FlipFace(neighbour);
                            }
                            component[neighbour.m_index] = components.Count;
                            members.Add(neighbour.m_index);
                            queue.Enqueue(neighbour.m_index);
                        }
                    }
                }
                components.Add(members);
                bool closed = members.All(f => m_faces[f].m_loops.All(l => l.m_trims.All(t => m_edges[t.m_edge].m_trims.Count == 2)));
                if (closed)
                {
                    double flux = 0.0;
                    foreach (int f in members)
                    {
                        if (BrepMass.FaceMass(m_faces[f], out _, out _, out double faceFlux))
                        {
                            flux += faceFlux;
                        }
                    }
                    if (flux < 0.0)
                    {
                        foreach (int f in members)
                        {
                            FlipFace(m_faces[f]);
                        }
                    }
                }
            }
            return components;
        }
    }
}
