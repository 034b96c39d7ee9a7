/*
 * Takes a list of features and keeps those whose FeatureType is Step and which also cast to
 * StepFeature. Each kept step gets branch {n}, counted over accepted steps only, and it is written
 * into six output trees. The log tree receives scalar properties, index lists, counts and three
 * dictionary dumps. The geometry trees receive the base face, the wall faces, all faces, access
 * vectors and a world-aligned box. A summary is appended on the branch just past the last step. A
 * failed license check or an empty input ends the solve before any output is set.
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

namespace lornenor.Components.Debug

    {

    public class StepFeatureCheckerComponent : GH_Component
        {

        /// <summary>
        /// Arguments follow Grasshopper's order of name, nickname, description, category and
        /// subcategory; the debug subcategory groups this with the other checker components.
        /// </summary>
        public StepFeatureCheckerComponent ()
            : base (
                  "Check Step Features"
                , "CheckStepF"
                , "Check Step Feature properties and geometries"
                , "TalvidorRobot"
                , "99 Debug")
            {
            }

        protected override void RegisterInputParams (GH_InputParamManager pManager)
            {
            // With list access, one SolveInstance call sees every input feature, so step numbering
            // runs across the whole list.
            pManager.AddParameter (
                  new lornenor.Params.Param_Feature ()
                , "Step Features"
                , "SFs"
                , "Features to check for steps"
                , GH_ParamAccess.list);
            }

        protected override void RegisterOutputParams (GH_OutputParamManager pManager)
            {
            // All six outputs are trees so that each step occupies its own branch {n};
            // SolveInstance sets them by index 0 to 5 in this order.
            pManager.AddTextParameter (
                  "Logs"
                , "L"
                , "Logs and feature properties"
                , GH_ParamAccess.tree);
            pManager.AddBrepParameter (
                  "BaseFace"
                , "BF"
                , "Base face of step"
                , GH_ParamAccess.tree);
            pManager.AddBrepParameter (
                  "WallFaces"
                , "WF"
                , "Wall faces of step"
                , GH_ParamAccess.tree);
            pManager.AddBrepParameter (
                  "AllFaces"
                , "AF"
                , "All faces of step"
                , GH_ParamAccess.tree);
            pManager.AddVectorParameter (
                  "AccessVectors"
                , "AV"
                , "Access vectors for base faces"
                , GH_ParamAccess.tree);
            pManager.AddBoxParameter (
                  "BoundingBox"
                , "BB"
                , "Bounding box of step"
                , GH_ParamAccess.tree);
            }

        protected override void SolveInstance (IGH_DataAccess DA)
            {
            // Checked first so an unlicensed run reports an error and leaves every output unset.
            if (!LicenseManager.IsLicensed)
                {
                AddRuntimeMessage (
                    GH_RuntimeMessageLevel.Error,
                    LicenseManager.InvalidReason
                    );
                return;
                }

            var featureGooList = new List<GH_Feature> ();
            // A failed read and an empty list both stop here with a warning, so no summary branch
            // is produced either.
            if (!DA.GetDataList (0, featureGooList) || featureGooList == null || featureGooList.Count == 0)
                {
                AddRuntimeMessage (
                    GH_RuntimeMessageLevel.Warning
                    , "No features provided");
                return;
                }

            // Prepare data trees for outputs
            var logsTree = new Grasshopper.DataTree<string> ();
            var baseFaceTree = new Grasshopper.DataTree<Brep> ();
            var wallFacesTree = new Grasshopper.DataTree<Brep> ();
            var allFacesTree = new Grasshopper.DataTree<Brep> ();
            var accessVectorsTree = new Grasshopper.DataTree<Vector3d> ();
            var boundingBoxTree = new Grasshopper.DataTree<Box> ();

            // Counts accepted steps only. For inputs [pocket, step, step] the steps get branches
            // {0} and {1} with Feature Index 1 and 2, and the summary goes to {2}.
            int stepIndex = 0;

            for (int i = 0; i < featureGooList.Count; i++)
                {
                var goo = featureGooList[i];
                if (goo == null || goo.Value == null)
                    continue;

                var feature = goo.Value;

                // Only process step features
                if (feature.FeatureType != FeatureType.Step)
                    continue;

                // A feature tagged Step that does not cast to StepFeature is skipped silently and
                // does not use up a branch number.
                var step = feature as StepFeature;
                if (step == null)
                    continue;

                // Shared by every output tree so that branch {n} refers to the same step in all
                // outputs.
                var branchPath = new Grasshopper.Kernel.Data.GH_Path (stepIndex);

                // Helper to add strings to the current branch
                void AddProp (string str) => logsTree.Add (str, branchPath);

                // Create a log header for this step
                AddProp ($"=== Step [{stepIndex}] (Feature Index: {i}) ===");

                // Output feature properties
                AddProp ($"Index: {step.Index}");
                AddProp ($"StepType: {step.StepType}");
                AddProp ($"BaseFaceIndex: {step.BaseFaceIndex}");

                // Convert lists to strings for logging
                string faceIndices = string.Join (", ", step.FaceIndices);
                string wallIndices = string.Join (", ", step.WallFacesIndices);
                string connectedIndices = string.Join (", ", step.ConnectedGeometryIndices);
                string candidateIndices = string.Join (", ", step.BaseFaceCandidateIndices);

                AddProp ($"FaceIndices: [{faceIndices}]");
                AddProp ($"WallFacesIndices: [{wallIndices}]");
                AddProp ($"ConnectedGeometryIndices: [{connectedIndices}]");
                AddProp ($"BaseFaceCandidateIndices: [{candidateIndices}]");
                // The null-conditional access lets a missing face list report 0 instead of
                // throwing.
                AddProp ($"AllFaces count: {step.AllFaces?.Count ?? 0}");
                AddProp ($"WallFaces count: {step.WallFaces?.Count ?? 0}");
                AddProp ($"BaseFace: {(step.BaseFace != null ? "Present" : "NULL")}");
                AddProp ($"BoundingBox: {step.BoundingBox}");

                // Output face connection information
                if (step.FaceConnectionCounts != null && step.FaceConnectionCounts.Count > 0)
                    {
                    AddProp ("FaceConnectionCounts:");
                    foreach (var kvp in step.FaceConnectionCounts)
                        {
                        AddProp ($"  Face {kvp.Key}: {kvp.Value} connections");
                        }
                    }

                // Output base/wall face pairs
                if (step.BaseAndWallFacesPairIndices != null && step.BaseAndWallFacesPairIndices.Count > 0)
                    {
                    AddProp ("BaseAndWallFacesPairIndices:");
                    // Each key maps to a collection of wall indices; for a key 4 with walls 7 and
                    // 9 the line reads "Base 4 -> Walls [7, 9]".
                    foreach (var kvp in step.BaseAndWallFacesPairIndices)
                        {
                        string walls = string.Join (", ", kvp.Value);
                        AddProp ($"  Base {kvp.Key} -> Walls [{walls}]");
                        }
                    }

                // Output access vectors
                if (step.BaseAccessVectors != null && step.BaseAccessVectors.Count > 0)
                    {
                    AddProp ("BaseAccessVectors:");
                    foreach (var kvp in step.BaseAccessVectors)
                        {
                        // Each value carries both the vector and a bidirectional flag; the flag
                        // appears only in the log, because the vector output holds the vector
                        // alone.
                        AddProp ($"  Face {kvp.Key}: {kvp.Value.AccessVector} (bidirectional: {kvp.Value.isBidirectional})");
                        }
                    }

                // Output geometric data
                if (step.BaseFace != null)
                    {
                    // At most one base face per step, so this branch holds zero or one brep.
                    baseFaceTree.Add (step.BaseFace, branchPath);
                    }

                if (step.WallFaces != null)
                    {
                    // Null breps are skipped, so the WF branch can be shorter than the WallFaces
                    // count logged above.
                    foreach (var brep in step.WallFaces)
                        {
                        if (brep != null)
                            wallFacesTree.Add (brep, branchPath);
                        }
                    }

                if (step.AllFaces != null)
                    {
                    foreach (var brep in step.AllFaces)
                        {
                        if (brep != null)
                            allFacesTree.Add (brep, branchPath);
                        }
                    }

                // Output access vectors as 3D vectors
                if (step.BaseAccessVectors != null)
                    {
                    // Vectors are added in the dictionary's enumeration order without their face
                    // keys, so the BaseAccessVectors log lines show which face each vector belongs
                    // to.
                    foreach (var kvp in step.BaseAccessVectors)
                        {
                        accessVectorsTree.Add (kvp.Value.AccessVector, branchPath);
                        }
                    }

                // Output bounding box
                if (step.BoundingBox.IsValid)
                    {
                    boundingBoxTree.Add (new Box (step.BoundingBox), branchPath);
                    }

                // Advanced only for a step that reached this point, which keeps branch numbers
                // contiguous.
                stepIndex++;
                }

            // Add summary information in a separate branch
            var summaryBranch = new Grasshopper.Kernel.Data.GH_Path (stepIndex);
            logsTree.Add ($"=== Summary ===", summaryBranch);
            logsTree.Add ($"Total input features: {featureGooList.Count}", summaryBranch);
            logsTree.Add ($"Total step features: {stepIndex}", summaryBranch);

            // Set data outputs
            DA.SetDataTree (0, logsTree);
            DA.SetDataTree (1, baseFaceTree);
            DA.SetDataTree (2, wallFacesTree);
            DA.SetDataTree (3, allFacesTree);
            DA.SetDataTree (4, accessVectorsTree);
            DA.SetDataTree (5, boundingBoxTree);
            }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon
            {
            get
                {
                // Returns no icon when the embedded resource cannot be found, rather than
                // throwing.
                var stream = GetType ().Assembly.GetManifestResourceStream ("lornenor.Resources.icon-checkstepf.png");
                if (stream == null) return null;
                return new System.Drawing.Bitmap (stream);
                }
            }

        /// <summary>
        /// Saved definitions refer to the component by this GUID, so it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid =>
            new Guid ( "1b235e7b-fb29-4f64-ab58-d7f528d6fc0b" );
        }
    }
