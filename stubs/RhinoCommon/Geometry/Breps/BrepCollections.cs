// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Collections lists of Brep components.
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Geometry.Collections
{
    public class BrepFaceList : IEnumerable<BrepFace>
    {
        private readonly IList<BrepFace> m_items;

        internal BrepFaceList(IList<BrepFace> items)
        {
            m_items = items;
        }

        public int Count => m_items.Count;

        public BrepFace this[int index] => m_items[index];

        public IEnumerator<BrepFace> GetEnumerator() => m_items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BrepEdgeList : IEnumerable<BrepEdge>
    {
        private readonly IList<BrepEdge> m_items;

        internal BrepEdgeList(IList<BrepEdge> items)
        {
            m_items = items;
        }

        public int Count => m_items.Count;

        public BrepEdge this[int index] => m_items[index];

        public IEnumerator<BrepEdge> GetEnumerator() => m_items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Unlike RhinoCommon's BrepLoopList, this stub has no Count or indexer, so its loops can only
    /// be enumerated.
    /// </summary>
    public class BrepLoopList : IEnumerable<BrepLoop>
    {
        private readonly IList<BrepLoop> m_items;

        internal BrepLoopList(IList<BrepLoop> items)
        {
            m_items = items;
        }

        public IEnumerator<BrepLoop> GetEnumerator() => m_items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BrepTrimList : IEnumerable<BrepTrim>
    {
        private readonly IList<BrepTrim> m_items;

        internal BrepTrimList(IList<BrepTrim> items)
        {
            m_items = items;
        }

        public int Count => m_items.Count;

        public BrepTrim this[int index] => m_items[index];

        public IEnumerator<BrepTrim> GetEnumerator() => m_items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Unlike RhinoCommon's BrepSurfaceList, this stub has no Count and can't be enumerated; only
    /// indexing works.
    /// </summary>
    public class BrepSurfaceList
    {
        private readonly IList<Surface> m_items;

        internal BrepSurfaceList(IList<Surface> items)
        {
            m_items = items;
        }

        public Surface this[int index] => m_items[index];
    }
}
