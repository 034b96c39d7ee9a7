// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Arc, a circle in a plane swept over an angle interval (radians).
using System;

namespace Rhino.Geometry
{
    public struct Arc
    {
        public Arc(Circle circle, Interval angleIntervalRadians)
        {
            Plane = circle.Plane;
            Radius = circle.Radius;
            AngleDomain = angleIntervalRadians;
        }

        public Arc(Plane plane, double radius, double angleRadians)
        {
            Plane = plane;
            Radius = radius;
            AngleDomain = new Interval(0.0, angleRadians);
        }

        /// <summary>
        /// Arc through three points, from startPoint through pointOnInterior to endPoint. Its plane's X axis
        /// points from the center to the start point, so the angle domain is [0, sweep]. Invalid when collinear.
        /// </summary>
        public Arc(Point3d startPoint, Point3d pointOnInterior, Point3d endPoint)
        {
            Circle circle = new Circle(startPoint, pointOnInterior, endPoint);
            Plane = circle.Plane;
            Radius = circle.Radius;
            AngleDomain = Interval.Unset;
            if (!circle.IsValid)
            {
                return;
            }
            circle.ClosestParameter(endPoint, out double end);
            AngleDomain = new Interval(0.0, end > 0.0 ? end : 2.0 * Math.PI);
        }

        public Plane Plane { get; }
        public double Radius { get; }

        /// <summary>Sweep in radians (the length of AngleDomain).</summary>
        public double Angle => AngleDomain.Length;

        public Interval AngleDomain { get; set; }

        public static Arc Unset => new Arc(Plane.Unset, RhinoMath.UnsetValue, RhinoMath.UnsetValue) { AngleDomain = Interval.Unset };

        public Point3d Center => Plane.Origin;

        public Point3d StartPoint => PointAt(AngleDomain.T0);
        public Point3d EndPoint => PointAt(AngleDomain.T1);

        public Point3d PointAt(double t)
        {
            return Plane.Origin + Radius * Math.Cos(t) * Plane.XAxis + Radius * Math.Sin(t) * Plane.YAxis;
        }
    }
}
