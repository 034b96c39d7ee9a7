// Stand-in for Grasshopper (the host that loads the plug-in): GH_Structure<T>, the data tree that
// parameters hold and tree access hands out, and the untyped views IGH_Structure and IGH_DataTree.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel.Data
{
    /// <summary>A data tree seen without its item type.</summary>
    public interface IGH_Structure
    {
        /// <summary>The branch paths, in ascending order.</summary>
        IList<GH_Path> Paths { get; }

        /// <summary>The number of items in all branches, nulls included.</summary>
        int DataCount { get; }

        /// <summary>The items of the branch at the path, or null when there is no such branch.</summary>
        IList get_Branch(GH_Path path);

        /// <summary>All items, branch by branch in path order.</summary>
        IEnumerable<object> AllData(bool skipNulls);
    }

    /// <summary>A DataTree&lt;T&gt; seen without its item type.</summary>
    public interface IGH_DataTree
    {
        IList<GH_Path> Paths { get; }

        IList Branch(GH_Path path);
    }

    /// <summary>
    /// Lists of items, each under a path; the branches are kept in path order.
    /// </summary>
    public class GH_Structure<T> : IGH_Structure
    {
        private readonly SortedDictionary<GH_Path, List<T>> branches = new SortedDictionary<GH_Path, List<T>>();

        public GH_Structure()
        {
        }

        public IList<GH_Path> Paths => branches.Keys.ToList();

        public int DataCount => branches.Values.Sum(branch => branch.Count);

        public bool PathExists(GH_Path path)
        {
            return branches.ContainsKey(path);
        }

        /// <summary>The branch at the path (the list itself, not a copy), or null when it doesn't exist.</summary>
        public List<T> get_Branch(GH_Path path)
        {
            return branches.TryGetValue(path, out var branch) ? branch : null;
        }

        IList IGH_Structure.get_Branch(GH_Path path)
        {
            return get_Branch(path);
        }

        /// <summary>The branch at the path, created empty when it doesn't exist.</summary>
        public List<T> EnsurePath(GH_Path path)
        {
            if (!branches.TryGetValue(path, out var branch))
            {
                branch = new List<T>();
                branches.Add(path, branch);
            }
            return branch;
        }

        public void Append(T data, GH_Path path)
        {
            EnsurePath(path).Add(data);
        }

        public void AppendRange(IEnumerable<T> data, GH_Path path)
        {
            EnsurePath(path).AddRange(data);
        }

        public IEnumerable<T> AllData(bool skipNulls)
        {
            foreach (var branch in branches.Values)
            {
                foreach (var item in branch)
                {
                    if (!skipNulls || item != null)
                    {
                        yield return item;
                    }
                }
            }
        }

        IEnumerable<object> IGH_Structure.AllData(bool skipNulls)
        {
            return AllData(skipNulls).Select(item => (object)item);
        }

        public void Clear()
        {
            branches.Clear();
        }
    }
}
