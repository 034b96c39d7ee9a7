// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Cylinder, a circle swept along its normal between Height1 and Height2.
using System;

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

        public Plane BasePlane { get; set; }
        public double Radius { get; set; }
        /// <summary>Height of the bottom circle above BasePlane.</summary>
        public double Height1 { get; set; }
        /// <summary>Height of the top circle above BasePlane.</summary>
        public double Height2 { get; set; }

        public static Cylinder Unset => new Cylinder(Circle.Unset);

        public Vector3d Axis => BasePlane.ZAxis;
        public Point3d Center => BasePlane.Origin;
        public double TotalHeight => Height2 - Height1;
        public bool IsFinite => Height1 != Height2;
        public bool IsValid => BasePlane.IsValid && RhinoMath.IsValidDouble(Radius) && Radius > 0.0;

        public Circle CircleAt(double linearParameter)
        {
            Plane p = BasePlane;
            p.Origin = BasePlane.Origin + linearParameter * BasePlane.ZAxis;
            return new Circle(p, Radius);
        }
    }
}
