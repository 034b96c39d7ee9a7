// Stand-in for Grasshopper (the host that loads the plug-in): the enumerations of Grasshopper.Kernel
// that the plug-in's components and params use.
namespace Grasshopper.Kernel
{
    /// <summary>How a parameter hands its data to a solve: one item, one list or the whole tree.</summary>
    public enum GH_ParamAccess
    {
        item = 0,
        list = 1,
        tree = 2,
    }

    /// <summary>Severity of a message a component reports during a solve.</summary>
    public enum GH_RuntimeMessageLevel
    {
        Warning = 2,
        Error = 3,
    }

    /// <summary>The panel section in which an object is shown in the Grasshopper toolbar.</summary>
    public enum GH_Exposure
    {
        primary = 2,
        secondary = 4,
    }
}
