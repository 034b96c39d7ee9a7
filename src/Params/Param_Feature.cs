/*
 * A Grasshopper parameter that carries GH_Feature values, which wrap extracted features, between
 * components. The extraction component creates it with the parameterless constructor and then
 * gives it its own name and list access through AddParameter. The icon is loaded from an embedded
 * resource on each read.
 */
using System;
using System.IO;
using Grasshopper.Kernel;
using lornenor.Types;
using lornenor.FeatureEngine;

namespace lornenor.Params
{
    public class Param_Feature : GH_Param<GH_Feature>
    {
        public Param_Feature()
            : base("Feature", "Feature", "Feature", "TalvidorRobot", "00 Params", GH_ParamAccess.item)
        { }

        public Param_Feature(IGH_InstanceDescription tag)
            : base(tag)
        { }

        public Param_Feature(IGH_InstanceDescription tag, GH_ParamAccess access)
            : base(tag, access)
        { }

        public Param_Feature(string name, string nickname, string description, GH_ParamAccess access)
            : base(name, nickname, description, "TalvidorRobot", "Params", access)
        { }

        /// <summary>
        /// Saved files find this parameter by this id, so it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("F81452A1-3CCD-4532-AB47-09852CF66D82");

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                Stream stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-param-feature.png");
                if (stream == null) return null;
                return new System.Drawing.Bitmap(stream);
            }
        }
    }
}
