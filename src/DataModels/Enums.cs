/*
 * These are plain option sets for machining settings, and each enum's first member is its default,
 * so unset fields read Line, Up, Drill and so on.
 */
namespace lornenor.DataModels
{
    public enum ArcSegmentType { Line, CW, CCW }
    public enum CuttingDirection { Up, Down, Both }
    public enum OperationType { Drill, Saw, Route, Surface, FiveAxis }
    public enum PocketStrategy { Spiral, Zigzag, ContourParallel }
    public enum RetractMode { FullRetract, PartialRetract }
    public enum ToolCompensation { None, Left, Right }
    public enum ToolType { Drill, Endmill, Saw, Ballnose, Router, Ari }
}
