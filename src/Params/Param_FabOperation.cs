/*
 * A Grasshopper parameter that carries GH_FabOperation values between components. It has the same
 * four constructors as the other parameters here: a default one for the canvas, two that pass a
 * description to GH_Param, and a name-based one for component inputs and outputs. The icon is read
 * from an embedded resource.
 */
using System;
using System.IO;
using Grasshopper.Kernel;
using lornenor.Types;

namespace lornenor.Params
{
    public class Param_FabOperation : GH_Param<GH_FabOperation>
    {
        public Param_FabOperation()
            : base("Biesse Operation", "FabOp", "Biesse fabrication operation", "TalvidorRobot", "00 Params", GH_ParamAccess.item)
        { }

        public Param_FabOperation(IGH_InstanceDescription tag)
            : base(tag)
        { }

        public Param_FabOperation(IGH_InstanceDescription tag, GH_ParamAccess access)
            : base(tag, access)
        { }

        /// <summary>
        /// Unlike the parameterless constructor, this one files the parameter under category Fab.
        /// </summary>
        public Param_FabOperation(string name, string nickname, string description, GH_ParamAccess access)
            : base(name, nickname, description, "Fab", "Params", access)
        { }

        public override Guid ComponentGuid => new Guid("D1E2F3A4-B5C6-7890-1234-567890ABCDE1");

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                Stream stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-param-fabop.png");
                // When the resource is missing, this returns null instead of throwing.
                if (stream == null) return null;
                return new System.Drawing.Bitmap(stream);
            }
        }
    }
}
