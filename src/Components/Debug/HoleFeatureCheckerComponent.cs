/*
 * Reports on every hole feature in a list of features for debugging, as text plus faces, boxes and
 * end curves. SolveInstance keeps only features tagged Hole that are also HoleFeature instances,
 * and numbers them densely. That number is the branch path in all six output trees, so branch {n}
 * in every output belongs to the same hole. A summary branch is added after the last hole, and the
 * trees are written to the outputs once the loop ends.
 */
using System;
using System.Collections.Generic;
using lornenor.FeatureEngine;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using Rhino;
using lornenor.Params;
using lornenor.Types;

namespace lornenor.Components.Debug
{
    public class HoleFeatureCheckerComponent : GH_Component
    {
        public HoleFeatureCheckerComponent()
            : base("Check Hole Features", "CheckHoleF", "Check Hole Feature properties and geometries", "TalvidorRobot", "99 Debug")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Feature(), "Hole Features", "HFs", "Features to check for holes", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Logs", "L", "Logs and feature properties", GH_ParamAccess.tree);
            // Unlike the boss checker, this output takes every face in AllFaces and does not
            // filter by WallFacesIndices.
            pManager.AddBrepParameter("WallFaces", "WF", "Wall faces of hole (AllFaces)", GH_ParamAccess.tree);
            pManager.AddBrepParameter("BaseFace", "BF", "Base face of hole (if any)", GH_ParamAccess.tree);
            pManager.AddBoxParameter("BoundingBox", "BB", "Bounding box of hole", GH_ParamAccess.tree);
            pManager.AddCurveParameter("HoleStartCurve", "SC", "Curve at the start end of the hole", GH_ParamAccess.tree);
            pManager.AddCurveParameter("HoleEndCurve", "EC", "Curve at the far end of the hole", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!License.LicenseManager.IsLicensed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, License.LicenseManager.InvalidReason);
                return;
            }
            var features = new List<GH_Feature>();
            // No data or an empty list ends the run with a warning and leaves all outputs unset.
            if (!DA.GetDataList(0, features) || features == null || features.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No features provided");
                return;
            }

            var textTree = new DataTree<string>();
            var wallFacesTree = new DataTree<Brep>();
            var baseFaceTree = new DataTree<Brep>();
            var bboxTree = new DataTree<Box>();
            var holeStartCurveTree = new DataTree<Curve>();
            var holeEndCurveTree = new DataTree<Curve>();

            // Counts only accepted holes, so branch numbers skip over non-hole inputs.
            int holeIndex = 0;

            for (int featureIndex = 0; featureIndex < features.Count; featureIndex++)
            {
                var gh_feature = features[featureIndex];
                if (gh_feature == null || gh_feature.Value == null) continue;

                var baseFeature = gh_feature.Value;
                // The tag and the cast both have to match; a feature tagged Hole that is not a
                // HoleFeature instance gets no branch.
                if (baseFeature.FeatureType != FeatureType.Hole) continue;

                var hole = baseFeature as HoleFeature;
                if (hole == null) continue;

                var path = new GH_Path(holeIndex);

                
                // Both counters are logged because they differ when other features come earlier in
                // the input.
                textTree.Add($"=== Hole [{holeIndex}] (Feature Index: {featureIndex}) ===", path);
                textTree.Add($"Index: {hole.Index}", path);
                textTree.Add($"HoleType: {hole.HoleType}", path);
                textTree.Add($"HoleShape: {hole.HoleShape}", path);
                textTree.Add($"BaseFaceIndex: {hole.BaseFaceIndex}", path);
                textTree.Add($"FaceIndices: [{string.Join(", ", hole.FaceIndices)}]", path);
                textTree.Add($"WallFacesIndices: [{string.Join(", ", hole.WallFacesIndices)}]", path);
                textTree.Add($"ParentFaceIndices: [{string.Join(", ", hole.ParentFaceIndices)}]", path);
                textTree.Add($"ConnectedGeometryIndices: [{string.Join(", ", hole.ConnectedGeometryIndices)}]", path);
                textTree.Add($"AllFaces count: {hole.AllFaces?.Count ?? 0}", path);
                textTree.Add($"BaseFace: {(hole.BaseFace != null ? "Present" : "NULL")}", path);
                textTree.Add($"BoundingBox: {hole.BoundingBox}", path);
                textTree.Add($"HoleStartCurve: {(hole.HoleStartCurve != null ? "Present" : "NULL")}", path);
                textTree.Add($"HoleEndCurve: {(hole.HoleEndCurve != null ? "Present" : "NULL")}", path);
                textTree.Add($"FaceAccessVectors count: {hole.FaceAccessVectors?.Count ?? 0}", path);
                // Each access vector gets its own line with its position, written with the
                // vector's default string form.
                if (hole.FaceAccessVectors != null && hole.FaceAccessVectors.Count > 0)
                {
                    for (int i = 0; i < hole.FaceAccessVectors.Count; i++)
                    {
                        var accessVector = hole.FaceAccessVectors[i];
                        textTree.Add($"  AccessVector[{i}]: {accessVector}", path);
                    }
                }

                // Null faces are dropped, so the face count in this branch can be lower than the
                // logged AllFaces count.
                if (hole.AllFaces != null)
                {
                    foreach (var face in hole.AllFaces)
                    {
                        if (face != null)
                        {
                            wallFacesTree.Add(face, path);
                        }
                    }
                }

                if (hole.BaseFace != null)
                {
                    baseFaceTree.Add(hole.BaseFace, path);
                }

                // An invalid bounding box adds nothing, so this tree can have fewer branches than
                // Logs.
                if (hole.BoundingBox.IsValid)
                {
                    bboxTree.Add(new Box(hole.BoundingBox), path);
                }

                if (hole.HoleStartCurve != null)
                {
                    holeStartCurveTree.Add(hole.HoleStartCurve, path);
                }

                if (hole.HoleEndCurve != null)
                {
                    holeEndCurveTree.Add(hole.HoleEndCurve, path);
                }

                // The counter advances only after all outputs for this hole are added, so path is
                // valid for the whole loop body.
                holeIndex++;
            }

            // After the loop, holeIndex is one past the last hole branch, so the summary never
            // merges into a hole's branch; with no holes it sits at {0}.
            var summaryPath = new GH_Path(holeIndex);
            textTree.Add("=== Summary ===", summaryPath);
            textTree.Add($"Total input features: {features.Count}", summaryPath);
            textTree.Add($"Total hole features: {holeIndex}", summaryPath);

            // These indices must follow the order of RegisterOutputParams; here WallFaces is index
            // 1 and BaseFace is index 2, the reverse of the boss checker.
            DA.SetDataTree(0, textTree);
            DA.SetDataTree(1, wallFacesTree);
            DA.SetDataTree(2, baseFaceTree);
            DA.SetDataTree(3, bboxTree);
            DA.SetDataTree(4, holeStartCurveTree);
            DA.SetDataTree(5, holeEndCurveTree);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Returns null, meaning no icon, if the embedded resource is missing; otherwise
                // each get creates a new Bitmap.
                var stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-checkholef.png");
                if (stream == null) return null;
                return new System.Drawing.Bitmap(stream);
            }
        }

        /// <summary>
        /// Saved definitions find the component by this GUID, so it has to stay unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("05063086-c713-4f05-89da-294f608a7b7b");
    }
}
