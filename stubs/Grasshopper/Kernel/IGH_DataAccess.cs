// Stand-in for Grasshopper (the host that loads the plug-in): IGH_DataAccess, through which
// SolveInstance reads its inputs and sets its outputs, and the host's implementation of it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);

        bool GetData<T>(string name, ref T destination);

        bool GetDataList<T>(int index, List<T> list);

        bool GetDataList<T>(string name, List<T> list);

        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;

        bool SetData(int index, object data);

        bool SetData(string name, object data);

        bool SetDataList(int index, IEnumerable data);

        bool SetDataTree(int index, IGH_DataTree tree);

        bool SetDataTree(int index, IGH_Structure tree);
    }

    /// <summary>
    /// One solve's access to a component's parameters. Inputs give the data put on them, or their
    /// default value when nothing was put on; item access reads the first item, list access all
    /// items, tree access the whole tree. Outputs take what the solve sets, as it is, under path {0}
    /// for items and lists.
    /// </summary>
    internal sealed class GH_ComponentDataAccess : IGH_DataAccess
    {
        private readonly GH_Component component;

        public GH_ComponentDataAccess(GH_Component component)
        {
            this.component = component;
        }

        public bool GetData<T>(int index, ref T destination)
        {
            var data = Collect(index);
            if (data == null)
            {
                return false;
            }
            object item = data.AllData(false).First();
            if (item == null)
            {
                return false;
            }
            if (!Cast(item, out T value))
            {
                return false;
            }
            destination = value;
            return true;
        }

        public bool GetData<T>(string name, ref T destination)
        {
            return GetData(IndexOf(component.Params.Input, name), ref destination);
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            var data = Collect(index);
            if (data == null)
            {
                return false;
            }
            list.Clear();
            foreach (object item in data.AllData(true))
            {
                if (Cast(item, out T value))
                {
                    list.Add(value);
                }
            }
            return true;
        }

        public bool GetDataList<T>(string name, List<T> list)
        {
            return GetDataList(IndexOf(component.Params.Input, name), list);
        }

        /// <summary>Null items, and items that don't convert, are kept in their branch as nulls.</summary>
        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            var data = Collect(index);
            if (data == null)
            {
                return false;
            }
            foreach (var path in data.Paths)
            {
                var branch = tree.EnsurePath(path);
                foreach (object item in data.get_Branch(path))
                {
                    branch.Add(item != null && Cast(item, out T value) ? value : default);
                }
            }
            return true;
        }

        public bool SetData(int index, object data)
        {
            Output(index).Append(data, new GH_Path(0));
            return true;
        }

        public bool SetData(string name, object data)
        {
            return SetData(IndexOf(component.Params.Output, name), data);
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            var branch = Output(index).EnsurePath(new GH_Path(0));
            if (data != null)
            {
                branch.AddRange(data.Cast<object>());
            }
            return true;
        }

        public bool SetDataTree(int index, IGH_DataTree tree)
        {
            var output = Output(index);
            foreach (var path in tree.Paths)
            {
                output.AppendRange(tree.Branch(path).Cast<object>(), path);
            }
            return true;
        }

        public bool SetDataTree(int index, IGH_Structure tree)
        {
            var output = Output(index);
            foreach (var path in tree.Paths)
            {
                output.AppendRange(tree.get_Branch(path).Cast<object>(), path);
            }
            return true;
        }

        /// <summary>
        /// The data of the input: what was put on it, else its default, else null (with Grasshopper's
        /// warning when the input is not optional).
        /// </summary>
        private IGH_Structure Collect(int index)
        {
            var param = component.Params.Input[index];
            if (param.VolatileData.DataCount > 0)
            {
                return param.VolatileData;
            }
            if (param is GH_HostParam host && host.HasDefault)
            {
                var persistent = new GH_Structure<object>();
                persistent.Append(host.DefaultValue, new GH_Path(0));
                return persistent;
            }
            if (!param.Optional)
            {
                component.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {param.NickName} failed to collect data");
            }
            return null;
        }

        /// <summary>The output's data, cleared: each solve sets an output once.</summary>
        private GH_Structure<object> Output(int index)
        {
            var param = component.Params.Output[index];
            param.ClearData();
            return (GH_Structure<object>)param.VolatileData;
        }

        private bool Cast<T>(object item, out T value)
        {
            if (GH_Cast.TryCast(item, out value))
            {
                return true;
            }
            string source = item is IGH_Goo goo ? goo.TypeName : item.GetType().Name;
            component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {source} to {typeof(T).Name}");
            return false;
        }

        private static int IndexOf(List<IGH_Param> parameters, string name)
        {
            int index = parameters.FindIndex(p => p.Name == name);
            if (index < 0)
            {
                index = parameters.FindIndex(p => p.NickName == name);
            }
            if (index < 0)
            {
                throw new ArgumentException($"The component has no parameter named '{name}'.", nameof(name));
            }
            return index;
        }
    }
}
