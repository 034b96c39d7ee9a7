/*
 * Kinds of tool path entries: moves, line or circular cuts, tool changes, or none.
 */
namespace lornenor.ToolPathGenerator
{
    public enum ToolPathType
    {
        Move,
        LineCut,
        CircularCut,
        ToolChange,
        None
    }
}
