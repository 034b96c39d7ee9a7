/*
 * Wraps a FabOperation for passing through Grasshopper parameters; incoming FabOperation objects
 * are stored as they are, while casts out and duplicates produce clones, and a null Value counts
 * as invalid.
 */
using lornenor.DataModels;
using Grasshopper.Kernel.Types;

namespace lornenor.Types
{
    public class GH_FabOperation : GH_Goo<FabOperation>
    {
        public GH_FabOperation()
        {
        }

        /// <summary>
        /// Initializes new GH wrapper
        /// </summary>
        /// <param name="data">FabOperation data</param>
        public GH_FabOperation(FabOperation data) : base(data) { }

        public GH_FabOperation(GH_FabOperation other) : base(other) { }

        public override bool IsValid => Value != null;

        public override string TypeName => "FabOperation";

        public override string TypeDescription => "Fabrication operation for CNC machining";

        public override bool CastFrom(object source)
        {
            if (source is FabOperation data)
            {
                Value = data;
                return true;
            }
            return base.CastFrom(source);
        }

        public override bool CastTo<T>(ref T target)
        {
            target = default;

            if (typeof(T).IsAssignableFrom(typeof(FabOperation)))
            {
                // Going through object lets the clone be converted to the generic T; targets more
                // specific than FabOperation skip this branch and fall through to the base cast.
                target = (T)(object)Value.Clone();
                return true;
            }
            return base.CastTo(ref target);
        }

        public override IGH_Goo Duplicate()
        {
            // A null Value gives a duplicate that also wraps null.
            return new GH_FabOperation(Value?.Clone() as FabOperation);
        }

        public override string ToString()
        {
            // A missing value yields a fixed placeholder text instead of a null string.
            return Value?.ToString() ?? "Null FabOperation";
        }
    }
}
