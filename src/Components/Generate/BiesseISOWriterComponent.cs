/*
 * Turns a list of fabrication operations, a material and a machine profile into Biesse ISO text,
 * and can also save that text to disk. SolveInstance reads the inputs, wraps the operations in a
 * FabOperationList built on the material, and reads an optional template file. It passes all three
 * to BiesseISOWriter and emits the Generate result on the ISO output before any file is written. A
 * file is saved only when Write is true and a directory is given. The Status output reports which
 * case applied, or the exception message if reading, generating or writing failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Grasshopper.Kernel;
using lornenor.DataModels;
using lornenor.Params;
using lornenor.Writers;

namespace lornenor.Components.Generate
{
    /// <summary>
    /// Grasshopper component that generates a Biesse CNC ISO file from
    /// a FabOperationList.
    /// </summary>
    public class BiesseISOWriterComponent : GH_Component
    {
        public BiesseISOWriterComponent()
          : base("Generate BiesseISO Code", "BISO",
                 "Generate Biesse CNC ISO files from fabrication operations",
                 "TalvidorRobot", "04 Generate")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // These registration positions, 0 to 6, are the indices SolveInstance reads with
            // DA.GetData. Reordering them means changing those reads and the Optional lines below.
            pManager.AddParameter(new Param_FabOperation(), "Operations", "Ops", "Fabrication operations", GH_ParamAccess.list);
            pManager.AddGenericParameter("Material", "Mat", "Material definition", GH_ParamAccess.item);
            pManager.AddGenericParameter("Profile", "Prof", "Machine profile", GH_ParamAccess.item);
            pManager.AddTextParameter("Directory", "Dir", "Output directory path", GH_ParamAccess.item);
            pManager.AddTextParameter("Name", "N", "File name without extension", GH_ParamAccess.item, "iso");
            pManager.AddBooleanParameter("Write", "W", "Trigger write", GH_ParamAccess.item, false);
            pManager.AddTextParameter("Attrezzaggio", "Attr", "Path to ATTREZZAGGIO template file (optional)", GH_ParamAccess.item);

            // Directory (3) and Attrezzaggio (6) may stay unconnected, and Name and Write fall
            // back to their registered defaults.
            pManager[3].Optional = true;
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("ISO", "ISO", "Generated ISO text", GH_ParamAccess.item);
            pManager.AddTextParameter("Status", "S", "Status message", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Without a valid license the solve stops before reading any input and shows the
            // manager's reason as an error.
            if (!lornenor.License.LicenseManager.IsLicensed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, lornenor.License.LicenseManager.InvalidReason);
                return;
            }

            var opList = new List<FabOperation>();
            MaterialDef material = null;
            MachineProfile profile = null;
            string directory = null;
            string name = "iso";
            bool write = false;
            string attrezzaggiopath = null;

            // Operations, Material and Profile are required: if any of them cannot be read, the
            // solve ends with no output set.
            if (!DA.GetDataList(0, opList)) return;
            if (!DA.GetData(1, ref material)) return;
            if (!DA.GetData(2, ref profile)) return;
            DA.GetData(3, ref directory);
            DA.GetData(4, ref name);
            DA.GetData(5, ref write);
            DA.GetData(6, ref attrezzaggiopath);

            // A blank or whitespace-only name such as "  " falls back to "iso", so the saved file
            // becomes iso.iso.
            if (string.IsNullOrWhiteSpace(name)) name = "iso";

            var model = new FabOperationList(material);
            foreach (var op in opList) model.Add(op);

            try
            {
                string attrezzaggio = null;
                // A path that is empty or names no existing file is ignored without a warning, and
                // the writer gets a null template.
                if (!string.IsNullOrEmpty(attrezzaggiopath) && File.Exists(attrezzaggiopath))
                {
                    attrezzaggio = File.ReadAllText(attrezzaggiopath);
                }
                var writer = new BiesseISOWriter(model, profile, attrezzaggio);
                string iso = writer.Generate();

                // The ISO text is set before the save is attempted, so it stays on the output even
                // if the write then throws.
                DA.SetData(0, iso);

                if (write && !string.IsNullOrEmpty(directory))
                {
                    if (!Directory.Exists(directory))
                        Directory.CreateDirectory(directory);

                    // The extension is always appended, and the name is used as given, so a name
                    // of "part.iso" yields part.iso.iso.
                    string filePath = System.IO.Path.Combine(directory, name + ".iso");
                    File.WriteAllText(filePath, iso);
                    DA.SetData(1, $"Written to {filePath} ({iso.Length} bytes)");
                }
                else if (write)
                {
                    // Asking to write without a directory is only a warning: the ISO text has
                    // still been produced and output.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Directory not specified");
                    DA.SetData(1, "ISO generated but no directory specified.");
                }
                else
                {
                    DA.SetData(1, $"ISO generated ({iso.Length} bytes). Set Write=true to save.");
                }
            }
            catch (Exception ex)
            {
                // This catch handles exceptions from reading the template, from generation and
                // from creating the directory or writing the file.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                DA.SetData(1, $"Error: {ex.Message}");
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                var stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-biesseiso.png");
                // Returns null instead of throwing when the embedded icon resource is not found.
                return stream == null ? null : new System.Drawing.Bitmap(stream);
            }
        }

        /// <summary>
        /// Grasshopper identifies this component by this GUID in saved definitions, so changing it
        /// orphans existing instances.
        /// </summary>
        public override Guid ComponentGuid => new Guid("eabce1a7-22c2-4f9c-a659-3aa762c2f163");
    }
}
