// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Cylinder, a circle swept along its normal between Height1 and Height2.
namespace Rhino.Geometry
{
    public struct Cylinder
    {
        /// <summary>An infinite cylinder through the circle (Height1 = Height2 = 0).</summary>
        public Cylinder(Circle baseCircle)
        {
            BasePlane = baseCircle.Plane;
            Radius = baseCircle.Radius;
            Height1 = 0.0;
            Height2 = 0.0;
        }

        /// <summary>A finite cylinder from the circle up (along its normal) by height.</summary>
        public Cylinder(Circle baseCircle, double height)
        {
            BasePlane = baseCircle.Plane;
            Radius = baseCircle.Radius;
            Height1 = 0.0;
            Height2 = height;
        }

        public Plane BasePlane { get; }
        public double Radius { get; }
        /// <summary>Height of the bottom circle above BasePlane.</summary>
        public double Height1 { get; }
        /// <summary>Height of the top circle above BasePlane.</summary>
        public double Height2 { get; }

        public static Cylinder Unset => new Cylinder(Circle.Unset);

        public Vector3d Axis => BasePlane.ZAxis;
    }
}
