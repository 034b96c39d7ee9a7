using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using lornenor.Params;
using lornenor.AllConfig;



namespace lornenor.Components.Config
{
    /// <summary>
    /// Builds a PathConfig from the plane spacing and the home offset measured from the face.
    /// </summary>
    public class PathConfigComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the PathConfigComponent class.
        /// </summary>
        public PathConfigComponent()
          : base("KUKA Config", "PC",
              "Set KUKA path config",
              "TalvidorRobot", "02 Config")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("PlaneInterval", "PI", "Plane Interval", GH_ParamAccess.item, DefaultPathConfig.PlaneInterval);
            pManager.AddNumberParameter("HomePositionOffset", "HO", "Home Position Offset from Face", GH_ParamAccess.item, DefaultPathConfig.HomePositionOffset);

            // Both inputs are optional so the DefaultPathConfig values apply when nothing is
            // wired.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Config(), "Path Config", "PC", "Path Configs", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!License.LicenseManager.IsLicensed) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, License.LicenseManager.InvalidReason); return; }
            // The literals are overwritten whenever GetData succeeds.
            double planeInterval = 5.0;
            double homePositionOffset = 0.0;

            DA.GetData(0, ref planeInterval);
            DA.GetData(1, ref homePositionOffset);

            // A new PathConfig is created on every solve, so downstream components never share a
            // mutable instance.
            var pathConfig = new PathConfig();
            pathConfig.PlaneInterval = planeInterval;
            pathConfig.HomePositionOffset = homePositionOffset;

            DA.SetData(0, pathConfig);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon
        {
            get
            {
                var stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-pathconfig.png");
                if (stream == null) return null;
                return new Bitmap(stream);
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("ceadb491-00d0-47f3-8a82-35c08d3b56d7"); }
        }
    }
}
