// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Ellipse, a plane with radii along its X and Y axes.
namespace Rhino.Geometry
{
    public struct Ellipse
    {
        public Ellipse(Plane plane, double radius1, double radius2)
        {
            Plane = plane;
            Radius1 = radius1;
            Radius2 = radius2;
        }

        public Plane Plane { get; }
        public double Radius1 { get; }
        public double Radius2 { get; }
    }
}
