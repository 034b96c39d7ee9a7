/*
 * Reads KUKA NC text like the NC generator's output and turns each complete G1 motion line into a
 * KUKA|prc LIN command. SolveInstance passes the text to ParseNCLines, which keeps only the lines
 * matching LineRegex and returns their six values as GCodeModel objects. KukaAbcToPlane rebuilds
 * each model's A, B and C angles, given in degrees, into an orientation plane at its X, Y, Z
 * point. That plane and the raw values feed a PRC_LINPTPmove, wrapped for Grasshopper output, and
 * commands keep the order of their lines in the text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Grasshopper.Kernel;
using KUKAprcCore.Geometry;
using KUKAprcCore.PRC_Classes;
using KUKAprcGH.PRC_IOClasses;
using System.Text.RegularExpressions;

namespace lornenor.Components.Generate
{
    /// <summary>
    /// Keeps no state between solves: every run parses its single text input from scratch.
    /// </summary>
    public class GCodeToPRCComponent : GH_Component
    {
        public GCodeToPRCComponent()
          : base("GCode to prc Command",
                  "G2prc",
                  "Converts KUKA NC GCode lines into KUKA|prc LIN command objects.",
                  "TalvidorRobot",
                  "04 Generate")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("NCCode", "NC",
                "NC code string from NCGenerator", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("prcCommands", "CMD",
                "KUKA|prc LIN command objects, one per motion line", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!lornenor.License.LicenseManager.IsLicensed)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, lornenor.License.LicenseManager.InvalidReason);
                return;
            }

            string ncCode = string.Empty;
            if (!DA.GetData(0, ref ncCode)) return;

            var models = ParseNCLines(ncCode);
            // Lines that do not match, such as the %, G90 G54 and M30 framing lines, yield no
            // model. If nothing matches, the component warns and leaves its output unset.
            if (models.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No G1 motion lines found in NC code.");
                return;
            }

            var commands = new List<GH_PRC_CommandData>();
            foreach (var m in models)
            {
                // Convert ABC back to KUKA.prc orientation plane
                Plane kukaPlane = KukaAbcToPlane(m.X, m.Y, m.Z, m.A, m.B, m.C);
                // The same six parsed numbers are also passed as Cartesian values alongside the
                // plane that was built from them.
                PRC_CartesianVals cartesian = new PRC_CartesianVals(m.X, m.Y, m.Z, m.A, m.B, m.C, 0);

                PRC_LINPTPmove linMove = new PRC_LINPTPmove(
                    lin: true,
                    pos: kukaPlane,
                    cpmParam: "C_DIS",
                    cpm: -1.0,
                    cartesian: cartesian,
                    ax: new PRC_AxVals()
                );

                PRC_CommandData cmdData = new PRC_CommandData(
                    CommandType: PRC_CommandType.LIN_PTPmove,
                    Command: linMove,
                    NameID: -1024.0
                );

                // Each command is wrapped in the Grasshopper goo type so it can travel on the
                // generic list output.
                commands.Add(new GH_PRC_CommandData(cmdData));
            }

            DA.SetDataList(0, commands);
        }

        /// <summary>
        /// Converts KUKA A/B/C rotation angles to a KUKA|prc plane.
        /// </summary>
        private static Plane KukaAbcToPlane(double x, double y, double z,
            double a, double b, double c)
        {
            // The inputs are in degrees, the unit the NC lines carry, and are converted to radians
            // for the trigonometry.
            double A = a * Math.PI / 180.0;
            double B = b * Math.PI / 180.0;
            double C = c * Math.PI / 180.0;

            double cosA = Math.Cos(A), sinA = Math.Sin(A);
            double cosB = Math.Cos(B), sinB = Math.Sin(B);
            double cosC = Math.Cos(C), sinC = Math.Sin(C);

            // The X axis is the third column and the Y axis the second column of the ZYX rotation
            // Rz(A)·Ry(B)·Rx(C): the tool frame's X is the plane's reversed normal, as the NC
            // generator takes it. Example: A=B=C=0 gives X=(0,0,1) and Y=(0,1,0).
            var xAxis = new Vector3d(
                cosA * sinB * cosC + sinA * sinC,
                sinA * sinB * cosC - cosA * sinC,
                cosB * cosC
            );
            var yAxis = new Vector3d(
                cosA * sinB * sinC - sinA * cosC,
                sinA * sinB * sinC + cosA * cosC,
                cosB * sinC
            );

            return new Plane(new Point3d(x, y, z), xAxis, yAxis);
        }

        /// <summary>
        /// Parses a KUKA NC string and returns a list of GCodeModel objects.
        /// </summary>
        private static List<GCodeModel> ParseNCLines(string ncCode)
        {
            var models = new List<GCodeModel>();
            // Splitting on '\n' alone leaves a trailing '\r' on CRLF text. The unanchored pattern
            // ignores it, so such lines still match.
            string[] lines = ncCode.Split('\n');

            foreach (string line in lines)
            {
                Match match = LineRegex.Match(line);
                // Non-matching lines are skipped silently. Each captured group holds only an
                // optional sign, digits, and optionally a dot followed by digits.
                if (!match.Success) continue;

                // The NC writer writes dot decimals whatever the culture, so they are read the
                // same way.
                double x = double.Parse(match.Groups["x"].Value, CultureInfo.InvariantCulture);
                double y = double.Parse(match.Groups["y"].Value, CultureInfo.InvariantCulture);
                double z = double.Parse(match.Groups["z"].Value, CultureInfo.InvariantCulture);
                double a = double.Parse(match.Groups["a"].Value, CultureInfo.InvariantCulture);
                double b = double.Parse(match.Groups["b"].Value, CultureInfo.InvariantCulture);
                double c = double.Parse(match.Groups["c"].Value, CultureInfo.InvariantCulture);

                models.Add(new GCodeModel(x, y, z, a, b, c));
            }

            return models;
        }

        /// <summary>
        /// The pattern is unanchored and case-insensitive, and allows trailing text after C. It
        /// needs the letters in the fixed order X Y Z A B C with whitespace between them, and
        /// digits before any decimal point. Forms such as "G01", "X.5" or "X1e3" therefore do not
        /// match.
        /// </summary>
        private static readonly Regex LineRegex = new Regex(
            @"G1\s+X(?<x>[+-]?\d+(\.\d+)?)\s+Y(?<y>[+-]?\d+(\.\d+)?)\s+Z(?<z>[+-]?\d+(\.\d+)?)"
            + @"\s+A(?<a>[+-]?\d+(\.\d+)?)\s+B(?<b>[+-]?\d+(\.\d+)?)\s+C(?<c>[+-]?\d+(\.\d+)?)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled
        );

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                var stream = GetType().Assembly.GetManifestResourceStream("lornenor.Resources.icon-nc.png");
                return stream == null ? null : new System.Drawing.Bitmap(stream);
            }
        }
        public override Guid ComponentGuid => new Guid("89DBAEE7-1B6C-4750-9AA3-00811C0EBB91");
    }

    /// <summary>
    /// Mutable data model representing a single parsed G1 motion line.
    /// </summary>
    public class GCodeModel : ICloneable
    {
        /// <summary>
        /// X, Y and Z are the positions as written in the NC line, and A, B and C are KUKA angles
        /// in degrees. NCGeneratorComponent changes A, B and C in place through these setters when
        /// it normalises and post-processes angles.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }

        public GCodeModel(double x, double y, double z, double a, double b, double c)
        {
            X = x; Y = y; Z = z;
            A = a; B = b; C = c;
        }

        /// <summary>
        /// Gives an independent copy, since all six members are plain doubles.
        /// </summary>
        public object Clone() => new GCodeModel(X, Y, Z, A, B, C);
    }
}
