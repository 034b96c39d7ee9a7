/*
 * Takes a list of features and keeps only those whose FeatureType is Pocket and which also cast to
 * PocketFeature. For each kept pocket it writes its properties as text lines and its geometry into
 * seven output trees. Each kept pocket gets branch {n}, where n counts only accepted pockets, so
 * branch n means the same pocket in every output. The log header also records the pocket's
 * position in the input list. After the loop a summary goes to the log tree on the branch just
 * past the last pocket. A failed license check or an empty input stops the solve before any output
 * is set.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using lornenor.Types;
using lornenor.FeatureEngine;
using lornenor.License;
using System.Linq;

namespace lornenor.Components.Debug

    {

    public class PocketFeatureCheckerComponent : GH_Component
        {

        /// <summary>
        /// Arguments follow Grasshopper's order of name, nickname, description, category and
        /// subcategory, which places the component under the category tab in its debug panel.
        /// </summary>
        public PocketFeatureCheckerComponent ()
            : base (
                  "Check Pocket Features"
                , "CheckPocketF"
                , "Check Pocket Feature"
                , "TalvidorRobot"
                , "99 Debug")
            {
            }

        protected override void RegisterInputParams (GH_InputParamManager pManager)
            {
            // List access makes Grasshopper pass the whole input list to one SolveInstance call,
            // which is what lets the loop number pockets across the list.
            pManager.AddParameter (
                  new lornenor.Params.Param_Feature ()
                , "Pocket Features"
                , "PFs"
                , ""
                , GH_ParamAccess.list);
            }

        protected override void RegisterOutputParams (GH_OutputParamManager pManager)
            {
            // Every output uses tree access because each accepted pocket writes into its own
            // branch; SolveInstance sets them by index 0 to 6 in this registration order.
            pManager.AddTextParameter (
                  "Logs"
                , "L"
                , "Logs and feature properties"
                , GH_ParamAccess.tree);
            pManager.AddBrepParameter (
                  "BaseFaces"
                , "BF"
                , "Base faces of pocket"
                , GH_ParamAccess.tree);
            pManager.AddBrepParameter (
                  "OtherFaces"
                , "OF"
                , "Wall/other faces of pocket"
                , GH_ParamAccess.tree);
            pManager.AddBrepParameter (
                  "AllFaces"
                , "AF"
                , "All faces of pocket"
                , GH_ParamAccess.tree);
            pManager.AddCurveParameter (
                  "PocketEdgeLoopCurve"
                , "EC"
                , "Pocket edge loop curve (opening)"
                , GH_ParamAccess.tree);
            pManager.AddBrepParameter (
                  "ParentFace"
                , "PF"
                , "Parent face containing the pocket"
                , GH_ParamAccess.tree);
            pManager.AddBoxParameter (
                  "BoundingBox"
                , "BB"
                , "Bounding box of pocket"
                , GH_ParamAccess.tree);
            }

        protected override void SolveInstance (IGH_DataAccess DA)
            {
            // The license check runs before any input is read; when it fails the component reports
            // an error and sets no outputs.
            if (!LicenseManager.IsLicensed)
                {
                AddRuntimeMessage (
                    GH_RuntimeMessageLevel.Error,
                    LicenseManager.InvalidReason
                    );
                return;
                }

            var featureGooList = new List<GH_Feature> ();
            // GetDataList returns false when it cannot collect data, and an empty list is treated
            // the same way, so in both cases no tree is set, not even the summary.
            if (!DA.GetDataList (0, featureGooList) || featureGooList == null || featureGooList.Count == 0)
                {
                AddRuntimeMessage (
                    GH_RuntimeMessageLevel.Warning
                    , "No features provided");
                return;
                }

            // Prepare data trees for outputs
            var logsTree = new Grasshopper.DataTree<string> ();
            var baseFacesTree = new Grasshopper.DataTree<Brep> ();
            var otherFacesTree = new Grasshopper.DataTree<Brep> ();
            var allFacesTree = new Grasshopper.DataTree<Brep> ();
            var edgeLoopTree = new Grasshopper.DataTree<Curve> ();
            var parentFaceTree = new Grasshopper.DataTree<Brep> ();
            var boundingBoxTree = new Grasshopper.DataTree<Box> ();

            // Counts accepted pockets only, so it can lag behind i. For inputs [step, pocket,
            // null, pocket] the pockets land in branches {0} and {1}, their headers show Feature
            // Index 1 and 3, and the summary goes to {2}.
            int pocketIndex = 0;

            for (int i = 0; i < featureGooList.Count; i++)
                {
                var goo = featureGooList[i];
                if (goo == null || goo.Value == null)
                    continue;

                var feature = goo.Value;

                // Only process pocket features
                if (feature.FeatureType != FeatureType.Pocket)
                    continue;

                // A feature tagged Pocket that is not a PocketFeature is skipped without a message
                // and does not advance pocketIndex.
                var pocket = feature as PocketFeature;
                if (pocket == null)
                    continue;

                // The same path is used in every output tree. A pocket with no data for one output
                // simply has no branch in that tree.
                var branchPath = new Grasshopper.Kernel.Data.GH_Path (pocketIndex);

                // Helper to add strings to the current branch
                void AddProp (string str) => logsTree.Add (str, branchPath);

                // Create a log header for this pocket
                AddProp ($"=== Pocket [{pocketIndex}] (Feature Index: {i}) ===");

                // Output feature properties
                AddProp ($"Index: {pocket.Index}");
                AddProp ($"PocketType: {pocket.PocketType}");
                AddProp ($"PocketShape: {pocket.PocketShape}");
                AddProp ($"PocketBaseType: {pocket.PocketBaseShape}");
                AddProp ($"HasIsland: {pocket.HasIsland}");
                AddProp ($"MaxDepth: {pocket.maxDepth}");
                AddProp ($"ParentFaceIndex: {pocket.ParentFaceIndex}");

                // Convert lists to strings for logging
                string baseFaceIndices = string.Join (", ", pocket.BaseFacesIndices);
                string otherFaceIndices = string.Join (", ", pocket.OtherFacesIndices);
                string faceIndices = string.Join (", ", pocket.FaceIndices);
                string loopIndices = string.Join (", ", pocket.PocketEdgeLoopIndices);
                string connectedIndices = string.Join (", ", pocket.ConnectedGeometryIndices);

                AddProp ($"BaseFacesIndices: [{baseFaceIndices}]");
                AddProp ($"OtherFacesIndices: [{otherFaceIndices}]");
                AddProp ($"FaceIndices: [{faceIndices}]");
                AddProp ($"PocketEdgeLoopIndices: [{loopIndices}]");
                AddProp ($"PocketEdgeLoopCurve: {(pocket.PocketEdgeLoopCurve != null ? "Present" : "NULL")}");
                AddProp ($"ConnectedGeometryIndices: [{connectedIndices}]");

                AddProp ($"BoundingBox: {pocket.BoundingBox}");
                // Output BaseFaceInnerLoopIsConcave information
                if (pocket.BaseFaceInnerLoopIsConcave != null && pocket.BaseFaceInnerLoopIsConcave.Count > 0)
                    {
                    for (int fIdx = 0; fIdx < pocket.BaseFaceInnerLoopIsConcave.Count; fIdx++)
                        {
                        var innerLoops = pocket.BaseFaceInnerLoopIsConcave[fIdx];
                        string loopConcavity = string.Join (", ", innerLoops);
                        AddProp ($"  BaseFace[{fIdx}] InnerLoopIsConcave: [{loopConcavity}]");
                        }
                    }

                // Output geometric data
                if (pocket.BaseFaces != null)
                    {
                    // Null breps are dropped, so a face branch can hold fewer items than the
                    // matching index list in the log.
                    foreach (var brep in pocket.BaseFaces)
                        {
                        if (brep != null)
                            baseFacesTree.Add (brep, branchPath);
                        }
                    }

                if (pocket.OtherFaces != null)
                    {
                    foreach (var brep in pocket.OtherFaces)
                        {
                        if (brep != null)
                            otherFacesTree.Add (brep, branchPath);
                        }
                    }

                if (pocket.AllFaces != null)
                    {
                    foreach (var brep in pocket.AllFaces)
                        {
                        if (brep != null)
                            allFacesTree.Add (brep, branchPath);
                        }
                    }

                if (pocket.PocketEdgeLoopCurve != null)
                    {
                    edgeLoopTree.Add (pocket.PocketEdgeLoopCurve, branchPath);
                    }

                if (pocket.ParentFace != null)
                    {
                    parentFaceTree.Add (pocket.ParentFace, branchPath);
                    }

                // An invalid bounding box adds nothing, so the BB output can lack a branch that
                // the log tree still has.
                if (pocket.BoundingBox.IsValid)
                    {
                    // A Box built from a BoundingBox is aligned to the world axes.
                    boundingBoxTree.Add (new Box (pocket.BoundingBox), branchPath);
                    }

                // Incremented only after a pocket has been fully written, so the next accepted
                // pocket gets the next branch number.
                pocketIndex++;
                }

            // Add summary information in a separate branch
            var summaryBranch = new Grasshopper.Kernel.Data.GH_Path (pocketIndex);
            logsTree.Add ($"=== Summary ===", summaryBranch);
            logsTree.Add ($"Total input features: {featureGooList.Count}", summaryBranch);
            logsTree.Add ($"Total pocket features: {pocketIndex}", summaryBranch);

            // Set data outputs
            DA.SetDataTree (0, logsTree);
            DA.SetDataTree (1, baseFacesTree);
            DA.SetDataTree (2, otherFacesTree);
            DA.SetDataTree (3, allFacesTree);
            DA.SetDataTree (4, edgeLoopTree);
            DA.SetDataTree (5, parentFaceTree);
            DA.SetDataTree (6, boundingBoxTree);
            }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon
            {
            get
                {
                // Reads the icon from an embedded resource each time the getter runs; if no
                // resource has this name, the component shows no icon.
                var stream = GetType ().Assembly.GetManifestResourceStream ("lornenor.Resources.icon-checkpocketf.png");
                if (stream == null) return null;
                return new System.Drawing.Bitmap (stream);
                }
            }

        /// <summary>
        /// Grasshopper identifies the component by this GUID in saved definitions, so it must not
        /// change.
        /// </summary>
        public override Guid ComponentGuid =>
            new Guid ( "ca2f9a1c-2fc1-4ce2-8e44-fe0ddb03f58b" );
        }
    }
