/*
 * Reads one brep, runs the feature engine on it, and publishes the engine's logs, its full feature
 * list and one brep tree per feature kind. SolveInstance goes in a fixed order: it checks the
 * license, reads the input, runs the extraction, and then makes a single pass that sorts each
 * feature into the tree for its kind. Each tree numbers its branches from zero on its own, so
 * branch {n} of Holes is the n-th hole, not the n-th feature.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using lornenor.Components;
using lornenor.FeatureEngine;
using lornenor.License;
using lornenor.Params;

namespace lornenor.Components.Analyze
{
    public class ExtractBFeaturesComponent : GH_Component
    {
        public ExtractBFeaturesComponent()
            : base("Extract Brep Features", "EbF", "Extract features of a given brep", "TalvidorRobot", "01 Analyze")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Item access means SolveInstance runs once per incoming brep when a list or tree is
            // connected here.
            pManager.AddBrepParameter("TargetBrep", "TB", "Target brep to extract features from\n加工する角材入力", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The indices passed to SetDataList and SetDataTree follow this registration order, so
            // moving or inserting an output shifts them.
            pManager.AddTextParameter("Logs", "L", "Logs during feature extraction", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Feature(), "ExtractedFeatures", "EF", "Extracted features", GH_ParamAccess.list);
            pManager.AddBrepParameter("SurfaceContours", "SC", "Extracted surface contour faces", GH_ParamAccess.tree);
            pManager.AddBrepParameter("Holes", "H", "Extracted hole features as breps (each branch = one feature)", GH_ParamAccess.tree);
            pManager.AddBrepParameter("Pockets", "P", "Extracted pocket features as breps (each branch = one feature)", GH_ParamAccess.tree);
            pManager.AddBrepParameter("Boss", "B", "Extracted boss features as breps (each branch = one feature)", GH_ParamAccess.tree);
            pManager.AddBrepParameter("Steps", "St", "Extracted steps features as breps (each branch = one feature)", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // On a failed check the method returns before setting any output, so every output
            // stays empty and only the error message shows.
            if (!LicenseManager.IsLicensed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, LicenseManager.InvalidReason);
                return;
            }

            Brep targetBrep = null;
            // Stays null in this method, so the engine always receives null as its second
            // argument.
            Brep intersectionBrep = null;

            // When the input yields no brep, GetData returns false and the method stops before the
            // engine runs.
            if (!DA.GetData("TargetBrep", ref targetBrep)) return;

            var featureEngine = new FeatureEngine.FeatureEngine(targetBrep, intersectionBrep);
            featureEngine.ExtractFeatures();

            List<IFeatureBase> features = featureEngine.ExtractedFeatures;
            List<string> logs = featureEngine.Logs;

            var surfaceContourTree = new DataTree<Brep>();
            var holeTree = new DataTree<Brep>();
            var pocketTree = new DataTree<Brep>();
            var bossTree = new DataTree<Brep>();
            var stepTree = new DataTree<Brep>();

            // There is one counter per tree, and each feature placed in a tree takes that tree's
            // next branch path. For example, Hole, Pocket, Hole gives hole branches {0} and {1}
            // and pocket branch {0}.
            int scIdx = 0, hIdx = 0, pIdx = 0, bIdx = 0, sIdx = 0;

            foreach (var feat in features)
            {
                // The first matching case wins. A feature that matches no case still appears in
                // ExtractedFeatures but lands in no tree.
                switch (feat)
                {
                    case FaceContourFeature fc:
                        // A face contour adds only its base face, while the other kinds add all
                        // their faces to one branch.
                        surfaceContourTree.Add(fc.BaseFace, new GH_Path(scIdx++));
                        break;

                    case HoleFeature hf:
                        holeTree.AddRange(hf.AllFaces, new GH_Path(hIdx++));
                        break;

                    case PocketFeature pf:
                        pocketTree.AddRange(pf.AllFaces, new GH_Path(pIdx++));
                        break;

                    case BossFeature bf:
                        bossTree.AddRange(bf.AllFaces, new GH_Path(bIdx++));
                        break;

                    case StepFeature sf:
                        stepTree.AddRange(sf.AllFaces, new GH_Path(sIdx++));
                        break;
                }
            }

            DA.SetDataList(0, logs);
            DA.SetDataList(1, features);
            DA.SetDataTree(2, surfaceContourTree);
            DA.SetDataTree(3, holeTree);
            DA.SetDataTree(4, pocketTree);
            DA.SetDataTree(5, bossTree);
            DA.SetDataTree(6, stepTree);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon
        {
            get
            {
                Stream stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-ebf.png");
                if (stream == null) return null;
                return new Bitmap(stream);
            }
        }

        /// <summary>
        /// Saved definitions find this component by this id, so it must not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("6b6820de-fec5-4c3e-b5aa-481ab089ef04");
    }
}
