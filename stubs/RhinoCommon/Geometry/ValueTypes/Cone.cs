// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Cone, apex at the plane's origin, base circle at Height along the plane's Z axis.
namespace Rhino.Geometry
{
    public struct Cone
    {
        public Cone(Plane plane, double height, double radius)
        {
            Plane = plane;
            Height = height;
            Radius = radius;
        }

        /// <summary>The plane whose origin is the apex and whose Z axis is the cone's axis.</summary>
        public Plane Plane { get; }
        public double Height { get; }
        /// <summary>Radius of the base circle.</summary>
        public double Radius { get; }

        public static Cone Unset => new Cone(Plane.Unset, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
    }
}
