/*
 * Wraps one input Brep as a single face contour feature in a Grasshopper component. After the
 * licence check, the feature is filled so that the given face is both its base face and its only
 * face, all at index 0. DetermineProperties then runs, and the feature is output as a one-item
 * list next to an empty log list.
 */
using System;
using System.Collections.Generic;
using lornenor.Params;
using Grasshopper.Kernel;
using Rhino.Geometry;

using lornenor.FeatureEngine;

namespace lornenor.Components.Analyze
{
    public class CreateFaceContourFeatureComponent : GH_Component
    {
        public CreateFaceContourFeatureComponent()
          : base("Create Face Contour Feature", "CreateFC",
              "Create Face Contour Feature",
              "TalvidorRobot", "01 Analyze")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Face", "F", "Face Contour Face\n加工する角材入力", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Logs", "L", "Logs during feature extraction", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Feature(), "Face Contour Feature", "FC", "Face Contour Feature", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Without a valid licence the reason is reported as an error and neither output is
            // set.
            if (!License.LicenseManager.IsLicensed) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, License.LicenseManager.InvalidReason); return; }
            Brep face = null;
            if (!DA.GetData(0, ref face))
                return;

            FaceContourFeature newFCF = new ();
            // The single input face is both the base face and the only entry in AllFaces, so every
            // index set here is 0 and points at that face.
            newFCF.Index = 0;
            newFCF.FaceIndices = new List<int>() { 0 };
            newFCF.BaseFace = face;
            newFCF.BaseFaceIndex = 0;
            newFCF.AllFaces.Add(face);

            // Called only after the index and face fields above are filled.
            newFCF.DetermineProperties();

            List<string> logs = new List<string>();
            List<IFeatureBase> features = new () { newFCF };
            // The log list is always empty here.
            DA.SetDataList(0, logs);
            DA.SetDataList(1, features);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        public override Guid ComponentGuid => new Guid("3d3e621f-dea0-4235-8b80-00ac470b9a9b");
    }
}
