// Stand-in for Grasshopper (the host that loads the plug-in): IGH_Goo and GH_Goo<T>, the wrappers
// in which data travels between components.
namespace Grasshopper.Kernel.Types
{
    /// <summary>A piece of data that Grasshopper can carry and convert.</summary>
    public interface IGH_Goo
    {
        string TypeName { get; }

        /// <summary>Takes its value from the source; false when the source can't be converted.</summary>
        bool CastFrom(object source);

        /// <summary>Converts its value to Q; false when it can't.</summary>
        bool CastTo<Q>(ref Q target);
    }

    /// <summary>Base of goo types that wrap one value of type T.</summary>
    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;

        protected GH_Goo()
        {
            m_value = default;
        }

        protected GH_Goo(T internal_data)
        {
            m_value = internal_data;
        }

        /// <summary>Wraps the same value as the other goo (the value itself is not copied).</summary>
        protected GH_Goo(GH_Goo<T> other)
        {
            m_value = other.m_value;
        }

        public virtual T Value
        {
            get => m_value;
            set => m_value = value;
        }

        public abstract bool IsValid { get; }

        public abstract string TypeName { get; }

        public abstract string TypeDescription { get; }

        public abstract IGH_Goo Duplicate();

        public abstract override string ToString();

        /// <summary>The base conversion accepts nothing; derived types say what they accept.</summary>
        public virtual bool CastFrom(object source)
        {
            return false;
        }

        /// <summary>The base conversion gives the value itself when it is a Q.</summary>
        public virtual bool CastTo<Q>(ref Q target)
        {
            if (m_value is Q value)
            {
                target = value;
                return true;
            }
            return false;
        }
    }
}
