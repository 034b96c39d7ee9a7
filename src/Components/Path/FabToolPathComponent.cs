/*
 * Turns extracted features into machining operations by handing each one to a type-specific
 * generator and collecting its operations and messages. Face contours come first, each followed by
 * the pockets, holes, bosses and steps attached to its faces. This recurses into features under
 * pocket base faces. Holes and pockets not yet covered by an operation id are then generated on
 * their own. Finally every id gets a sequence prefix, messages become runtime errors or warnings,
 * and operations and logs are output in generation order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using lornenor.DataModels;
using lornenor.Types;
using lornenor.Params;
using lornenor.FeatureEngine;
using lornenor.FabToolPathGenerator;
using lornenor.ToolDataModels;
using lornenor.Utilities;
using lornenor.License;

namespace lornenor.Components.Path
{
    /// <summary>
    /// Automatically generates machining operations from extracted features.
    /// 
    /// Takes:
    ///   - Features: List of extracted machining features
    ///   - Tools: List of available tool definitions
    ///   - Thickness: Panel thickness in mm
    /// 
    /// Outputs:
    ///   - Ops: List of generated FabOperations (contour, pocket, hole, boss, step)
    ///   - Logs: Processing logs and any issues found
    /// </summary>
    public class FabToolPathComponent : GH_Component
    {
        public FabToolPathComponent()
            : base("Biesse Tool Path", "BTP",
                   "Automatically generate Biesse CNC operations from extracted features",
                   "TalvidorRobot", "03 Path") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Feature(), "Features", "F", "Extracted features from brep", GH_ParamAccess.list);
            pManager.AddParameter(new Param_ToolDefinition(), "Tools", "T", "Available tool definitions", GH_ParamAccess.list);
            pManager.AddNumberParameter("Thickness", "Thk", "Panel thickness (mm)", GH_ParamAccess.item, 24.0);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_FabOperation(), "Ops", "Ops", "Generated fab operations", GH_ParamAccess.list);
            pManager.AddTextParameter("Logs", "L", "Processing logs", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!License.LicenseManager.IsLicensed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, License.LicenseManager.InvalidReason);
                return;
            }

            // Get inputs
            var features = new List<IFeatureBase>();
            var tools = new List<ToolDefinition>();
            double thickness = 24.0;

            // Missing or empty features or tools give a warning and no output; thickness stays 24
            // when unset.
            if (!DA.GetDataList(0, features) || features == null || features.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No features provided");
                return;
            }

            if (!DA.GetDataList(1, tools) || tools == null || tools.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No tools provided");
                return;
            }

            DA.GetData(2, ref thickness);

            // Features are split by concrete type, and any other type is ignored. Bosses and steps
            // are only ever generated as children of a face contour.
            var faceContours = features.OfType<FaceContourFeature>().ToList();
            var pockets = features.OfType<PocketFeature>().ToList();
            var holes = features.OfType<HoleFeature>().ToList();
            var bosses = features.OfType<BossFeature>().ToList();
            var steps = features.OfType<StepFeature>().ToList();

            var generatedOps = new List<DataModels.FabOperation>();
            var generatorLogs = new List<string>();

            // Process Face Contours
            foreach (var contour in faceContours)
            {
                // Every generator gets the full tool list and the thickness; its errors and then
                // its warnings are appended to the logs, and its operations come before those of
                // its children.
                var gen = new FabContourGenerator(contour, tools, thickness);
                var ops = gen.GenerateOperations();
                generatorLogs.AddRange(gen.errorMessages);
                generatorLogs.AddRange(gen.warningMessages);
                generatedOps.AddRange(ops);
                
                // Also match subordinate features inside this contour
                ProcessChildFeatures(contour.BaseFaceIndex, pockets, holes, bosses, steps, tools, thickness, generatedOps, generatorLogs);
            }

            // Note: Isolated features (not attached to processed contours) can be mapped here as well
            foreach (var hole in holes)
            {
                // A hole counts as already handled when any operation id contains "hole_" and ends
                // with "_" followed by its index.
                if (!generatedOps.Any(op => op.OperationId.Contains("hole_") && op.OperationId.EndsWith($"_{hole.Index}")))
                {
                    // Reached only by holes that no contour branch produced; the check above
                    // depends on generators giving hole ids that contain hole_ and end in _ plus
                    // the hole index, or the hole would be generated a second time.
                    var holeGen = new FabHoleGenerator(hole, tools, thickness);
                    var ops = holeGen.GenerateOperations();
                    generatorLogs.AddRange(holeGen.errorMessages);
                    generatorLogs.AddRange(holeGen.warningMessages);
                    generatedOps.AddRange(ops);
                }
            }

            foreach (var pocket in pockets)
            {
                // Pockets use the same id rule with pocket_, so pockets already made as children
                // of a contour are skipped here.
                if (!generatedOps.Any(op => op.OperationId.Contains("pocket_") && op.OperationId.EndsWith($"_{pocket.Index}")))
                {
                    var pocketGen = new FabPocketGenerator(pocket, tools, thickness);
                    var ops = pocketGen.GenerateOperations();
                    generatorLogs.AddRange(pocketGen.errorMessages);
                    generatorLogs.AddRange(pocketGen.warningMessages);
                    generatedOps.AddRange(ops);
                }
            }

            // Deduplicate operation IDs
            for (int i = 0; i < generatedOps.Count; i++)
            {
                // Prefixing the position makes every id unique while keeping the old text, so the
                // eighth op, named hole_3, becomes op_007_hole_3; past 999 the number grows wider.
                // This runs only after all id checks are done.
                generatedOps[i].OperationId = $"op_{i:D3}_{generatedOps[i].OperationId}";
            }

            foreach (string log in generatorLogs)
            {
                // Only messages that begin with Error become runtime errors; every other message,
                // including errors worded another way, shows as a warning.
                if (log.StartsWith("Error"))
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, log);
                else
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, log);
            }
            // Inserted after the messages are posted, so the summary appears only in the Logs
            // output; its feature count includes features of types no generator handles.
            generatorLogs.Insert(0, $"Generated {generatedOps.Count} operations from {features.Count} features");
            var opsTyped = generatedOps.Select(op => new GH_FabOperation(op)).ToList();
            DA.SetDataList(0, opsTyped);
            DA.SetDataList(1, generatorLogs);
        }

        // Helper to process child features of a face contour
        private void ProcessChildFeatures(
            int parentFaceIndex,
            List<PocketFeature> pocketFeatures,
            List<HoleFeature> holeFeatures,
            List<BossFeature> bossFeatures,
            List<StepFeature> stepFeatures,
            List<ToolDefinition> tools,
            double thickness,
            List<DataModels.FabOperation> allOps,
            List<string> logs)
        {
            // Find child pockets
            foreach (var pocket in pocketFeatures)
            {
                // A child pocket matches on its single parent face. After its own operations are
                // added, each of its base faces becomes a parent in turn, so features on a pocket
                // floor follow that pocket. Unlike holes, child pockets are not checked against
                // existing ids.
                if (pocket.ParentFaceIndex == parentFaceIndex)
                {
                    var pocketGen = new FabPocketGenerator(pocket, tools, thickness);
                    var ops = pocketGen.GenerateOperations();
                    logs.AddRange(pocketGen.errorMessages);
                    logs.AddRange(pocketGen.warningMessages);
                    allOps.AddRange(ops);

                    // Recursively process pockets within pockets
                    foreach (int baseFaceIdx in pocket.BaseFacesIndices)
                    {
                        ProcessChildFeatures(baseFaceIdx, pocketFeatures, holeFeatures, bossFeatures, stepFeatures, tools, thickness, allOps, logs);
                    }
                }
            }

            // Find child holes
            foreach (var hole in holeFeatures)
            {
                // A hole already generated under another of its parent faces is not made again.
                if (hole.ParentFaceIndices.Contains(parentFaceIndex)
                    && !allOps.Any(op => op.OperationId.Contains("hole_") && op.OperationId.EndsWith($"_{hole.Index}")))
                {
                    var holeGen = new FabHoleGenerator(hole, tools, thickness);
                    var ops = holeGen.GenerateOperations();
                    logs.AddRange(holeGen.errorMessages);
                    logs.AddRange(holeGen.warningMessages);
                    allOps.AddRange(ops);
                }
            }

            // Find child bosses
            foreach (var boss in bossFeatures)
            {
                // Bosses match when this face is among their parent faces.
                if (boss.ParentFaceIndices.Contains(parentFaceIndex))
                {
                    var bossGen = new FabBossGenerator(boss, tools, thickness);
                    var ops = bossGen.GenerateOperations();
                    logs.AddRange(bossGen.errorMessages);
                    logs.AddRange(bossGen.warningMessages);
                    allOps.AddRange(ops);
                }
            }
            
            // Find child steps
            foreach (var step in stepFeatures)
            {
                // Steps match on their base face rather than on a parent face.
                if (step.BaseFaceIndex == parentFaceIndex)
                {
                    var stepGen = new FabStepGenerator(step, tools, thickness);
                    var ops = stepGen.GenerateOperations();
                    logs.AddRange(stepGen.errorMessages);
                    logs.AddRange(stepGen.warningMessages);
                    allOps.AddRange(ops);
                }
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                var stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-fabtoolpath.png");
                return stream != null ? new System.Drawing.Bitmap(stream) : null;
            }
        }

        public override Guid ComponentGuid => new Guid("0c136fb9-f645-489c-bd01-91975b712d96");
    }
}
