// Stand-in for Grasshopper (the host that loads the plug-in): GH_Path, the address of a branch in
// a data tree, e.g. {0} or {0;2}.
using System;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path : IComparable<GH_Path>
    {
        private readonly int[] indices;

        public GH_Path(int index)
        {
            indices = new[] { index };
        }

        /// <summary>Orders paths index by index; a path that is a prefix of another comes first.</summary>
        public int CompareTo(GH_Path other)
        {
            int count = Math.Min(indices.Length, other.indices.Length);
            for (int i = 0; i < count; i++)
            {
                int c = indices[i].CompareTo(other.indices[i]);
                if (c != 0)
                {
                    return c;
                }
            }
            return indices.Length.CompareTo(other.indices.Length);
        }

        public override string ToString()
        {
            return "{" + string.Join(";", indices) + "}";
        }
    }
}
