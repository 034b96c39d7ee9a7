// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.ComponentIndex, which sub-part of a geometry (e.g. a Brep face) a result refers to.
namespace Rhino.Geometry
{
    public enum ComponentIndexType
    {
        InvalidType = 0,
        BrepEdge = 2,
        BrepFace = 3,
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
    }
}
