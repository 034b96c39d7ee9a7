/*
 * Carries GH_ToolPathPlane values between components and follows the same four-constructor pattern
 * as the other parameters, but it overrides no icon.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using lornenor.Types;

namespace lornenor.Params
{
    public class Param_ToolPathPlane : GH_Param<GH_ToolPathPlane>
    {
        public Param_ToolPathPlane()
            : base("ToolPathPlane", "TPP", "ToolPathPlaneModel", "TalvidorRobot", "00 Params", GH_ParamAccess.item)
        { }

        public Param_ToolPathPlane(IGH_InstanceDescription tag)
            : base(tag)
        { }

        public Param_ToolPathPlane(IGH_InstanceDescription tag, GH_ParamAccess access)
            : base(tag, access)
        { }

        /// <summary>
        /// This overload files the parameter under category Fab instead of the default tab.
        /// </summary>
        public Param_ToolPathPlane(string name, string nickname, string description, GH_ParamAccess access)
            : base(name, nickname, description, "Fab", "Params", access)
        { }

        public override Guid ComponentGuid => new Guid("5B10ECD9-7492-46AA-AF2D-7EA1DF8124B0");
    }
}
