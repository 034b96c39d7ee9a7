using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;
using Rhino.Collections;



using lornenor.Params;
using lornenor.ToolPathGenerator;
using lornenor.Types;

namespace lornenor.Components.Config
{
    /// <summary>
    /// Converts a single point into a tool-change plane and a Move tool-path entry tagged with the
    /// tool name.
    /// </summary>
    public class SetToolPlaneComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the SetToolPlaneComponent class.
        /// </summary>
        public SetToolPlaneComponent()
          : base("Set Tool Plane", "STP",
              "Set Tool Plane",
              "TalvidorRobot", "02 Config")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("ToolPlanePoint", "TPP", "The Tool Location", GH_ParamAccess.item);
            pManager.AddTextParameter("ToolName", "TN", "Tool Name", GH_ParamAccess.item);

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPlaneParameter("Tool Change Plane List", "TCPL", "Tool Change Plane List", GH_ParamAccess.list);
            pManager.AddParameter(new Param_ToolPathPlane(), "Tool Path Plane", "TPP", "Tool Path Plane Model List", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!License.LicenseManager.IsLicensed) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, License.LicenseManager.InvalidReason); return; }
            // Starting from Unset ensures a missing point is never mistaken for the world origin,
            // because the solve returns before using it.
            Rhino.Geometry.Point3d ToolHeadOffPt = Rhino.Geometry.Point3d.Unset;
            string ToolName = "";

            // Both inputs are required; if either is missing the component produces no output at
            // all.
            if (!DA.GetData(0, ref ToolHeadOffPt)) return;
            if (!DA.GetData(1, ref ToolName)) return;

            // The plane's X axis points along world +Y and its Y axis along world -X, so its
            // normal is world +Z. For a point (10, 0, 5) the X direction is (0, 1, 0) and Y is
            // (-1, 0, 0).
            Plane tool_change_plane = new Plane(
                ToolHeadOffPt,
                ToolHeadOffPt + new Vector3d(0, 1, 0),
                ToolHeadOffPt + new Vector3d(-1, 0, 0)
            );

            // A Move type marks this plane as a repositioning target rather than a cutting path.
            var toolpathmodel = new ToolPathPlaneModel(tool_change_plane, ToolPathType.Move, ToolName);

            // Output: Plane for toolpathgeneration
            DA.SetData("Tool Change Plane List", tool_change_plane);
            // The list output receives a single item; outputs are addressed by name, so renaming a
            // registered parameter breaks this call.
            DA.SetData("Tool Path Plane", new GH_ToolPathPlane(toolpathmodel));
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("91670f8f-0415-4fe8-b4e6-239e92923512"); }
        }
    }
}
