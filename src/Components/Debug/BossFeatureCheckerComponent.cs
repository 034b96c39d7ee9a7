/*
 * Reports on every boss feature in a list of features for debugging, as text and as geometry that
 * can be previewed. SolveInstance keeps only features tagged Boss that are also BossFeature
 * instances. Each accepted boss gets its own branch number, and that number is used in all seven
 * output trees, so branch {n} in every output describes the same boss. A closing summary branch
 * follows the last boss branch. The trees are only written to the outputs once the loop has
 * finished.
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
using System.Linq;

namespace lornenor.Components.Debug
{
    public class BossFeatureCheckerComponent : GH_Component
    {
        public BossFeatureCheckerComponent()
            : base("Check Boss Features", "CheckBossF", "Check Boss Feature properties and geometries", "TalvidorRobot", "99 Debug")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // List access means SolveInstance runs once for the whole input list and builds every
            // output tree itself, rather than once per feature.
            pManager.AddParameter(new Param_Feature(), "Boss Features", "BFs", "Features to check for bosses", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Logs", "L", "Logs and feature properties", GH_ParamAccess.tree);
            pManager.AddBrepParameter("BaseFace", "BF", "Base face of boss", GH_ParamAccess.tree);
            pManager.AddBrepParameter("WallFaces", "WF", "Wall faces of boss", GH_ParamAccess.tree);
            pManager.AddBrepParameter("AllFaces", "AF", "All faces of boss", GH_ParamAccess.tree);
            pManager.AddBoxParameter("BoundingBox", "BB", "Bounding box of boss", GH_ParamAccess.tree);
            pManager.AddBrepParameter("TopFaces", "TF", "Top faces of boss", GH_ParamAccess.tree);
            pManager.AddCurveParameter("BossBaseCurve", "BC", "Inner loop curve where wall faces sit on base", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The license check runs before any input is read, so an unlicensed run leaves every
            // output unset.
            if (!License.LicenseManager.IsLicensed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, License.LicenseManager.InvalidReason);
                return;
            }
            var features = new List<GH_Feature>();
            // GetDataList returns false when the input has no data; in that case, or for an empty
            // list, the component warns and sets no outputs.
            if (!DA.GetDataList(0, features) || features == null || features.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No features provided");
                return;
            }

            var textTree = new DataTree<string>();
            var baseFaceTree = new DataTree<Brep>();
            var wallFacesTree = new DataTree<Brep>();
            var allFacesTree = new DataTree<Brep>();
            var bboxTree = new DataTree<Box>();
            var topFacesTree = new DataTree<Brep>();
            var bossBaseCurveTree = new DataTree<Curve>();

            // Counts only the accepted bosses, so branch numbers stay dense (0, 1, 2…) no matter
            // how many other features are mixed into the input.
            int bossIndex = 0;

            for (int featureIndex = 0; featureIndex < features.Count; featureIndex++)
            {
                var gh_feature = features[featureIndex];
                if (gh_feature == null || gh_feature.Value == null) continue;

                var baseFeature = gh_feature.Value;
                // Both the type tag and the cast have to agree; a feature tagged Boss that is not
                // a BossFeature instance is skipped and gets no branch.
                if (baseFeature.FeatureType != FeatureType.Boss) continue;

                var bf = baseFeature as BossFeature;
                if (bf == null) continue;

                var path = new GH_Path(bossIndex);

                // Both numbers are logged because they differ when other features come first; for
                // example, inputs [Hole, Boss, Boss] give branches {0} and {1} with Feature Index
                // 1 and 2.
                textTree.Add($"=== Boss [{bossIndex}] (Feature Index: {featureIndex}) ===", path);
                textTree.Add($"Index: {bf.Index}", path);
                textTree.Add($"BossType: {bf.BossType}", path);
                textTree.Add($"BossShape: {bf.BossShape}", path);
                textTree.Add($"BaseFaceIndex: {bf.BaseFaceIndex}", path);
                textTree.Add($"FaceIndices: [{string.Join(", ", bf.FaceIndices)}]", path);
                textTree.Add($"WallFacesIndices: [{string.Join(", ", bf.WallFacesIndices)}]", path);
                textTree.Add($"ConnectedGeometryIndices: [{string.Join(", ", bf.ConnectedGeometryIndices)}]", path);
                textTree.Add($"AllFaces count: {bf.AllFaces?.Count ?? 0}", path);
                textTree.Add($"BaseFace: {(bf.BaseFace != null ? "Present" : "NULL")}", path);
                textTree.Add($"TopFacesIndices: [{string.Join(", ", bf.TopFacesIndices)}]", path);
                textTree.Add($"TopFaces count: {bf.TopFaces?.Count ?? 0}", path);
                textTree.Add($"BossBaseCurve: {(bf.BossBaseCurve != null ? "Present" : "NULL")}", path);
                textTree.Add($"BossSiblingFeatures count: {bf.BossSiblingFeatures?.Count ?? 0}", path);
                if (bf.BossSiblingFeatures != null && bf.BossSiblingFeatures.Count > 0)
                {
                    foreach (var kvp in bf.BossSiblingFeatures)
                    {
                        textTree.Add($"  Sibling[{kvp.Key}]: {kvp.Value.FeatureType}", path);
                    }
                }
                textTree.Add($"BoundingBox: {bf.BoundingBox}", path);

                if (bf.BaseFace != null)
                {
                    baseFaceTree.Add(bf.BaseFace, path);
                }

                if (bf.AllFaces != null)
                {
                    // AllFaces and FaceIndices are paired by position, so a null face is skipped
                    // without breaking the pairing for later faces.
                    for (int faceIdx = 0; faceIdx < bf.AllFaces.Count; faceIdx++)
                    {
                        var face = bf.AllFaces[faceIdx];
                        if (face != null)
                        {
                            allFacesTree.Add(face, path);

                            // A face counts as a wall when its paired index appears in
                            // WallFacesIndices. With FaceIndices [4, 7, 9], WallFacesIndices [7,
                            // 9] and three faces, faces 1 and 2 go to WallFaces. Faces beyond the
                            // end of FaceIndices only go to AllFaces.
                            if (faceIdx < bf.FaceIndices.Count && bf.WallFacesIndices.Contains(bf.FaceIndices[faceIdx]))
                            {
                                wallFacesTree.Add(face, path);
                            }
                        }
                    }
                }

                // An invalid bounding box is left out, so this output can have fewer branches than
                // Logs.
                if (bf.BoundingBox.IsValid)
                {
                    bboxTree.Add(new Box(bf.BoundingBox), path);
                }

                if (bf.TopFaces != null)
                {
                    foreach (var topFace in bf.TopFaces)
                    {
                        if (topFace != null)
                        {
                            topFacesTree.Add(topFace, path);
                        }
                    }
                }

                if (bf.BossBaseCurve != null)
                {
                    bossBaseCurveTree.Add(bf.BossBaseCurve, path);
                }

                // The counter only advances after every output for this boss is written, so path
                // stays correct throughout the loop body.
                bossIndex++;
            }

            // After the loop, bossIndex is one past the last boss branch, so the summary never
            // shares a branch with a boss; with no bosses it lands on {0}.
            var summaryPath = new GH_Path(bossIndex);
            textTree.Add("=== Summary ===", summaryPath);
            textTree.Add($"Total input features: {features.Count}", summaryPath);
            textTree.Add($"Total boss features: {bossIndex}", summaryPath);

            // Output indices follow the order in RegisterOutputParams, so reordering either list
            // means changing the other to match.
            DA.SetDataTree(0, textTree);
            DA.SetDataTree(1, baseFaceTree);
            DA.SetDataTree(2, wallFacesTree);
            DA.SetDataTree(3, allFacesTree);
            DA.SetDataTree(4, bboxTree);
            DA.SetDataTree(5, topFacesTree);
            DA.SetDataTree(6, bossBaseCurveTree);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Returns null, meaning no icon, when the embedded resource is missing; otherwise
                // each get builds a new Bitmap from the stream.
                var stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-checkbossf.png");
                if (stream == null) return null;
                return new System.Drawing.Bitmap(stream);
            }
        }
        /// <summary>
        /// Grasshopper uses this GUID to identify the component in saved definitions, so changing
        /// it breaks existing files that use it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("5979d9d4-d330-4a7b-8d6f-0110ea998163");
    }
}
