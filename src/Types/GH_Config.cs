/*
 * Wraps an IConfigBase object so it can travel through Grasshopper parameters and wires. CastFrom
 * stores any incoming IConfigBase as the Value, while Duplicate and the broad CastTo branch hand
 * out clones instead of the stored instance.
 */
using Grasshopper.Kernel.Types;
using lornenor.AllConfig;

namespace lornenor.Types
{
    public class GH_Config : GH_Goo<IConfigBase>
    {
        public GH_Config()
        {
        }

        public GH_Config(IConfigBase internal_data)
            : base(internal_data)
        { }

        public GH_Config(GH_Config other)
            : base(other)
        { }

        /// <summary>
        /// Only checks that a value is wrapped; the config itself is not inspected.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (Value == null)
                    return false;
                return true;
            }
        }
        public override string TypeName
        {
            get { return ("GH_Config"); }
        }

        public override string TypeDescription
        {
            get { return ("GH_Goo for Config Class"); }
        }

        public override bool CastFrom(object source)
        {
            if (source is IConfigBase val)
            {
                Value = val;
                return true;
            }
            return base.CastFrom(source);
        }

        public override bool CastTo<Q>(ref Q target)
        {           
            target = default;

            // Matches when Q is IConfigBase or a type it converts to, such as object; those
            // targets receive a clone.
            if (typeof(Q).IsAssignableFrom(typeof(IConfigBase)))
            {
                target = (Q)Value.Clone();
                return true;
            }

            // Reached only for narrower targets, such as a concrete config class, and this branch
            // returns the wrapped instance itself, not a clone.
            if (Value is Q val)
            {
                target = val;
                return true;
            }
            return base.CastTo(ref target);
        }

        public override IGH_Goo Duplicate()
        {
            return new GH_Config(Value?.Clone() as IConfigBase);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

    }
}
