// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Cone, apex at the plane's origin, base circle at Height along the plane's Z axis.
using System;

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
        public Plane Plane { get; set; }
        public double Height { get; set; }
        /// <summary>Radius of the base circle.</summary>
        public double Radius { get; set; }

        public static Cone Unset => new Cone(Plane.Unset, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public Vector3d Axis => Plane.ZAxis;
        public Point3d ApexPoint => Plane.Origin;
        public Point3d BasePoint => Plane.Origin + Height * Plane.ZAxis;
        /// <summary>Half angle at the apex, atan(Radius / Height).</summary>
        public double AngleInRadians => Height == 0.0 ? (Radius != 0.0 ? 0.5 * Math.PI : 0.0) : Math.Atan(Radius / Height);
        public double AngleInDegrees => RhinoMath.ToDegrees(AngleInRadians);
        public bool IsValid => Plane.IsValid && RhinoMath.IsValidDouble(Height) && RhinoMath.IsValidDouble(Radius) && Height != 0.0 && Radius != 0.0;

        /// <summary>Point at angle u around the axis and height v above the apex.</summary>
        public Point3d PointAt(double u, double v)
        {
            double r = Height != 0.0 ? Radius * v / Height : 0.0;
            return Plane.Origin + v * Plane.ZAxis + r * Math.Cos(u) * Plane.XAxis + r * Math.Sin(u) * Plane.YAxis;
        }
    }
}
