/*
 * Wraps a ToolPathPlaneModel so it can be passed between Grasshopper components. CastFrom stores
 * an incoming model by reference, while CastTo and Duplicate give out clones rather than the
 * stored model.
 */
using Grasshopper.Kernel.Types;
using lornenor.ToolPathGenerator;

namespace lornenor.Types
{
    public class GH_ToolPathPlane : GH_Goo<ToolPathPlaneModel>
    {
        public GH_ToolPathPlane()
        {
        }

        public GH_ToolPathPlane(ToolPathPlaneModel internal_data)
            : base(internal_data)
        { }

        public GH_ToolPathPlane(GH_ToolPathPlane other)
            : base(other)
        { }

        /// <summary>
        /// Reports invalid only when no model is wrapped.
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
            get { return ("GH_ToolPathPlane"); }
        }

        public override string TypeDescription
        {
            get { return ("GH_Goo for ToolPathPlane Class"); }
        }

        public override bool CastFrom(object source)
        {
            if (source is ToolPathPlaneModel val)
            {
                Value = val;
                return true;
            }
            return base.CastFrom(source);
        }

        public override bool CastTo<Q>(ref Q target)
        {           
            target = default;

            // Matches ToolPathPlaneModel and types it converts to, such as object; the target is
            // filled with a clone, and every other type goes to the base cast.
            if (typeof(Q).IsAssignableFrom(typeof(ToolPathPlaneModel)))
            {
                target = (Q)Value.Clone();
                return true;
            }
            return base.CastTo(ref target);
        }

        public override IGH_Goo Duplicate()
        {
            // An empty wrapper duplicates to another empty one because the clone call is skipped
            // on null.
            return new GH_ToolPathPlane(Value?.Clone() as ToolPathPlaneModel);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

    }
}
