// Stand-in for RhinoCommon (Rhino's SDK): the curve enums CurveOrientation, PointContainment and CurveOffsetCornerStyle.
namespace Rhino.Geometry
{
    public enum CurveOrientation
    {
        Undefined = 0,
        Clockwise = -1,
        CounterClockwise = 1
    }

    public enum PointContainment
    {
        Unset,
        Inside,
        Outside,
        Coincident
    }

    /// <summary>Corner treatment of offsets; the stand-in offsets with sharp corners.</summary>
    public enum CurveOffsetCornerStyle
    {
        Sharp = 1
    }
}
