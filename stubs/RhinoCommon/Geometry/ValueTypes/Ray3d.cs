// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Ray3d, a start position and a direction.
using System;

namespace Rhino.Geometry
{
    public struct Ray3d : IEquatable<Ray3d>
    {
        public Ray3d(Point3d position, Vector3d direction)
        {
            Position = position;
            Direction = direction;
        }

        public Point3d Position { get; }
        public Vector3d Direction { get; }

        public bool IsValid => Position.IsValid && Direction.IsValid && !Direction.IsZero;

        public Point3d PointAt(double t)
        {
            return Position + t * Direction;
        }

        public static bool operator ==(Ray3d a, Ray3d b) => a.Position == b.Position && a.Direction == b.Direction;
        public static bool operator !=(Ray3d a, Ray3d b) => !(a == b);

        public bool Equals(Ray3d other) => this == other;
        public override bool Equals(object obj) => obj is Ray3d other && this == other;
        public override int GetHashCode() => Position.GetHashCode() ^ (Direction.GetHashCode() * 397);
    }
}
