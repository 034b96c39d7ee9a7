using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using lornenor.DataModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace lornenor.ToolDataModels
{
    /// <summary>
    /// A CNC tool read from one JSON file. The JSON keys are the property names.
    /// </summary>
    public class ToolDefinition : ICloneable
    {
        /// <summary>
        /// Identifies the tool in tool paths, in the KUKA tool lookup and, as the Biesse tool
        /// name, in the Rover's tool table.
        /// </summary>
        public string ToolId { get; set; } = "";

        public ToolPhysical Physical { get; set; } = new ToolPhysical();

        public ToolDefaults Defaults { get; set; } = new ToolDefaults();

        /// <summary>
        /// Per-machine data keyed by machine id, e.g. "biesse_rover" or "kuka_kr210".
        /// </summary>
        public Dictionary<string, ToolMachineRef> Machines { get; set; } = new Dictionary<string, ToolMachineRef>();

        /// <summary>
        /// Deep copy: the copy owns its own Physical, Defaults, Machines and machine entries.
        /// </summary>
        public object Clone()
        {
            var copy = (ToolDefinition)MemberwiseClone();
            copy.Physical = Physical.Copy();
            copy.Defaults = Defaults.Copy();
            copy.Machines = Machines.ToDictionary(m => m.Key, m => m.Value.Copy(), Machines.Comparer);
            return copy;
        }

        /// <summary>
        /// The name written as ST1="…" and looked up in the Rover's tool table; it is the ToolId,
        /// so the ToolId must match the tool's name on the machine.
        /// </summary>
        public string GetBiesseToolName() => ToolId;

        /// <summary>
        /// "GPREPTP" (boring) for drills, "GPRELAMA5AX" (blade cut) for saws, and "G85" for every
        /// other tool: those work on face 0, whose preamble the writer starts with G85 instead of
        /// a subroutine call.
        /// </summary>
        public string GetBiesseSubroutine()
        {
            switch (Physical.Type)
            {
                case ToolType.Drill: return "GPREPTP";
                case ToolType.Saw: return "GPRELAMA5AX";
                default: return "G85";
            }
        }

        public override string ToString() => $"ToolDefinition({ToolId}, {Physical.Type}, D={Physical.Diameter})";

        /// <summary>
        /// Reads one tool from a JSON file. A file that is not a valid tool throws
        /// InvalidDataException with the file path in its message.
        /// </summary>
        public static ToolDefinition LoadFromFile(string path)
        {
            string json = File.ReadAllText(path);
            ToolDefinition? tool;
            try
            {
                tool = JsonConvert.DeserializeObject<ToolDefinition>(json);
            }
            catch (JsonException ex)
            {
                throw new InvalidDataException($"Invalid tool file '{path}': {ex.Message}", ex);
            }
            // An empty file or a bare "null" deserializes to null.
            if (tool == null)
                throw new InvalidDataException($"Invalid tool file '{path}': no tool definition found");
            return tool;
        }

        /// <summary>
        /// Reads one tool from each *.json file in the directory, in file name order. The first
        /// file that fails to load throws.
        /// </summary>
        public static ToolDefinitionList LoadFromDirectory(string dir)
        {
            var tools = new ToolDefinitionList();
            foreach (string file in Directory.GetFiles(dir, "*.json").OrderBy(f => f, StringComparer.Ordinal))
                tools.Add(LoadFromFile(file));
            return tools;
        }
    }

    /// <summary>
    /// Physical tool data; lengths in millimetres.
    /// </summary>
    public class ToolPhysical
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public ToolType Type { get; set; }

        public double Diameter { get; set; }

        /// <summary>
        /// Usable length; the hole and pocket generators warn when a depth exceeds it.
        /// </summary>
        public double TotalLength { get; set; }

        /// <summary>
        /// Saws: arbor (hub) diameter; the cutting depth is (Diameter - ArborDiameter) / 2.
        /// </summary>
        public double ArborDiameter { get; set; }

        /// <summary>
        /// Saws: thickness at the arbor; saw passes are offset from the face by it.
        /// </summary>
        public double ArborThickness { get; set; }

        internal ToolPhysical Copy() => (ToolPhysical)MemberwiseClone();
    }

    /// <summary>
    /// Cutting defaults. Feeds go unconverted into the Biesse program (F=…), so they are in m/min
    /// as the Rover expects; lengths are in millimetres, SpindleSpeed in rpm.
    /// </summary>
    public class ToolDefaults
    {
        public double FeedRate { get; set; }
        public double PlungeRate { get; set; }

        /// <summary>
        /// Biesse drilling: retract feed. Robot hole and pocket paths: back-off distance after
        /// each peck.
        /// </summary>
        public double RetractRate { get; set; }

        public double SpindleSpeed { get; set; }
        public double StepDown { get; set; }

        /// <summary>
        /// Fraction of the diameter, e.g. 0.5 for half the tool width.
        /// </summary>
        public double StepOver { get; set; }

        /// <summary>
        /// Distance a cut runs past each end of a face.
        /// </summary>
        public double Overrun { get; set; }

        /// <summary>
        /// Extra depth added to a hole's length.
        /// </summary>
        public double MarginHeight { get; set; }

        internal ToolDefaults Copy() => (ToolDefaults)MemberwiseClone();
    }

    /// <summary>
    /// What one machine needs to know about the tool.
    /// </summary>
    public class ToolMachineRef
    {
        /// <summary>
        /// KUKA: number of the KUKA|prc tool command to insert on a tool change.
        /// </summary>
        public int ToolNumber { get; set; }

        /// <summary>
        /// Biesse saws: a tool-table DiamLenRefRatio above this limit is replaced by the fallback.
        /// </summary>
        public int DiamLenRefRatioLimit { get; set; }

        public int DiamLenRefRatioFallback { get; set; }

        internal ToolMachineRef Copy() => (ToolMachineRef)MemberwiseClone();
    }

    /// <summary>
    /// The tools of one library folder, as LoadFromDirectory returns them.
    /// </summary>
    public class ToolDefinitionList : List<ToolDefinition>
    {
    }
}
