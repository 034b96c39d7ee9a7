using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;

namespace lornenor.FeatureEngine
{
    /// <summary>
    /// A graph representation of a B-rep
    /// </summary>
    public class BrepGraph
    {
        /// <summary>
        /// Nodes in the graph correspond to faces
        /// </summary>
        public List<FaceNode> Nodes { get; set; } = new List<FaceNode>();

        /// <summary>
        /// Nodes are indexed by face index
        /// </summary>
        public Dictionary<int, FaceNode> NodesByIndex { get; set; } = new Dictionary<int, FaceNode>();

        /// <summary>
        /// Build a BrepGraph from a Rhino Brep
        /// </summary>
        /// <param name="brep"></param>
        /// <param name="Logs"></param>
        /// <returns></returns>
        public static BrepGraph Build(Brep brep, List<string> Logs)
        {
            // Builds one node per face, with edge lists, loop lists and concavity split. Face
            // order follows brep.Faces, so Nodes index matches FaceIndex only when faces are
            // numbered 0..n-1 in order.
            BrepGraph brepGraph = new BrepGraph();
            // Logging stays off here because IsConcave runs once per face per adjacent edge, so a
            // shared edge would be logged twice.
            bool getLog = false;
            foreach (var face in brep.Faces)
            {
                FaceNode node = new FaceNode { FaceIndex = face.FaceIndex, IsPlanar = face.IsPlanar() };

                // Compute can return null for degenerate faces; Area then stays 0 and the node
                // sorts last in GetNodesByAreaDescending.
                AreaMassProperties amp = AreaMassProperties.Compute(face);
                if (amp != null)
                {
                    node.Area = amp.Area;
                }

                // get size
                face.GetSurfaceSize(out double width, out double height);
                Interval U = face.Domain(0);
                Interval V = face.Domain(1);
                // The normal at the domain midpoint may lie outside the trimmed region on heavily
                // trimmed faces, and it is not unitized here.
                node.Normal = face.NormalAt(U.Mid, V.Mid);

                foreach (var loop in face.Loops)
                {
                    if (loop.LoopType == BrepLoopType.Outer)
                    {
                        foreach (var trim in loop.Trims)
                        {
                            // Singular trims (collapsed to a point, such as at a cone apex) have
                            // no edge and are skipped.
                            if (trim.Edge != null)
                            {
                                node.OuterLoopEdgeIndices.Add(trim.Edge.EdgeIndex);
                            }
                        }
                    }
                    else if (loop.LoopType == BrepLoopType.Inner)
                    {
                        // Each hole keeps its own edge list, so separate holes stay
                        // distinguishable for per-hole features.
                        List<int> innerLoopEdgeIndices = new List<int>();
                        foreach (var trim in loop.Trims)
                        {
                            if (trim.Edge != null)
                            {
                                innerLoopEdgeIndices.Add(trim.Edge.EdgeIndex);
                            }
                        }
                        node.InnerLoopEdgeIndices.Add(innerLoopEdgeIndices);
                    }
                }

                int[] edgeIndices = face.AdjacentEdges();
                node.EdgeIndices.AddRange(edgeIndices);

                // An edge shared by two faces is classified once per face; both nodes get the same
                // result because ConcavityAt depends only on the edge.
                foreach (var edgeIndex in edgeIndices)
                {
                    BrepEdge edge = brep.Edges[edgeIndex];
                    // A null edge or any non-concave result, including tangent or unknown, counts
                    // as convex.
                    bool IsConcave = GeometryCalculations.IsConcave(edge, Logs, getLog);
                    if (!IsConcave)
                    {
                        node.ConvexEdgeIndices.Add(edgeIndex);
                    }
                    else 
                    { 
                        node.ConcaveEdgeIndices.Add(edgeIndex);
                    }

                    int[] connectedFaceIndices = edge.AdjacentFaces();
                    foreach (var connectedFaceIndex in connectedFaceIndices)
                    {
                        // Skipping the face's own index keeps a face off its own neighbour list at
                        // seam edges, and the Contains check drops duplicates when two faces share
                        // several edges.
                        if (connectedFaceIndex != face.FaceIndex && !node.ConnectedFaceIndices.Contains(connectedFaceIndex))
                        {
                            node.ConnectedFaceIndices.Add(connectedFaceIndex);
                        }
                    }
                }
                brepGraph.Nodes.Add(node);
                // The indexer overwrites, so a repeated FaceIndex would keep only the last node in
                // NodesByIndex while both stay in Nodes.
                brepGraph.NodesByIndex[face.FaceIndex] = node;
            }
            return brepGraph;
        }

