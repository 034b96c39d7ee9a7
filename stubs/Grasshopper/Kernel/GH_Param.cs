// Stand-in for Grasshopper (the host that loads the plug-in): IGH_Param and GH_Param<T>, the inputs
// and outputs of components. A parameter keeps its data as plain objects, as they were put on;
// conversion to the type a component asks for happens when the component reads them.
using System;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_Param : IGH_InstanceDescription
    {
        /// <summary>Whether a component may solve without data on this input.</summary>
        bool Optional { get; set; }

        /// <summary>The data put on this parameter (inputs) or set by the last solve (outputs).</summary>
        IGH_Structure VolatileData { get; }

        /// <summary>
        /// Inserts an item at the index of the branch at the path (the branch is created, and padded
        /// with nulls up to the index, as needed): indices 0, 1, 2, ... append in order.
        /// </summary>
        void AddVolatileData(GH_Path path, int index, object data);

        /// <summary>Removes the volatile data.</summary>
        void ClearData();
    }

    /// <summary>Base of parameters whose items are of the goo type T.</summary>
    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param
        where T : class, IGH_Goo
    {
        private readonly GH_Structure<object> volatileData = new GH_Structure<object>();

        protected GH_Param(IGH_InstanceDescription tag)
            : base(tag)
        {
        }

        protected GH_Param(IGH_InstanceDescription tag, GH_ParamAccess access)
            : base(tag)
        {
        }

        protected GH_Param(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subcategory)
        {
        }

        public bool Optional { get; set; }

        public IGH_Structure VolatileData => volatileData;

        public void AddVolatileData(GH_Path path, int index, object data)
        {
            var branch = volatileData.EnsurePath(path);
            while (branch.Count < index)
            {
                branch.Add(null);
            }
            branch.Insert(index, data);
        }

        public void ClearData()
        {
            volatileData.Clear();
        }
    }

    /// <summary>
    /// The parameter behind the Add*Parameter methods of GH_InputParamManager and
    /// GH_OutputParamManager (number, text, brep, curve, ...). An input registered with a default
    /// value hands out that value while no data has been put on it.
    /// </summary>
    internal sealed class GH_HostParam : GH_Param<IGH_Goo>
    {
        private static readonly Guid HostParamGuid = new Guid("4F6C1B1E-2D8A-4C55-9E36-0B1E5A7D2C10");

        public GH_HostParam(string name, string nickname, string description, GH_ParamAccess access)
            : base(name, nickname, description, "Params", "Primitive", access)
        {
        }

        public bool HasDefault { get; private set; }

        public object DefaultValue { get; private set; }

        public override Guid ComponentGuid => HostParamGuid;

        public void SetDefault(object value)
        {
            HasDefault = true;
            DefaultValue = value;
        }
    }
}
