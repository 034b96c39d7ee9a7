/*
 * Carries GH_ToolDefinition values between components. The parameterless constructor sets its
 * canvas name and ribbon place, the tag constructors pass a description through to GH_Param, and
 * the name-based one serves component inputs and outputs. The icon comes from an embedded resource
 * and is null when that resource is absent.
 */
using System;
using System.IO;
using Grasshopper.Kernel;
using lornenor.Types;

namespace lornenor.Params
{
    /// <summary>
    /// Grasshopper parameter for CNC tool definitions.
    /// </summary>
    public class Param_ToolDefinition : GH_Param<GH_ToolDefinition>
    {
        public Param_ToolDefinition()
            : base("Tool Definition", "Tool", "CNC tool definition", "TalvidorRobot", "00 Params", GH_ParamAccess.item)
        { }

        public Param_ToolDefinition(IGH_InstanceDescription tag)
            : base(tag)
        { }

        public Param_ToolDefinition(IGH_InstanceDescription tag, GH_ParamAccess access)
            : base(tag, access)
        { }

        /// <summary>
        /// This overload files the parameter under category Fab, while the parameterless one uses
        /// the plugin's own tab.
        /// </summary>
        public Param_ToolDefinition(string name, string nickname, string description, GH_ParamAccess access)
            : base(name, nickname, description, "Fab", "Params", access)
        { }

        /// <summary>
        /// Saved definitions look this parameter up by this id.
        /// </summary>
        public override Guid ComponentGuid => new Guid("D1E2F3A4-B5C6-7890-1234-567890ABCDE2");

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                Stream stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-param-tool.png");
                if (stream == null) return null;
                return new System.Drawing.Bitmap(stream);
            }
        }
    }
}
