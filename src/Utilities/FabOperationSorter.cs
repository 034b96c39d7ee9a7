/*
 * Orders fabrication operations first by type bucket: Saw, then Drill, Route, Surface, and finally
 * FiveAxis with any other type. Within each bucket, operations are grouped by tool name, and each
 * tool group is ordered by greedy nearest neighbour. One running position starts at the world
 * origin and carries across all groups. Each group therefore begins with the operation closest to
 * where the previous group ended. All distances use a single representative point per operation
 * from GetOperationPosition.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using lornenor.DataModels;

namespace lornenor.Utilities
{
    /// <summary>
    /// Sorts FabOperations for optimal biesse machine throughput.
    /// Ordering: Saw → Drill → Route → Surface
    /// Within each type: sort by nearest-neighbor from parent face origin.
    /// </summary>
    public static class FabOperationSorter
    {
        public static List<FabOperation> Sort(List<FabOperation> ops)
        {
            // A null input gives a new empty list. An input with 0 or 1 operations is returned as
            // the same list instance; otherwise a new list is built.
            if (ops == null || ops.Count <= 1)
                return ops ?? new List<FabOperation>();

            // Group by type, then nearest-neighbor sort each group
            var byType = new Dictionary<int, List<FabOperation>>
            {
                { 0, new List<FabOperation>() }, { 1, new List<FabOperation>() },
                { 2, new List<FabOperation>() }, { 3, new List<FabOperation>() },
                { 4, new List<FabOperation>() }
            };

            foreach (FabOperation op in ops)
            {
                // Unrecognized types share bucket 4 with FiveAxis, and the buckets are drained in
                // order 0 to 4.
                int priority = GetTypePriority(op.OperationType);
                byType[priority].Add(op);
            }

            var result = new List<FabOperation>();
            Point3d currentPos = Point3d.Origin;

            for (int p = 0; p <= 4; p++)
            {
                var group = byType[p];
                if (group.Count == 0) continue;

                // Nested sort: group by tool first to minimize spindle swaps
                var byTool = new Dictionary<string, List<FabOperation>>();
                foreach (FabOperation op in group)
                {
                    // Operations with no tool all fall into one "unknown" group.
                    string toolName = op.Tool?.GetBiesseToolName() ?? "unknown";
                    if (!byTool.ContainsKey(toolName))
                        byTool[toolName] = new List<FabOperation>();
                    byTool[toolName].Add(op);
                }

                foreach (var toolGroup in byTool.Values)
                {
                    // Within tool group: sort by nearest-neighbor from currentPos
                    var sorted = SortByNearestNeighbor(toolGroup, currentPos);
                    result.AddRange(sorted);

                    // Advance currentPos to end of last sorted operation
                    if (sorted.Count > 0)
                    {
                        // The next group starts from this operation's representative point: a saw
                        // line's midpoint, a drill position, or a route's start, rather than where
                        // the cut actually ends.
                        currentPos = GetOperationPosition(sorted[sorted.Count - 1]);
                    }
                }
            }

            return result;
        }

        private static int GetTypePriority(OperationType type)
        {
            switch (type)
            {
                case OperationType.Saw:      return 0;
                case OperationType.Drill:    return 1;
                case OperationType.Route:    return 2;
                case OperationType.Surface:  return 3;
                case OperationType.FiveAxis: return 4;
                default:                     return 4;
            }
        }

        private static Point3d GetOperationPosition(FabOperation op)
        {
            switch (op)
            {
                // A saw line's midpoint is used; a route without a source curve counts as sitting
                // at the origin.
                case SawOp saw:       return saw.CutLine.PointAt(0.5);
                case DrillOp drill:   return drill.Position;
                case RouteOp route:   return route.SourceCurve?.PointAtStart ?? Point3d.Origin;
                case SurfaceOp surf:  return surf.StartPosition;
                case FiveAxisOp fa:   return fa.StartPosition;
                default:              return Point3d.Origin;
            }
        }

        private static List<FabOperation> SortByNearestNeighbor(
            List<FabOperation> ops, Point3d start)
        {
            // Zero or one operation is copied without any distance checks.
            if (ops.Count <= 1) return new List<FabOperation>(ops);

            var remaining = new List<FabOperation>(ops);
            var sorted    = new List<FabOperation>(ops.Count);
            Point3d current = start;

            while (remaining.Count > 0)
            {
                int nearestIdx = 0;
                // The closest remaining operation is picked each round, with strict < keeping the
                // earlier one on ties. For example, from (0,0,0) with ops at (10,0), (2,0) and
                // (5,0), the order is (2,0), (5,0), (10,0).
                double nearestDist = current.DistanceTo(GetOperationPosition(remaining[0]));

                for (int i = 1; i < remaining.Count; i++)
                {
                    double dist = current.DistanceTo(GetOperationPosition(remaining[i]));
                    if (dist < nearestDist)
                    {
                        nearestDist = dist;
                        nearestIdx = i;
                    }
                }

                sorted.Add(remaining[nearestIdx]);
                current = GetOperationPosition(remaining[nearestIdx]);
                remaining.RemoveAt(nearestIdx);
            }

            return sorted;
        }
    }
}
