// Stand-in for Grasshopper (the host that loads the plug-in): IGH_InstanceDescription,
// GH_DocumentObject and GH_ActiveObject, the bases of components and parameters.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Grasshopper.Kernel
{
    /// <summary>The names of a document object.</summary>
    public interface IGH_InstanceDescription
    {
        string Name { get; set; }
        string NickName { get; set; }
    }

    /// <summary>Base of every object that can live in a Grasshopper document.</summary>
    public abstract class GH_DocumentObject : IGH_InstanceDescription
    {
        protected GH_DocumentObject(IGH_InstanceDescription tag)
        {
            Name = tag.Name;
            NickName = tag.NickName;
        }

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
        }

        public string Name { get; set; }
        public string NickName { get; set; }

        /// <summary>Identifies the object's type; saved files refer to it.</summary>
        public abstract Guid ComponentGuid { get; }

        /// <summary>Toolbar icon; null when the object has none.</summary>
        protected virtual Bitmap Icon => null;

        public virtual GH_Exposure Exposure => GH_Exposure.primary;
    }

    /// <summary>A document object that takes part in solutions and can report runtime messages.</summary>
    public abstract class GH_ActiveObject : GH_DocumentObject
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> messages =
            new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

        protected GH_ActiveObject(IGH_InstanceDescription tag)
            : base(tag)
        {
        }

        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
        }

        /// <summary>Records a message; the same text at the same level is kept once.</summary>
        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            var message = new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text);
            if (!messages.Contains(message))
            {
                messages.Add(message);
            }
        }

        /// <summary>The messages recorded at the given level since the last solve started, in order.</summary>
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            var result = new List<string>();
            foreach (var message in messages)
            {
                if (message.Key == level)
                {
                    result.Add(message.Value);
                }
            }
            return result;
        }

        public void ClearRuntimeMessages()
        {
            messages.Clear();
        }
    }
}
