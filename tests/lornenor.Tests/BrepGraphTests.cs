/*
 * Builds the face graph of the test block with BrepGraph.Build and checks what each node records
 * for later feature extraction: planarity, area, normal, outer and inner loop edge indices and
 * concave edge indices. Nodes are looked up by face index through NodesByIndex, so the assertions
 * depend on the face numbering that TestPart.MakeBlock produces.
 */
using System.Collections.Generic;
using System.Linq;
using lornenor.FeatureEngine;
using Rhino.Geometry;
using Xunit;

namespace lornenor.Tests
{
    /// <summary>
    /// The graph that feature extraction starts from, built on the test block.
    /// </summary>
    public class BrepGraphTests
    {
        [Fact]
        public void BuildGivesFacesLoopsAndConcaveEdgesOfTheBlock()
        {
            Brep block = TestPart.MakeBlock();
            var graph = BrepGraph.Build(block, new List<string>());
            Assert.Equal(16, graph.Nodes.Count);

            FaceNode top = graph.NodesByIndex[7], hole = graph.NodesByIndex[8], pocketFloor = graph.NodesByIndex[13];
            Assert.True(top.IsPlanar);
            Assert.False(hole.IsPlanar);
            // The top is the 100 x 45 rectangle less the 25 x 25 pocket opening and the circles of
            // radius 4 (hole, π·16) and 8 (boss foot, π·64): 4500 − 625 − 80π ≈ 3623.67.
            Assert.Equal(100 * 45 - 25 * 25 - System.Math.PI * (16 + 64), top.Area, 3);
            // The hole wall is a cylinder of radius 4 and height 40, so its area is 2πrh ≈
            // 1005.31.
            Assert.Equal(2 * System.Math.PI * 4 * 40, hole.Area, 3);
            Assert.True(top.Normal.IsParallelTo(Vector3d.ZAxis) == 1);
            Assert.True(graph.NodesByIndex[2].Normal.IsParallelTo(-Vector3d.ZAxis) == 1);
            Assert.Equal(4, top.OuterLoopEdgeIndices.Count);
            Assert.Equal(3, top.InnerLoopEdgeIndices.Count);
            Assert.Single(graph.NodesByIndex[2].InnerLoopEdgeIndices);

            // Concave where the pocket walls meet the floor, the boss meets the top, and at the
            // step's inside corner; every other edge is convex.
            Assert.Equal(4, pocketFloor.ConcaveEdgeIndices.Count);
            // The back face 3 counts as a surface contour and the pocket floor does not.
            Assert.True(FaceNode.IsSurfaceContour(graph.NodesByIndex[3]));
            Assert.False(FaceNode.IsSurfaceContour(pocketFloor));
            int bossFoot = graph.NodesByIndex[14].ConcaveEdgeIndices.Single();
            // An edge between two faces shows up in both nodes' concave lists, as here for the
            // boss foot and for the step corner below.
            Assert.Contains(bossFoot, top.ConcaveEdgeIndices);
            int stepCorner = graph.NodesByIndex[5].ConcaveEdgeIndices.Single();
            Assert.Equal(new[] { stepCorner }, graph.NodesByIndex[6].ConcaveEdgeIndices);
            Assert.Empty(hole.ConcaveEdgeIndices);
            // Distinct is needed because shared edges are listed by both neighbouring faces, so
            // without it the count would be higher than 10.
            var concave = graph.Nodes.SelectMany(n => n.ConcaveEdgeIndices).Distinct().ToList();
            Assert.Equal(10, concave.Count);
        }
    }
}
