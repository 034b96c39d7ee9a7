/*
 * Inserts a set-tool command into each branch of a robot command tree, selected from the tool ID
 * given for that branch. Tool definitions are indexed by ToolId without regard to case, and later
 * duplicates replace earlier ones. Set-tool command objects are indexed by the first run of digits
 * in their text. The command tree is then walked in path order. A tool ID is turned into a tool
 * number through the definition's entry for one fixed machine key. An empty or "NONE" ID reuses
 * the last number that was resolved. The matching command is inserted at position 6 of a branch
 * that has more than six items. IDs that cannot be resolved are reported once each after the walk.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using lornenor.Types;

namespace lornenor.Components.Utility

{
    public class SetPRCToolsComponent : GH_Component
        {
        public SetPRCToolsComponent ()
            : base (
                  "Set PRC Tools",
                  "SPT",
                  "Inject KUKA|prc set-tool commands into a PRC command tree",
                  "TalvidorRobot",
                  "05 Utility")
            {
            }

        protected override void RegisterInputParams (GH_InputParamManager pManager)
            {
            pManager.AddGenericParameter (
                "KUKA PRC Command",
                "KPC",
                "KUKA|prc command object tree to inject tool commands into",
                GH_ParamAccess.tree);

            // Only the first item of a matching branch is read, and a path missing from this tree
            // counts as having no ID.
            pManager.AddTextParameter (
                "TOOL ID List",
                "TID",
                "Tool ID string tree with the same structure as KUKA PRC Command",
                GH_ParamAccess.tree);

            pManager.AddParameter (
                new lornenor.Params.Param_ToolDefinition (),
                "Tool Definition",
                "TD",
                "List of tool definitions used to resolve KUKA tool numbers",
                GH_ParamAccess.list);

            pManager.AddGenericParameter (
                "KUKA Tool Command",
                "KTC",
                "List of KUKA|prc set-tool command objects (e.g. 'Set Tool 3')",
                GH_ParamAccess.list);
            }

        protected override void RegisterOutputParams (GH_OutputParamManager pManager)
            {
            pManager.AddGenericParameter (
                "Kuka|prc Command",
                "Command",
                "KUKA|prc command tree with set-tool commands prepended to each branch",
                GH_ParamAccess.tree);
            }

        protected override void SolveInstance (IGH_DataAccess DA)
            {
            // --- License check ---
            if (!License.LicenseManager.IsLicensed)
                {
                AddRuntimeMessage (
                    GH_RuntimeMessageLevel.Error,
                    License.LicenseManager.InvalidReason);
                return;
                }

            // --- Input retrieval ---
            GH_Structure<IGH_Goo> commandTree;
            GH_Structure<GH_String> toolIdTree;
            var toolDefGoos = new List<GH_ToolDefinition> ();
            var toolCmdGoos = new List<IGH_Goo> ();

            // Each required input must deliver data; any failed read returns with all outputs
            // unset and no message from this component.
            if (!DA.GetDataTree (0, out commandTree))
                {
                return;
                }

            if (!DA.GetDataTree (1, out toolIdTree))
                {
                return;
                }

            if (!DA.GetDataList (2, toolDefGoos))
                {
                return;
                }

            if (!DA.GetDataList (3, toolCmdGoos))
                {
                return;
                }

            // --- Build tool ID -> ToolDefinition lookup ---
            var toolIdToDef = new Dictionary<string, lornenor.ToolDataModels.ToolDefinition> (
                StringComparer.OrdinalIgnoreCase);

            // Null goos or values are skipped; a repeated ToolId, compared without case, keeps the
            // last definition.
            foreach (var gooTD in toolDefGoos)
                {
                if (gooTD?.Value != null)
                    {
                    toolIdToDef[gooTD.Value.ToolId] = gooTD.Value;
                    }
                }

            // --- Build tool command number -> IGH_Goo lookup ---
            // Parse the integer out of each tool command goo (e.g. "Set KUKA|prc Command 11" -> 11)
            var cmdToolNumToGoo = new Dictionary<int, IGH_Goo> ();

            // The tool number comes from the goo's text form: "Set Tool 3" yields 3. A goo with no
            // digits is skipped, and two goos that give the same number leave the later one.
            foreach (var goo in toolCmdGoos)
                {
                if (goo == null) continue;

                string raw = goo.ToString ();
                var match = Regex.Match (raw, @"\d+");

                if (match.Success && int.TryParse (match.Value, out int num))
                    {
                    cmdToolNumToGoo[num] = goo;
                    }
                }
            // --- Main outer loop over the KUKA PRC command tree ---
            var outputTree = new GH_Structure<IGH_Goo> ();
            // Carried from branch to branch in path order, so a branch without its own ID inherits
            // the tool of the nearest earlier branch that resolved one.
            int? lastActiveToolNum = null;
            var unresolvedToolIds = new HashSet<string> (StringComparer.OrdinalIgnoreCase);

            foreach (GH_Path path in commandTree.Paths)
                {
                // Extract the tool ID string for this branch
                string toolIdStr = null;

                if (toolIdTree.PathExists (path))
                    {
                    var toolIdBranch = toolIdTree.get_Branch (path);
                    if (toolIdBranch != null && toolIdBranch.Count > 0)
                        {
                        toolIdStr = (toolIdBranch[0] as GH_String)?.Value;
                        }
                    }

                // Resolve tool command to insert
                int? resolvedToolNum = null;

                // Null, empty or "NONE" IDs, compared without case, fall to the else branch and
                // reuse lastActiveToolNum; with no earlier resolution that value is still null and
                // nothing is inserted.
                if (!string.IsNullOrEmpty (toolIdStr) &&
                    !toolIdStr.Equals ("NONE", StringComparison.OrdinalIgnoreCase))
                    {
                    // Resolving needs both a known tool ID and an entry for the "kuka_kr210"
                    // machine key. Failing either leaves resolvedToolNum null for this branch, and
                    // lastActiveToolNum keeps its earlier value.
                    if (toolIdToDef.TryGetValue (toolIdStr, out var toolDef) &&
                        toolDef.Machines.TryGetValue ("kuka_kr210", out var machineRef))
                        {
                        resolvedToolNum = machineRef.ToolNumber;
                        lastActiveToolNum = resolvedToolNum;
                        }
                    else
                        {
                        // Log unresolved IDs once — skip sentinels and known non-tool strings
                        if (!toolIdStr.Contains ("NONE"))
                            {
                            unresolvedToolIds.Add (toolIdStr);
                            }
                        }
                    }
                else
                    {
                    resolvedToolNum = lastActiveToolNum;
                    }

                // Build output branch
                var cmdBranch = new List<IGH_Goo> ();

                // Items that are not IGH_Goo are dropped from the copied branch.
                foreach (var item in commandTree.get_Branch (path))
                    {
                    if (item is IGH_Goo gooItem)
                        {
                        cmdBranch.Add (gooItem);
                        }
                    }

                // Insert tool command after the first six commands of the branch
                if (resolvedToolNum.HasValue &&
                    cmdToolNumToGoo.TryGetValue (resolvedToolNum.Value, out var toolCmdGoo) &&
                    cmdBranch.Count > 6)
                    cmdBranch.Insert (6, toolCmdGoo);
                // Every command path is written to the output, whether or not a command was
                // inserted.
                outputTree.AppendRange (cmdBranch, path);
                }

            // --- Log all unresolved tool IDs ---
            foreach (var id in unresolvedToolIds)
                {
                AddRuntimeMessage (
                    GH_RuntimeMessageLevel.Warning,
                    $"Tool '{id}' not found in Tool Definition list.");
                }

            // --- Output ---
            DA.SetDataTree (0, outputTree);
            }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon
            {
            // No icon is supplied, so Grasshopper shows its default.
            get { return null; }
            }

        /// <summary>
        /// Saved definitions bind to this GUID, so it must stay constant.
        /// </summary>
        public override Guid ComponentGuid =>
            new Guid ( "3f8a1c2b-d047-4e91-b856-7a3c5f9e0d12" );
        }
    }
