// Stand-in for Grasshopper (the host that loads the plug-in): GH_Component, its parameter managers
// and parameter server. The host's part is ComputeData, which solves the component once over the
// data put on its inputs.
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>The input and output parameters of a component, in registration order.</summary>
    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();

        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public abstract class GH_Component : GH_ActiveObject
    {
        /// <summary>Creates the component and registers its input and output parameters.</summary>
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);

        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);

        protected abstract void SolveInstance(IGH_DataAccess DA);

        /// <summary>
        /// Solves the component once: clears the runtime messages and the outputs' data, then runs
        /// SolveInstance over the data on the inputs. An exception thrown by the solve is recorded
        /// as an error message, as Grasshopper does.
        /// </summary>
        public virtual void ComputeData()
        {
            ClearRuntimeMessages();
            foreach (var output in Params.Output)
            {
                output.ClearData();
            }
            try
            {
                // Runs SolveInstance once over all the input data, whereas Grasshopper calls it
                // once per iteration, matching item-access inputs branch by branch and item by
                // item.
                SolveInstance(new GH_ComponentDataAccess(this));
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message);
            }
        }

        /// <summary>Registers a component's inputs; each Add method returns the new parameter's index.</summary>
        public class GH_InputParamManager
        {
            private readonly GH_Component owner;

            internal GH_InputParamManager(GH_Component owner)
            {
                this.owner = owner;
            }

            public IGH_Param this[int index] => owner.Params.Input[index];

            public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
            {
                // Only the name and nickname reach the parameter here, and the description and
                // access are ignored, while Grasshopper sets both on the parameter it registers.
                return Register(owner.Params.Input, parameter, name, nickname);
            }

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                // Each typed Add method in this stub makes the same untyped host parameter, where
                // Grasshopper makes a parameter of the matching type, such as Param_Number for
                // numbers.
                return AddHost(name, nickname, description, access);
            }

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default)
            {
                return AddHost(name, nickname, description, access, @default);
            }

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default)
            {
                return AddHost(name, nickname, description, access, @default);
            }

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddHost(name, nickname, description, access);
            }

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default)
            {
                return AddHost(name, nickname, description, access, @default);
            }

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddHost(name, nickname, description, access);
            }

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default)
            {
                return AddHost(name, nickname, description, access, @default);
            }

            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access, Vector3d @default)
            {
                return AddHost(name, nickname, description, access, @default);
            }

            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddHost(name, nickname, description, access);
            }

            public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddHost(name, nickname, description, access);
            }

            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddHost(name, nickname, description, access);
            }

            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddHost(name, nickname, description, access);
            }

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddHost(name, nickname, description, access);
            }

            private int AddHost(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new GH_HostParam(name, nickname, description, access), name, nickname, description, access);
            }

            private int AddHost(string name, string nickname, string description, GH_ParamAccess access, object @default)
            {
                var parameter = new GH_HostParam(name, nickname, description, access);
                parameter.SetDefault(@default);
                return AddParameter(parameter, name, nickname, description, access);
            }
        }

        /// <summary>Registers a component's outputs; each Add method returns the new parameter's index.</summary>
        public class GH_OutputParamManager
        {
            private readonly GH_Component owner;

            internal GH_OutputParamManager(GH_Component owner)
            {
                this.owner = owner;
            }

            public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
            {
                // As for inputs, the description and access of an output are dropped here, unlike
                // in Grasshopper.
                return Register(owner.Params.Output, parameter, name, nickname);
            }

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddHost(name, nickname, description, access);
            }

            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddHost(name, nickname, description, access);
            }

            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddHost(name, nickname, description, access);
            }

            public int AddBoxParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddHost(name, nickname, description, access);
            }

            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddHost(name, nickname, description, access);
            }

            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddHost(name, nickname, description, access);
            }

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddHost(name, nickname, description, access);
            }

            private int AddHost(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new GH_HostParam(name, nickname, description, access), name, nickname, description, access);
            }
        }

        private static int Register(List<IGH_Param> list, IGH_Param parameter, string name, string nickname)
        {
            parameter.Name = name;
            parameter.NickName = nickname;
            list.Add(parameter);
            return list.Count - 1;
        }
    }
}
