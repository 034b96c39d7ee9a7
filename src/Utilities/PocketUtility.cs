using Rhino.Geometry;
using System.Collections.Generic;
using lornenor.ToolDataModels;

namespace lornenor.Utilities
{
    /// <summary>
    /// Shared utility methods for pocket-related feature analysis and tool selection.
    /// </summary>
    public static class PocketUtility
    {
        /// <summary>
        /// Classifies input tools into drill and endmill categories.
        /// </summary>
        public static void ClassifyTools(List<ToolDefinition> tools,
            out List<ToolDefinition> drillTools,
            out List<ToolDefinition> endMillTools)
        {
            // Both lists are always created, so an empty input gives two empty lists, not null.
            drillTools = new List<ToolDefinition>();
            endMillTools = new List<ToolDefinition>();

            foreach (var tool in tools)
            {
                // Tools whose type is neither Drill nor Endmill go into neither list and are
                // dropped.
                if (tool.Physical.Type == DataModels.ToolType.Drill)
                    drillTools.Add(tool);
                else if (tool.Physical.Type == DataModels.ToolType.Endmill)
                    endMillTools.Add(tool);
            }
        }

        /// <summary>
        /// Finds a drill tool matching the outer boundary.
        /// Returns null if the base face has an inner loop or no drill matches.
        /// </summary>
        public static ToolDefinition FindMatchingDrill(
            Curve outerCurve, BrepFace baseFace,
            List<ToolDefinition> drillTools, out Point3d circleCenter)
        {
            // Set first so that the early return on an inner loop still leaves circleCenter as
            // Unset.
            circleCenter = Point3d.Unset;

            // Check if loop has an inner trim (hole in the face)
            foreach (BrepLoop loop in baseFace.Loops)
            {
                // Any inner loop means the base face has a hole in it, so no drill is chosen.
                if (loop.LoopType == BrepLoopType.Inner)
                    return null;
            }

            return HoleUtility.FindMatchingDrill(outerCurve, drillTools, out circleCenter);
        }

        /// <summary>
        /// Computes pocket depth as the distance between the base face centroid
        /// and the pocket edge loop centroid.
        /// </summary>
        public static double ComputePocketDepth(BrepFace baseFace, Curve pocketEdgeLoopCurve)
        {
            // A missing curve or a failed area computation gives a depth of 0 rather than an
            // exception.
            if (pocketEdgeLoopCurve == null)
                return 0.0;

            var baseFaceProps = AreaMassProperties.Compute(baseFace);
            if (baseFaceProps == null)
                return 0.0;

            var pocketLoopProps = AreaMassProperties.Compute(pocketEdgeLoopCurve);
            if (pocketLoopProps == null)
                return 0.0;

            // This is the straight distance between the centroids, so any sideways offset adds to
            // it. A base centroid at (0,0,0) and a loop centroid at (3,0,4) give a depth of 5, not
            // 4.
            return baseFaceProps.Centroid.DistanceTo(pocketLoopProps.Centroid);
        }

        /// <summary>
        /// Computes the pocket axis vector by normalizing the face normal,
        /// replaced by the direction from the base face centroid to the
        /// pocket edge loop centroid when both can be computed.
        /// </summary>
        public static Vector3d ComputePocketAxis(Vector3d faceNormal, BrepFace baseFace, Curve pocketEdgeLoopCurve)
        {
            // The unit face normal is kept when the curve is null or either area computation
            // fails.
            Vector3d axis = faceNormal;
            axis.Unitize();

            if (pocketEdgeLoopCurve != null)
            {
                var pocketLoopProps = AreaMassProperties.Compute(pocketEdgeLoopCurve);
                if (pocketLoopProps != null)
                {
                    var baseFaceProps = AreaMassProperties.Compute(baseFace);
                    if (baseFaceProps != null)
                    {
                        // This points from the base face toward the edge loop. If the centroids
                        // coincide, the difference is a zero vector that Unitize cannot scale, so
                        // the axis stays zero.
                        axis = pocketLoopProps.Centroid - baseFaceProps.Centroid;
                        axis.Unitize();
                    }
                }
            }

            return axis;
        }
    }
}
