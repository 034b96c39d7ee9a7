using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;

namespace lornenor.FeatureEngine
{
    /// <summary>
    /// Static geometry helpers shared by the feature engine and the generators.
    /// </summary>
    public static class GeometryCalculations
    {
        // ================= edge concavity ====================
        public static bool IsConcave(BrepEdge edge, List<string> Logs, bool getLog = false)
        {
            // A missing edge is treated as not concave rather than raising an error.
            if (edge == null) return false;

            // get the mid point of the edge
            double t = edge.Domain.Mid;

            // Tolerance or angle in radians to consider convex/concave/smooth
            double tolerance = 0.000001;

            // ConcavityAt compares adjacent face normals at that param
            Concavity concavity = edge.ConcavityAt(t, tolerance);

            // Logs is used only when getLog is true, so callers may pass null with logging off.
            if(getLog) Logs.Add($"Checking concavity for Edge {edge.EdgeIndex}: {concavity}");

            return (concavity == Concavity.Concave);
        }

        /// <summary>
        /// Alternative concavity test from sampled face normals. Face order matters because the
        /// tangent is oriented by face1's trim and swapping the faces flips the sign of the dot
        /// product.
        /// </summary>
        public static bool IsConcaveEdge(BrepEdge edge, BrepFace face1, BrepFace face2, List<string> Logs, bool getLog = false)
        {
            // find the normal angle  between two adjacent face
            // Mid-edge sample
            double t = edge.Domain.Mid;
            Point3d pt = edge.PointAt(t);

            // Closest parameters on each face (stable even on seams/trims)
            face1.ClosestPoint(pt, out double u1, out double v1);
            // Closest-point parameters are used rather than domain midpoints, so the normals are
            // sampled at the edge itself.
            face2.ClosestPoint(pt, out double u2, out double v2);

            Vector3d n1 = face1.NormalAt(u1, v1);
            Vector3d n2 = face2.NormalAt(u2, v2);

            if(getLog)
            {
                Logs.Add($"Checking concavity for Face {face1.FaceIndex} and Face {face2.FaceIndex} at Edge {edge.EdgeIndex}");
                Logs.Add($"  Normal1: {n1}");
                Logs.Add($"  Normal2: {n2}");
            }    

            // Edge tangent (any orientation), then align to face-1 traversal
            Vector3d tanEdge = edge.TangentAt(t);
            // Only the first trim of face1 on this edge is used; a seam edge used twice by face1
            // takes the first loop's orientation.
            foreach (var loop in face1.Loops)
            {
                var trim = loop.Trims.FirstOrDefault(tr => tr.Edge != null && tr.Edge.EdgeIndex == edge.EdgeIndex);
                if (trim != null)
                {
                    if (trim.IsReversed())
                    {
                        tanEdge = -tanEdge;
                        if(getLog) Logs.Add($"  tangent Reversed");
                    }    
                    break;
                }
            }

            // Left-hand side vector for face 1 along the edge
            Vector3d cross = Vector3d.CrossProduct(n1, tanEdge);
            // Example: n1=(0,0,1) and tanEdge=(1,0,0) give cross=(0,1,0); with n2=(0,-1,0) the dot
            // is -1, so the edge is concave. A zero dot (coplanar faces) counts as convex.
            double dotProduct = Vector3d.Multiply(cross, n2);
            if (getLog)
            {
                Logs.Add($"  tangent: {tanEdge}");
                Logs.Add($"  cross: {cross}");
                Logs.Add($"  dotProduct: {dotProduct}");
            }

            // If the left-hand vector dotted with the second normal is negative, the edge is concave
            return (dotProduct < 0);
        }

        // ================= Geometric Helpers =====================
        public static Vector3d GetFaceNormal(Brep faceBrep)
        {
            // Unset tells callers "no normal"; only the first face is sampled.
            if (faceBrep == null || faceBrep.Faces.Count == 0)
                return Vector3d.Unset;

            var face = faceBrep.Faces[0];
            var uDomain = face.Domain(0);
            var vDomain = face.Domain(1);
            Vector3d normal = face.NormalAt(uDomain.Mid, vDomain.Mid);
            // Unitize fails without error on a zero vector, which then comes back as zero.
            normal.Unitize();
            return normal;
        }

        public static bool IsCylindricalFace(BrepFace face)
        {
            return face.UnderlyingSurface().IsCylinder();
        }

        public static bool IsSphericalFace(BrepFace face)
        {
            return face.UnderlyingSurface().IsSphere();
        }
    }
}
