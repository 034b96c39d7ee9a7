/*
 * Turns five inputs into a material definition and a Biesse machine profile. Width, length,
 * thickness and origin go into MaterialDef, and the file count goes into MachineProfile. Every
 * input has a default, so the component produces output even when nothing is connected.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using lornenor.DataModels;
using lornenor.AllConfig;

namespace lornenor.Components.Config
{
    public class MachineProfileComponent : GH_Component
    {
        public MachineProfileComponent() : base(
            "Biesse Machine Profile", "MachProf",
            "Define material dimensions and Biesse machine settings",
            "TalvidorRobot", "02 Config") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Width", "W", "Material width LX (mm)", GH_ParamAccess.item, 500.0);
            pManager.AddNumberParameter("Length", "L", "Material length LY (mm)", GH_ParamAccess.item, 500.0);
            pManager.AddNumberParameter("Thickness", "T", "Panel thickness PLPZ (mm)", GH_ParamAccess.item, 24.0);
            // This component does not restrict the origin to 1 or 5; the entered value is passed
            // to MaterialDef as is.
            pManager.AddIntegerParameter("Origin", "O", "Origin number PUOS (1 or 5)", GH_ParamAccess.item, 5);
            pManager.AddIntegerParameter("NumFiles", "NF", "Number of files NFIL", GH_ParamAccess.item, 2);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Profile", "Prof", "Machine profile", GH_ParamAccess.item);
            pManager.AddGenericParameter("Material", "Mat", "Material definition", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!License.LicenseManager.IsLicensed) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, License.LicenseManager.InvalidReason); return; }
            // These literals match the registered defaults. The results of the GetData calls below
            // are ignored, so a failed read leaves these values in place.
            double w = 500, l = 500, t = 24;
            int origin = 5, numFiles = 2;

            DA.GetData(0, ref w);
            DA.GetData(1, ref l);
            DA.GetData(2, ref t);
            DA.GetData(3, ref origin);
            DA.GetData(4, ref numFiles);

            var material = new MaterialDef(w, l, t, origin);
            // Only NumFiles is set, and all other profile properties keep whatever MachineProfile
            // itself initialises.
            var profile = new MachineProfile { NumFiles = numFiles };

            // Both outputs are generic parameters, so downstream components receive these objects
            // without a dedicated parameter type.
            DA.SetData(0, profile);
            DA.SetData(1, material);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon
        {
            get
            {
                // The icon is an embedded resource; if it is missing, null is returned instead of
                // throwing.
                var stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-machprofile.png");
                if (stream == null) return null;
                return new Bitmap(stream);
            }
        }

        /// <summary>
        /// Grasshopper uses this GUID to find the component in saved definitions, so changing it
        /// stops existing files from loading it.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("7e2f1753-510b-4f73-9f1f-c0455e2d9684"); } }
    }
}