        /// <summary>
        /// Return nodes ordered by area (descending)
        /// </summary>
        /// <returns></returns>
        public IEnumerable<FaceNode> GetNodesByAreaDescending()
        {
            // The ordering is lazy and stable, so equal areas keep face order and the order
            // follows Nodes as it is when enumerated.
            return Nodes.OrderByDescending(n => n.Area);
        }
    }

    /// <summary>
    /// A node in a mold graph corresponds to a face in a mold. It stores information about the
    /// face such as its area, whether it is planar, and what geometric features it participates in.
    /// </summary>
    public class FaceNode
    {
        /// <summary>
        /// The index of the face in the brep
        /// </summary>
        public int FaceIndex { get; set; }

        /// <summary>
        /// Graph Nodes correspond to the faces
        /// </summary>
        public List<int> ConnectedFaceIndices { get; set; } = new List<int>();

        /// <summary>
        /// Edges are stored as indices reference the BrepEdge
        /// </summary>
        public List<int> EdgeIndices { get; set; } = new List<int>();

        /// <summary>
        /// List of concave edge indices
        /// </summary>
        public List<int> ConcaveEdgeIndices { get; set; } = new List<int>();

        /// <summary>
        /// List of convex edge indices
        /// </summary>
        public List<int> ConvexEdgeIndices { get; set; } = new List<int>();

        /// <summary>
        /// List of outer loop edge indices
        /// </summary>
        public List<int> OuterLoopEdgeIndices { get; set; } = new List<int>();

        /// <summary>
        /// List of inner loop edge indices (holes)
        /// </summary>
        public List<List<int>> InnerLoopEdgeIndices { get; set; } = new List<List<int>>();

        /// <summary>
        /// If an inner loop exists, the face has holes
        /// </summary>
        public bool HasInnerLoops => InnerLoopEdgeIndices.Count > 0;

        /// <summary>
        /// Check if planar
        /// </summary>
        public bool IsPlanar { get; set; }

        /// <summary>
        /// Area of the face
        /// </summary>
        public double Area { get; set; }

        /// <summary>
        /// Surface normal
        /// </summary>
        public Vector3d Normal { get; set; }

        /// <summary>
        /// Flag to indicate if this node is already assigned to a feature
        /// </summary>
        public bool IsAssigned { get; set; }

        /// <summary>
        /// The feature type assigned to this face.
        /// </summary>
        public FeatureType FeatureType { get; set; }

        //============= Face Type Evaluation =====================
        /// <summary>
        /// Check if the face is a surface contour face.
        /// 
        /// A face is considered a surface contour when it has no concave
        /// boundaries at all - neither on the outer loop nor on any inner loops.
        /// The outer loop border is fully convex/flat.
        /// </summary>
        public static bool IsSurfaceContour(FaceNode faceNode)
        {
            // Check outer loop: every edge must be convex (not concave)
            foreach (int edgeIdx in faceNode.OuterLoopEdgeIndices)
            {
                // A loop edge counts only if it is in ConcaveEdgeIndices, so edges without an edge
                // index never block a contour.
                if (faceNode.ConcaveEdgeIndices.Contains(edgeIdx))
                {
                    return false;
                }
            }

            // Check inner loops (holes): every edge must also be convex
            foreach (var innerLoop in faceNode.InnerLoopEdgeIndices)
            {
                foreach (int edgeIdx in innerLoop)
                {
                    if (faceNode.ConcaveEdgeIndices.Contains(edgeIdx))
                    {
                        return false;
                    }
                }
            }

            // All edges are convex -> this is a surface contour
            return true;
        }
    }
}
