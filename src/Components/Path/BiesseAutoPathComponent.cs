/*
 * Turns extracted features, a tool library and a stock brep into sorted operations, the material,
 * a tool label for each operation and a log. SolveInstance checks the licence and inputs and gets
 * the material from the box through MaterialBoxAnalyzer. It then splits the features by concrete
 * type and walks each contour, calling ProcessChildFeatures on the contour's base face; that
 * method recurses into pocket base faces. Four processed-index sets are shared by this walk and
 * the later orphan loops, so each pocket, hole, boss and step is generated once. Generator
 * messages pass through CollectMessages into both the log and the runtime messages. Operations are
 * then sorted and renamed by position, and summary lines are inserted near the top of the log.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using lornenor.Params;
using lornenor.Types;
using lornenor.FabToolPathGenerator;
using lornenor.FeatureEngine;
using lornenor.ToolDataModels;
using lornenor.DataModels;
using lornenor.Utilities;
using lornenor.License;

namespace lornenor.Components.Path
{
    /// <summary>
    /// High-level component that orchestrates Biesse CNC operation generation.
    ///
    /// Takes extracted features (contours, pockets, holes, bosses, steps),
    /// a material stock box brep, and an available tool library. Automatically
    /// detects stock dimensions and generates operations suitable
    /// for Biesse machines.
    ///
    /// Features are processed in topological order: contours first, then child
    /// features (holes/pockets) on each face, then orphan features. Operations
    /// are sorted by type for optimal machining sequence.
    /// </summary>
    public class BiesseAutoPathComponent : GH_Component
    {
        public BiesseAutoPathComponent()
            : base("Create Biesse Operations", "CBO",
                "Create Biesse CNC operations from extracted features with material auto-detection",
                "TalvidorRobot", "03 Path") { }

        /// <summary>
        /// SolveInstance reads these inputs by position (0 to 3), so reordering them would shift
        /// every GetData index.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Feature(), "Features", "F",
                "Extracted features from brep", GH_ParamAccess.list);
            pManager.AddParameter(new Param_ToolDefinition(), "Tools", "T",
                "Available tool definitions", GH_ParamAccess.list);
            pManager.AddBrepParameter("MaterialBox", "MB",
                "Material box brep (pre-machining stock). Dimensions and thickness are auto-detected from bounding box.", GH_ParamAccess.item);
            // When nothing is connected, the default 5 is used; the value goes straight to
            // MaterialBoxAnalyzer.Analyze without any range check here.
            pManager.AddIntegerParameter("Origin", "O",
                "Biesse origin number PUOS (1 or 5)", GH_ParamAccess.item, 5);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_FabOperation(), "Operations", "Ops",
                "Generated fab operations (sorted for optimal machining order)", GH_ParamAccess.list);
            pManager.AddGenericParameter("Material", "Mat",
                "Auto-detected material definition (LX, LY, Thickness)", GH_ParamAccess.item);
            // This list is built from the same sorted operation list as Ops, so entry i describes
            // operation i.
            pManager.AddTextParameter("ToolIDs", "TID",
                "Tool ID/name selected for each operation (parallel to Ops)", GH_ParamAccess.list);
            pManager.AddTextParameter("Logs", "L", "Processing logs", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The licence check comes before any input is read, so an unlicensed run sets no
            // outputs at all.
            if (!LicenseManager.IsLicensed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, LicenseManager.InvalidReason);
                return;
            }

            // --- Gather inputs ---

            var features = new List<IFeatureBase>();
            var tools = new List<ToolDefinition>();
            Brep materialBox = null;
            int biesseOrigin = 5;

            // Each required input stops the solve with a warning when it is missing or empty, so
            // no partial outputs are produced.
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

            if (!DA.GetData(2, ref materialBox) || materialBox == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No material box provided");
                return;
            }

            // Origin is optional; if GetData fails, biesseOrigin keeps its initial 5.
            DA.GetData(3, ref biesseOrigin);

            // --- Material auto-detection ---

            MaterialDef material;
            // Any exception from the analyser becomes a component error and ends the solve before
            // features are touched.
            try
            {
                material = MaterialBoxAnalyzer.Analyze(materialBox, biesseOrigin);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Material analysis failed: {ex.Message}");
                return;
            }

            // This one thickness value is passed to every generator below.
            var thickness = material.Thickness;
            var logs = new List<string>();
            // This line stays at index 0; the summary lines inserted later at indices 1 to 3
            // therefore follow it.
            logs.Add($"Material: {material.Width:F1} x {material.Length:F1} x {thickness:F1} mm (Origin={biesseOrigin})");

            // --- Classify features ---

            var contours = features.OfType<FaceContourFeature>().ToList();
            // OfType filters by runtime type, so a feature of any other type is dropped without a
            // log entry or count.
            var pockets = features.OfType<PocketFeature>().ToList();
            var holes = features.OfType<HoleFeature>().ToList();
            var bosses = features.OfType<BossFeature>().ToList();
            var steps = features.OfType<StepFeature>().ToList();

            logs.Add($"Features: {contours.Count} contours, {holes.Count} holes, " +
                     $"{pockets.Count} pockets, {bosses.Count} bosses, {steps.Count} steps");

            var allOps = new List<FabOperation>();

            // Track which features have been processed to avoid duplicates
            var processedHoles = new HashSet<int>();
            // The sets are keyed by each feature's Index, so two features that report the same
            // Index are treated as one.
            var processedPockets = new HashSet<int>();
            var processedBosses = new HashSet<int>();
            var processedSteps = new HashSet<int>();

            // --- Process contours first (largest features, topological order) ---

            foreach (var contour in contours)
            {
                // Contours are not tracked in a processed set; each one in the list gets its own
                // generator.
                var contourGen = new FabContourGenerator(contour, tools, thickness);
                var pathOps = contourGen.GenerateOperations();
                // Messages are gathered right after GenerateOperations, so each feature's errors
                // and warnings appear in the log next to its operation line.
                CollectMessages(contourGen.errorMessages, contourGen.warningMessages, logs);
                allOps.AddRange(pathOps);

                // A contour that yields no operations writes no summary line; only its messages,
                // if any, reach the log.
                if (pathOps.Count > 0)
                {
                    logs.Add($"  Contour[{contour.Index}]: {pathOps.Count} ops " +
                             $"({string.Join(", ", pathOps.Select(o => o.OperationType))})");
                }

                // Process child features ON this contour's base face
                ProcessChildFeatures(contour.BaseFaceIndex, pockets, holes, bosses, steps,
                    tools, thickness, allOps, logs, processedHoles, processedPockets, processedBosses, processedSteps);
            }

            // --- Process remaining orphan features (not child of any processed contour) ---

            foreach (var hole in holes)
            {
                // A hole already reached through a contour face is skipped. Example: a hole with
                // ParentFaceIndices {3} under a contour whose BaseFaceIndex is 3 was generated
                // during the contour pass.
                if (processedHoles.Contains(hole.Index)) continue;

                var holeGen = new FabHoleGenerator(hole, tools, thickness);
                var holeOps = holeGen.GenerateOperations();
                CollectMessages(holeGen.errorMessages, holeGen.warningMessages, logs);
                allOps.AddRange(holeOps);
                // The index is marked after generation, so a later hole in this list with the same
                // Index is skipped.
                processedHoles.Add(hole.Index);

                if (holeOps.Count > 0)
                {
                    // Orphan lines show only the first operation's type, even when a generator
                    // returns several operations.
                    logs.Add($"  Hole[{hole.Index}] (orphan): {holeOps[0].OperationType}");
                }
            }

            foreach (var pocket in pockets)
            {
                if (processedPockets.Contains(pocket.Index)) continue;

                var pocketGen = new FabPocketGenerator(pocket, tools, thickness);
                var pocketOps = pocketGen.GenerateOperations();
                CollectMessages(pocketGen.errorMessages, pocketGen.warningMessages, logs);
                allOps.AddRange(pocketOps);
                processedPockets.Add(pocket.Index);

                if (pocketOps.Count > 0)
                {
                    logs.Add($"  Pocket[{pocket.Index}] (orphan): {pocketOps[0].OperationType}");
                }
            }

            // Orphan bosses and steps write no per-feature log line; they appear only through
            // their messages and the type summary.
            foreach (var boss in bosses)
            {
                if (processedBosses.Contains(boss.Index)) continue;

                var bossGen = new FabBossGenerator(boss, tools, thickness);
                var bossOps = bossGen.GenerateOperations();
                CollectMessages(bossGen.errorMessages, bossGen.warningMessages, logs);
                allOps.AddRange(bossOps);
                processedBosses.Add(boss.Index);
            }

            foreach (var step in steps)
            {
                if (processedSteps.Contains(step.Index)) continue;

                var stepGen = new FabStepGenerator(step, tools, thickness);
                var stepOps = stepGen.GenerateOperations();
                CollectMessages(stepGen.errorMessages, stepGen.warningMessages, logs);
                allOps.AddRange(stepOps);
                processedSteps.Add(step.Index);
            }

            // --- Sort operations for optimal machining order ---

            allOps = FabOperationSorter.Sort(allOps);

            // Assign final operation IDs
            for (int i = 0; i < allOps.Count; i++)
            {
                // Prefixes are added after sorting, so the zero-padded number follows final
                // machining order. For example, the fifth operation with ID "drill_2" becomes
                // "op_004_drill_2". From 1000 operations on, the number has four digits.
                allOps[i].OperationId = $"op_{i:D3}_{allOps[i].OperationId}";
            }

            // --- Tool IDs and summary ---

            var toolIDs = new List<string>();
            // An operation without a tool is labelled "unknown (? d=0.0)".
            foreach (var op in allOps)
            {
                var toolName = op.Tool?.GetBiesseToolName() ?? "unknown";
                var typeName = op.Tool?.Physical.Type.ToString() ?? "?";
                var diameter = op.Tool?.Physical.Diameter ?? 0;
                toolIDs.Add($"{toolName} ({typeName} d={diameter:F1})");
            }

            // The log holds at least the material and feature-count lines here, so inserting at 1,
            // then 2, then 3 is always in range and keeps the three summaries in order.
            logs.Insert(1, $"Generated {allOps.Count} operations total");

            // Summary by operation type
            var typeSummary = allOps
                .GroupBy(o => o.OperationType)
                .Select(g => $"{g.Key}={g.Count()}");
            // GroupBy keeps keys in the order they first appear, so the summary lists operation
            // types in sorted-operation order.
            logs.Insert(2, $"  Types: {string.Join(", ", typeSummary)}");

            // Tool summary
            var toolsUsed = toolIDs.Distinct().ToList();
            // Labels are compared as whole strings, so tools with the same name, type and diameter
            // count as one.
            logs.Insert(3, $"  Tools used: {string.Join(", ", toolsUsed)}");

            // Add error/warning messages to component
            foreach (var log in logs)
            {
                // CollectMessages writes every generator error with the prefix "Error: ", so this
                // scan picks those entries out of the log.
                if (log.StartsWith("Error"))
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, log);
            }

            // --- Output ---

            var ghOps = allOps.Select(op => new GH_FabOperation(op)).ToList();
            // Each operation is wrapped in a GH_FabOperation for the Param_FabOperation output.
            DA.SetDataList(0, ghOps);
            DA.SetData(1, material);
            DA.SetDataList(2, toolIDs);
            DA.SetDataList(3, logs);
        }

        /// <summary>
        /// Process child features (holes and pockets) that sit ON a processed contour's base face.
        /// Recursively processes nested child features.
        /// </summary>
        private void ProcessChildFeatures(int parentFaceIndex,
            List<PocketFeature> pocketFeatures, List<HoleFeature> holeFeatures,
            List<BossFeature> bossFeatures, List<StepFeature> stepFeatures,
            List<ToolDefinition> tools, double thickness,
            List<FabOperation> allOps, List<string> logs,
            HashSet<int> processedHoles, HashSet<int> processedPockets,
            HashSet<int> processedBosses, HashSet<int> processedSteps)
        {
            // Pockets on this face
            foreach (var pocket in pocketFeatures)
            {
                // A pocket matches only its single ParentFaceIndex. The processed check also
                // bounds the recursion, since a pocket can be handled at most once.
                if (pocket.ParentFaceIndex != parentFaceIndex || processedPockets.Contains(pocket.Index))
                    continue;

                var pocketGen = new FabPocketGenerator(pocket, tools, thickness);
                var pocketOps = pocketGen.GenerateOperations();
                CollectMessages(pocketGen.errorMessages, pocketGen.warningMessages, logs);
                allOps.AddRange(pocketOps);
                // The pocket is marked before recursing. The recursive call scans this same list,
                // and a pocket whose base face equals its parent face would otherwise match again
                // and recurse without end.
                processedPockets.Add(pocket.Index);

                if (pocketOps.Count > 0)
                {
                    logs.Add($"  Pocket[{pocket.Index}] -> {pocketOps[0].OperationType} " +
                             $"(parent face {parentFaceIndex})");
                }

                // Recurse into pocket's base face
                foreach (int childFace in pocket.BaseFacesIndices)
                {
                    // Example: contour face 0 leads to pocket A (ParentFaceIndex 0,
                    // BaseFacesIndices {5}), and this call with face 5 then generates features
                    // sitting on A's floor. Nested features are therefore emitted before holes on
                    // the outer face, and this order holds until sorting.
                    ProcessChildFeatures(childFace, pocketFeatures, holeFeatures,
                        bossFeatures, stepFeatures, tools, thickness,
                        allOps, logs, processedHoles, processedPockets, processedBosses, processedSteps);
                }
            }

            // Holes on this face
            foreach (var hole in holeFeatures)
            {
                // Holes can list several parent faces; the first visited face that matches claims
                // the hole, and the set stops the others from generating it again.
                if (!hole.ParentFaceIndices.Contains(parentFaceIndex) || processedHoles.Contains(hole.Index))
                    continue;

                var holeGen = new FabHoleGenerator(hole, tools, thickness);
                var holeOps = holeGen.GenerateOperations();
                CollectMessages(holeGen.errorMessages, holeGen.warningMessages, logs);
                allOps.AddRange(holeOps);
                processedHoles.Add(hole.Index);

                if (holeOps.Count > 0)
                {
                    logs.Add($"  Hole[{hole.Index}] -> {holeOps[0].OperationType} " +
                             $"(parent face {parentFaceIndex})");
                }
            }

            // Bosses on this face
            foreach (var boss in bossFeatures)
            {
                // Bosses match on any of their parent faces; the processed set keeps a boss on two
                // visited faces from being generated twice.
                if (!boss.ParentFaceIndices.Contains(parentFaceIndex) || processedBosses.Contains(boss.Index))
                    continue;

                // Bosses write no per-feature log line here; only their generator messages are
                // logged.
                var bossGen = new FabBossGenerator(boss, tools, thickness);
                var bossOps = bossGen.GenerateOperations();
                CollectMessages(bossGen.errorMessages, bossGen.warningMessages, logs);
                allOps.AddRange(bossOps);
                processedBosses.Add(boss.Index);
            }

            // Steps on this face
            foreach (var step in stepFeatures)
            {
                // Steps match on their BaseFaceIndex, unlike pockets, holes and bosses, which
                // match on parent indices.
                if (step.BaseFaceIndex != parentFaceIndex || processedSteps.Contains(step.Index))
                    continue;

                var stepGen = new FabStepGenerator(step, tools, thickness);
                var stepOps = stepGen.GenerateOperations();
                CollectMessages(stepGen.errorMessages, stepGen.warningMessages, logs);
                allOps.AddRange(stepOps);
                processedSteps.Add(step.Index);
            }
        }

        /// <summary>
        /// Copy error and warning messages from a tool path generator into the log list.
        /// </summary>
        private void CollectMessages(List<string> errors, List<string> warnings, List<string> logs)
        {
            // The "Error: " prefix is what the final scan in SolveInstance keys on when it raises
            // log lines as errors.
            foreach (var err in errors) logs.Add($"Error: {err}");
            foreach (var warn in warnings) logs.Add($"Warning: {warn}");

            // Messages are also raised on the component immediately, without the prefix used in
            // the log.
            foreach (var err in errors)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, err);
            foreach (var warn in warnings)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, warn);
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override Bitmap Icon
        {
            get
            {
                // When the embedded resource name is not found, the stream is null and no icon is
                // returned.
                var stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-biesseautopath.png");
                if (stream == null) return null;
                return new Bitmap(stream);
            }
        }

        /// <summary>
        /// Grasshopper identifies the component by this fixed GUID in saved definitions, so it must
        /// not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("7a3b9c1d-e2f4-5678-9abc-def012345678");
    }
}
