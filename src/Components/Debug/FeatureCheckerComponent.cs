/*
 * Turns any list of features into a readable text tree for debugging, with one branch for each
 * input. SolveInstance writes a header for each feature and asks GetFeatureProperties for its
 * lines. GetFeatureProperties adds the fields shared by all features and then the fields of the
 * feature's concrete class. Three small formatters turn lists, bounding boxes and dictionaries
 * into compact strings. Nothing here changes the features; it only reads and prints them.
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
    public class FeatureCheckerComponent : GH_Component
    {
        public FeatureCheckerComponent()
            : base("Check Features", "CheckF", "Check each Feature", "TalvidorRobot", "99 Debug")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // List access lets one SolveInstance call see the whole list and number the branches
            // by input position.
            pManager.AddParameter(new Param_Feature(), "Features", "Fs", "", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Logs", "L", "Logs during feature extraction", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!License.LicenseManager.IsLicensed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, License.LicenseManager.InvalidReason);
                return;
            }
            var features = new List<IFeatureBase>();
            // Reads the input by name, so the string has to match the name registered in
            // RegisterInputParams.
            if (!DA.GetDataList("Features", features) || features == null || features.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No features provided");
                return;
            }

            var tree = new Grasshopper.DataTree<string>();

            for (int i = 0; i < features.Count; i++)
            {
                var feature = features[i];
                // The branch is the input index, and null entries still get their own branch, so
                // branch {i} always lines up with input item i. The other checker components skip
                // unmatched items instead.
                var path = new Grasshopper.Kernel.Data.GH_Path(i);

                if (feature == null)
                {
                    tree.Add($"=== Feature [{i}]: NULL ===", path);
                    continue;
                }

                tree.Add($"=== Feature [{i}]: {feature.FeatureType} ===", path);

                
                // All property lines for one feature land in the same branch, right after its
                // header line.
                var properties = GetFeatureProperties(feature);
                foreach (var prop in properties)
                {
                    tree.Add(prop, path);
                }
            }

            DA.SetDataTree(0, tree);
        }

        /// <summary>
        /// Builds the property lines for one feature: first the members every feature exposes, then
        /// extra lines chosen by its runtime type. The lines are indented two spaces so they read
        /// as children of the header.
        /// </summary>
        private List<string> GetFeatureProperties(IFeatureBase feature)
        {
            var props = new List<string>();

            props.Add($"  Index: {feature.Index}");
            props.Add($"  FaceIndices: [{FormatIntList(feature.FaceIndices)}]");
            props.Add($"  FeatureType: {feature.FeatureType}");
            props.Add($"  ConnectedGeometryIndices: [{FormatIntList(feature.ConnectedGeometryIndices)}]");

            // Type patterns are tried top to bottom and the first match wins, so if one of these
            // classes derived from another, the derived case would have to come first. Any other
            // class falls through to default and only gets the shared lines.
            switch (feature)
            {
                case FaceContourFeature faceContour:
                    props.Add($"  OuterContourType: {faceContour.OuterContourType}");
                    // Face geometry is reported only as present or missing, and face collections
                    // only by count, which keeps the log short.
                    props.Add($"  BaseFace: {(faceContour.BaseFace != null ? "Valid" : "Null")}");
                    props.Add($"  BaseFaceIndex: {faceContour.BaseFaceIndex}");
                    props.Add($"  AllFaces.Count: {faceContour.AllFaces?.Count ?? 0}");
                    props.Add($"  FaceAccessVectors.Count: {faceContour.FaceAccessVectors?.Count ?? 0}");
                    props.Add($"  BoundingBox: {FormatBoundingBox(faceContour.BoundingBox)}");
                    props.Add($"  IsCutableBySaw: {faceContour.IsCutableBySaw}");
                    break;

                case HoleFeature hole:
                    props.Add($"  HoleType: {hole.HoleType}");
                    props.Add($"  HoleShape: {hole.HoleShape}");
                    props.Add($"  BaseFace: {(hole.BaseFace != null ? "Valid" : "Null")}");
                    props.Add($"  BaseFaceIndex: {hole.BaseFaceIndex}");
                    props.Add($"  AllFaces.Count: {hole.AllFaces?.Count ?? 0}");
                    props.Add($"  WallFacesIndices: [{FormatIntList(hole.WallFacesIndices)}]");
                    props.Add($"  BoundingBox: {FormatBoundingBox(hole.BoundingBox)}");
                    props.Add($"  ParentFaceIndices: [{FormatIntList(hole.ParentFaceIndices)}]");
                    props.Add($"  FaceAccessVectors.Count: {hole.FaceAccessVectors?.Count ?? 0}");
                    break;

                case PocketFeature pocket:
                    props.Add($"  PocketType: {pocket.PocketType}");
                    props.Add($"  PocketBaseType: {pocket.PocketBaseShape}");
                    props.Add($"  PocketShape: {pocket.PocketShape}");
                    props.Add($"  BaseFaces.Count: {pocket.BaseFaces?.Count ?? 0}");
                    props.Add($"  BaseFacesIndices: [{FormatIntList(pocket.BaseFacesIndices)}]");
                    props.Add($"  OtherFaces.Count: {pocket.OtherFaces?.Count ?? 0}");
                    props.Add($"  OtherFacesIndices: [{FormatIntList(pocket.OtherFacesIndices)}]");
                    props.Add($"  AllFaces.Count: {pocket.AllFaces?.Count ?? 0}");
                    props.Add($"  BoundingBox: {FormatBoundingBox(pocket.BoundingBox)}");
                    props.Add($"  maxDepth: {pocket.maxDepth}");
                    props.Add($"  ParentFaceIndex: {pocket.ParentFaceIndex}");
                    break;

                case SlotFeature slot:
                    props.Add($"  SlotType: {slot.SlotType}");
                    props.Add($"  BaseFace: {(slot.BaseFace != null ? "Valid" : "Null")}");
                    props.Add($"  AllFaces.Count: {slot.AllFaces?.Count ?? 0}");
                    props.Add($"  BoundingBox: {FormatBoundingBox(slot.BoundingBox)}");
                    break;

                case StepFeature step:
                    props.Add($"  StepType: {step.StepType}");
                    props.Add($"  BaseFace: {(step.BaseFace != null ? "Valid" : "Null")}");
                    props.Add($"  BaseFaceIndex: {step.BaseFaceIndex}");
                    props.Add($"  WallFaces.Count: {step.WallFaces?.Count ?? 0}");
                    props.Add($"  WallFacesIndices: [{FormatIntList(step.WallFacesIndices)}]");
                    props.Add($"  AllFaces.Count: {step.AllFaces?.Count ?? 0}");
                    // Prints each base index with its list of wall indices, for example "{3: [5,
                    // 6]}".
                    props.Add($"  BaseAndWallFacesPairIndices: {FormatDictionary(step.BaseAndWallFacesPairIndices)}");
                    props.Add($"  BoundingBox: {FormatBoundingBox(step.BoundingBox)}");
                    break;

                case BossFeature boss:
                    props.Add($"  BossType: {boss.BossType}");
                    props.Add($"  BaseFace: {(boss.BaseFace != null ? "Valid" : "Null")}");
                    props.Add($"  BaseFaceIndex: {boss.BaseFaceIndex}");
                    props.Add($"  AllFaces.Count: {boss.AllFaces?.Count ?? 0}");
                    props.Add($"  WallFacesIndices: [{FormatIntList(boss.WallFacesIndices)}]");
                    props.Add($"  BoundingBox: {FormatBoundingBox(boss.BoundingBox)}");
                    break;

                default:
                    // An unknown type is still logged rather than skipped, so every branch has at
                    // least its header and the shared lines.
                    props.Add($"  (Unknown feature type)");
                    break;
            }

            return props;
        }

        /// <summary>
        /// Keeps a null list distinct from an empty one: inside the brackets, null prints "[Null]"
        /// and empty prints "[]". Otherwise the values are joined with commas, so [1, 4] prints
        /// "[1, 4]".
        /// </summary>
        private string FormatIntList(List<int> list)
        {
            if (list == null) return "Null";
            if (list.Count == 0) return "";
            return string.Join(", ", list);
        }

        /// <summary>
        /// An invalid box prints a fixed marker instead of coordinates. Valid corners use two
        /// decimals in the current culture, so Max (10.5, 2, 3) prints "Max(10.50, 2.00, 3.00)".
        /// </summary>
        private string FormatBoundingBox(BoundingBox bb)
        {
            if (!bb.IsValid) return "Invalid/Empty";
            return $"Min({bb.Min.X:F2}, {bb.Min.Y:F2}, {bb.Min.Z:F2}) Max({bb.Max.X:F2}, {bb.Max.Y:F2}, {bb.Max.Z:F2})";
        }

        /// <summary>
        /// Null and empty dictionaries both print "{}". Entries appear in the dictionary's
        /// enumeration order, and each value list goes through FormatIntList.
        /// </summary>
        private string FormatDictionary(Dictionary<int, List<int>> dict)
        {
            if (dict == null || dict.Count == 0) return "{}";

            var entries = new List<string>();
            foreach (var kvp in dict)
            {
                entries.Add($"{kvp.Key}: [{FormatIntList(kvp.Value)}]");
            }
            return "{" + string.Join(", ", entries) + "}";
        }


        public override GH_Exposure Exposure => GH_Exposure.primary;


        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Returns null, meaning no icon, when the embedded resource is missing; otherwise
                // each get builds a new Bitmap.
                var stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-checkf.png");
                if (stream == null) return null;
                return new System.Drawing.Bitmap(stream);
            }
        }


        /// <summary>
        /// This GUID identifies the component in saved definitions, so it has to stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("3161bf51-729a-4ced-864f-3c4b40d7a276");

    }
}
