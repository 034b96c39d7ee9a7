/*
 * Lets a ToolDefinition flow through Grasshopper wires: CastFrom stores an incoming ToolDefinition
 * directly, CastTo and Duplicate return clones, and ToString falls back to a placeholder when
 * empty.
 */
using lornenor.ToolDataModels;
using Grasshopper.Kernel.Types;

namespace lornenor.Types
{
    /// <summary>
    /// Grasshopper goo wrapper for ToolDefinition data model
    /// </summary>
    public class GH_ToolDefinition : GH_Goo<ToolDefinition>
    {
        public GH_ToolDefinition() : base() { }

        public GH_ToolDefinition(ToolDefinition data) : base(data) { }

        public GH_ToolDefinition(GH_ToolDefinition other) : base(other) { }

        public override bool IsValid => Value != null;

        public override string TypeName => "ToolDefinition";

        public override string TypeDescription => "CNC tool definition with physical properties and machine references";

        public override bool CastFrom(object source)
        {
            if (source is ToolDefinition data)
            {
                Value = data;
                return true;
            }
            return base.CastFrom(source);
        }

        public override bool CastTo<T>(ref T target)
        {
            target = default;

            // Covers ToolDefinition and anything it converts to, such as object; the detour
            // through object is needed to convert the clone to the generic T.
            if (typeof(T).IsAssignableFrom(typeof(ToolDefinition)))
            {
                target = (T)(object)Value.Clone();
                return true;
            }
            return base.CastTo(ref target);
        }

        public override IGH_Goo Duplicate()
        {
            // The null-conditional call lets an empty wrapper duplicate into another empty one;
            // unlike an as cast, this direct cast throws instead of yielding null if Clone returns
            // another type.
            return new GH_ToolDefinition((ToolDefinition)Value?.Clone());
        }

        public override string ToString()
        {
            return Value?.ToString() ?? "Null ToolDefinition";
        }
    }
}
