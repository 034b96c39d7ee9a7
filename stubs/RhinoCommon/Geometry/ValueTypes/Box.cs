// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Box, a plane with X, Y and Z intervals along its axes.
namespace Rhino.Geometry
{
    public struct Box
    {
        /// <summary>The world-aligned box spanned by a bounding box.</summary>
        public Box(BoundingBox bbox)
        {
            Plane = Plane.WorldXY;
            X = new Interval(bbox.Min.X, bbox.Max.X);
            Y = new Interval(bbox.Min.Y, bbox.Max.Y);
            Z = new Interval(bbox.Min.Z, bbox.Max.Z);
        }

        public Plane Plane { get; }
        public Interval X { get; }
        public Interval Y { get; }
        public Interval Z { get; }
    }
}
