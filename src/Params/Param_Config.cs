/*
 * A Grasshopper parameter that carries GH_Config values between components. The parameterless
 * constructor sets the canvas name and ribbon place, and the tag constructors hand an existing
 * description to GH_Param. The name-based constructor is for use as a component input or output,
 * and the icon is loaded from an embedded resource each time it is read.
 */
using System;
using System.IO;
using Grasshopper.Kernel;
using lornenor.Types;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;

namespace lornenor.Params
{
    public class Param_Config : GH_Param<GH_Config>
    {
        public Param_Config()
            : base("KUKA Config", "Config", "KUKA Config", "TalvidorRobot", "00 Params", GH_ParamAccess.item)
        { }

        public Param_Config(IGH_InstanceDescription tag)
            : base(tag)
        { }

        public Param_Config(IGH_InstanceDescription tag, GH_ParamAccess access)
            : base(tag, access)
        { }

        /// <summary>
        /// This overload places the parameter under the subcategory Params, not 00 Params.
        /// </summary>
        public Param_Config(string name, string nickname, string description, GH_ParamAccess access)
            : base(name, nickname, description, "TalvidorRobot", "Params", access)
        { }

        public override Guid ComponentGuid => new Guid("237A5F11-9D6B-41AE-AC4F-E4DAEE002885");

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                Stream stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-param-config.png");
                if (stream == null) return null;
                return new System.Drawing.Bitmap(stream);
            }
        }
    }
}
