/*
 * Loads tool definitions from a JSON file or a directory and outputs each one wrapped in
 * GH_ToolDefinition. A directory path is checked before a file path. A path that is neither, or
 * any exception during loading, adds an error message and leaves the output unset. SolveInstance
 * never reads the Refresh input, but changing its value still makes Grasshopper recompute the
 * component, which reloads from disk.
 */
using System;
using System.Drawing;
using System.IO;
using Grasshopper.Kernel;
using lornenor.Params;
using lornenor.Types;
using lornenor.ToolDataModels;

namespace lornenor.Components.Config
{
    public class ToolLoaderComponent : GH_Component
    {
        public ToolLoaderComponent() : base(
            "Tool Loader", "ToolLoad",
            "Load tool definitions from JSON files",
            "TalvidorRobot", "02 Config")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Path", "P", "JSON file path or directory", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Refresh", "R", "Refresh", GH_ParamAccess.item);
            // Refresh is optional, so the component runs with only a path connected.
            pManager[1]!.Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_ToolDefinition(), "Tools", "T", "Loaded tool definitions", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!License.LicenseManager.IsLicensed) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, License.LicenseManager.InvalidReason); return; }
            string? path = null;
            // Without a path the component returns and no tools are output.
            if (!DA.GetData(0, ref path)) return;

            var tools = new System.Collections.Generic.List<GH_ToolDefinition>();
            try
            {
                // Because the directory test comes first, a directory path is never passed to
                // LoadFromFile. Both Exists calls return false for null or malformed paths instead
                // of throwing.
                if (Directory.Exists(path))
                {
                    foreach (var t in ToolDefinition.LoadFromDirectory(path))
                        tools.Add(new GH_ToolDefinition(t));
                }
                else if (File.Exists(path))
                {
                    tools.Add(new GH_ToolDefinition(ToolDefinition.LoadFromFile(path)));
                }
                else
                {
                    // Neither a directory nor a file exists at this path, so no tools are output.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Path not found: {path}");
                    return;
                }
            }
            catch (Exception ex)
            {
                // The catch returns before SetDataList, so tools already added to the list are
                // discarded and nothing is output.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Failed to load tools: {ex.Message}");
                return;
            }

            // This is reached only after loading succeeds.
            DA.SetDataList(0, tools);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon
        {
            get
            {
                // If the embedded icon resource is missing, null is returned instead of throwing.
                var stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-toolloader.png");
                if (stream == null) return null;
                return new Bitmap(stream);
            }
        }

        /// <summary>
        /// Saved definitions locate this component by this GUID, so it must stay the same.
        /// </summary>
        public override Guid ComponentGuid => new Guid("e6ccd29b-9023-4b7d-bc8e-4f95244fe73d");
    }
}
