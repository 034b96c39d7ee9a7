// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.ComponentIndex, which sub-part of a geometry (e.g. a Brep face) a result refers to.
namespace Rhino.Geometry
{
    public enum ComponentIndexType
    {
        InvalidType = 0,
        BrepVertex = 1,
        BrepEdge = 2,
        BrepFace = 3,
        BrepTrim = 4,
        BrepLoop = 5,
        PolycurveSegment = 31,
    }

    public struct ComponentIndex
    {
        public ComponentIndex(ComponentIndexType type, int index)
        {
            ComponentIndexType = type;
            Index = index;
        }

        public ComponentIndexType ComponentIndexType { get; }
        public int Index { get; }

        public static ComponentIndex Unset => new ComponentIndex(ComponentIndexType.InvalidType, -1);

        public bool IsUnset()
        {
            return ComponentIndexType == ComponentIndexType.InvalidType && Index == -1;
        }

        public override string ToString()
        {
            return ComponentIndexType + "[" + Index + "]";
        }
    }
}
