// Stand-in for Grasshopper (the host that loads the plug-in): DataTree<T>, the data tree that
// components build for tree outputs.
using System.Collections;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;

namespace Grasshopper
{
    /// <summary>
    /// Lists of items, each under a path; the branches are kept in path order.
    /// </summary>
    public class DataTree<T> : IGH_DataTree
    {
        private readonly GH_Structure<T> structure = new GH_Structure<T>();

        public DataTree()
        {
        }

        public IList<GH_Path> Paths => structure.Paths;

        /// <summary>Adds an item to the end of the branch at the path, creating the branch if needed.</summary>
        public void Add(T data, GH_Path path)
        {
            structure.Append(data, path);
        }

        public void AddRange(IEnumerable<T> data, GH_Path path)
        {
            structure.AppendRange(data, path);
        }

        /// <summary>The branch at the path (the list itself), or null when it doesn't exist.</summary>
        public List<T> Branch(GH_Path path)
        {
            return structure.get_Branch(path);
        }

        IList IGH_DataTree.Branch(GH_Path path)
        {
            return Branch(path);
        }
    }
}
