// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Ray3d, a start position and a direction.
namespace Rhino.Geometry
{
    public struct Ray3d
    {
        public Ray3d(Point3d position, Vector3d direction)
        {
            Position = position;
            Direction = direction;
        }

        public Point3d Position { get; }
        public Vector3d Direction { get; }
    }
}
