/*
 * Carries an IFeatureBase through Grasshopper as a goo value. Any IFeatureBase is accepted and
 * stored by reference on CastFrom, while CastTo and Duplicate return clones of it.
 */
using Grasshopper.Kernel.Types;
using lornenor.FeatureEngine;

namespace lornenor.Types
{
    public class GH_Feature : GH_Goo<IFeatureBase>
    {
        public GH_Feature()
        {
        }

        public GH_Feature(IFeatureBase internal_data)
            : base(internal_data)
        { }

        public GH_Feature(GH_Feature other)
            : base(other)
        { }

        /// <summary>
        /// False only when nothing is wrapped.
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
            get { return ("GH_Feature"); }
        }

        public override string TypeDescription
        {
            get { return ("GH_Goo for Feature Class"); }
        }

        public override bool CastFrom(object source)
        {
            if (source is IFeatureBase val)
            {
                Value = val;
                return true;
            }
            return base.CastFrom(source);
        }

        public override bool CastTo<Q>(ref Q target)
        {           
            target = default;

            // True for IFeatureBase itself and for types it converts to, such as object; there is
            // no branch for narrower targets such as a concrete feature class, so those go to the
            // base cast.
            if (typeof(Q).IsAssignableFrom(typeof(IFeatureBase)))
            {
                target = (Q)Value.Clone();
                return true;
            }
            return base.CastTo(ref target);
        }

        public override IGH_Goo Duplicate()
        {
            // A null Value yields a duplicate wrapping null rather than a clone call on null.
            return new GH_Feature(Value?.Clone() as IFeatureBase);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

    }
}
