// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Arc, a circle in a plane swept over an angle interval (radians).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Arc : IEquatable<Arc>
    {
        /// <summary>Arc on a circle from angle 0 to angleRadians.</summary>
        public Arc(Circle circle, double angleRadians)
            : this(circle, new Interval(0.0, angleRadians))
        {
        }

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

        /// <summary>Arc parallel to the world XY plane with the given center.</summary>
        public Arc(Point3d center, double radius, double angleRadians)
            : this(new Circle(center, radius), angleRadians)
        {
        }

        public Arc(Plane plane, Point3d center, double radius, double angleRadians)
            : this(new Circle(plane, center, radius), angleRadians)
        {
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

        /// <summary>
        /// Arc that starts at pointA with tangent tangentA and ends at pointB. Its plane's X axis points from the
        /// center to pointA and its Y axis along tangentA. Invalid when pointB lies on the tangent line.
        /// </summary>
        public Arc(Point3d pointA, Vector3d tangentA, Point3d pointB)
        {
            Plane = Plane.Unset;
            Radius = RhinoMath.UnsetValue;
            AngleDomain = Interval.Unset;
            Vector3d t = tangentA;
            Vector3d d = pointB - pointA;
            if (!t.Unitize() || d.IsZero)
            {
                return;
            }
            Vector3d z = Vector3d.CrossProduct(t, d);
            if (z.Length <= RhinoMath.ZeroTolerance * d.Length || !z.Unitize())
            {
                return;
            }
            // Unit direction from pointA toward the center, on pointB's side of the tangent.
            Vector3d n = Vector3d.CrossProduct(z, t);
            double radius = (d * d) / (2.0 * (d * n));
            Point3d center = pointA + radius * n;
            Plane = new Plane(center, pointA - center, t);
            Radius = radius;
            var circle = new Circle(Plane, radius);
            circle.ClosestParameter(pointB, out double end);
            AngleDomain = new Interval(0.0, end > 0.0 ? end : 2.0 * Math.PI);
        }

        public Plane Plane { get; set; }
        public double Radius { get; set; }

        /// <summary>Sweep in radians (the length of AngleDomain); setting it keeps the start angle.</summary>
        public double Angle
        {
            get => AngleDomain.Length;
            set => AngleDomain = new Interval(AngleDomain.T0, AngleDomain.T0 + value);
        }

        public Interval AngleDomain { get; set; }

        public double AngleDegrees
        {
            get => RhinoMath.ToDegrees(Angle);
            set => Angle = RhinoMath.ToRadians(value);
        }

        public double StartAngle
        {
            get => AngleDomain.T0;
            set => AngleDomain = new Interval(value, AngleDomain.T1);
        }

        public double EndAngle
        {
            get => AngleDomain.T1;
            set => AngleDomain = new Interval(AngleDomain.T0, value);
        }

        public double StartAngleDegrees => RhinoMath.ToDegrees(StartAngle);
        public double EndAngleDegrees => RhinoMath.ToDegrees(EndAngle);

        public static Arc Unset => new Arc(Plane.Unset, RhinoMath.UnsetValue, RhinoMath.UnsetValue) { AngleDomain = Interval.Unset };

        public Point3d Center
        {
            get => Plane.Origin;
            set
            {
                Plane p = Plane;
                p.Origin = value;
                Plane = p;
            }
        }

        public double Diameter
        {
            get => 2.0 * Radius;
            set => Radius = 0.5 * value;
        }

        public double Circumference => Math.Abs(2.0 * Math.PI * Radius);
        public double Length => Math.Abs(Angle * Radius);

        public Point3d StartPoint => PointAt(AngleDomain.T0);
        public Point3d MidPoint => PointAt(AngleDomain.Mid);
        public Point3d EndPoint => PointAt(AngleDomain.T1);

        /// <summary>Radius positive, plane valid, and 0 &lt; sweep &lt;= 2pi.</summary>
        public bool IsValid
        {
            get
            {
                if (!RhinoMath.IsValidDouble(Radius) || Radius <= 0.0 || !Plane.IsValid || !AngleDomain.IsIncreasing)
                {
                    return false;
                }
                return AngleDomain.Length <= 2.0 * Math.PI + RhinoMath.ZeroTolerance;
            }
        }

        /// <summary>True when the arc sweeps a full circle.</summary>
        public bool IsCircle => Math.Abs(Math.Abs(Angle) - 2.0 * Math.PI) <= RhinoMath.ZeroTolerance;

        public Point3d PointAt(double t)
        {
            return Plane.Origin + Radius * Math.Cos(t) * Plane.XAxis + Radius * Math.Sin(t) * Plane.YAxis;
        }

        public Vector3d TangentAt(double t)
        {
            Vector3d v = -Math.Sin(t) * Plane.XAxis + Math.Cos(t) * Plane.YAxis;
            v.Unitize();
            return v;
        }

        /// <summary>Angle parameter in AngleDomain of the arc point nearest to testPoint.</summary>
        public double ClosestParameter(Point3d testPoint)
        {
            Plane.ClosestParameter(testPoint, out double u, out double v);
            double t0 = AngleDomain.T0;
            if (u == 0.0 && v == 0.0)
            {
                return t0;
            }
            double a = Math.Atan2(v, u);
            // Bring the angle into [t0, t0 + 2pi).
            a = t0 + Mod2Pi(a - t0);
            if (a <= AngleDomain.T1)
            {
                return a;
            }
            // Outside the sweep: the nearer end.
            return testPoint.DistanceTo(StartPoint) <= testPoint.DistanceTo(EndPoint) ? AngleDomain.T0 : AngleDomain.T1;
        }

        public Point3d ClosestPoint(Point3d testPoint)
        {
            return PointAt(ClosestParameter(testPoint));
        }

        public BoundingBox BoundingBox()
        {
            var points = new List<Point3d> { StartPoint, EndPoint };
            Vector3d x = Plane.XAxis, y = Plane.YAxis;
            for (int i = 0; i < 3; i++)
            {
                // Coordinate i varies as r (cos t x_i + sin t y_i): extremes at atan2(y_i, x_i) and that + pi.
                if (x[i] == 0.0 && y[i] == 0.0)
                {
                    continue;
                }
                double a = Math.Atan2(y[i], x[i]);
                for (int k = 0; k < 2; k++)
                {
                    double t = AngleDomain.T0 + Mod2Pi(a + k * Math.PI - AngleDomain.T0);
                    if (t <= AngleDomain.T1)
                    {
                        points.Add(PointAt(t));
                    }
                }
            }
            return new BoundingBox(points);
        }

        /// <summary>Reverses the direction: the plane's Y axis and normal flip and the domain [a, b] becomes [-b, -a].</summary>
        public void Reverse()
        {
            Plane p = Plane;
            p.YAxis = -p.YAxis;
            p.ZAxis = -p.ZAxis;
            Plane = p;
            AngleDomain = new Interval(-AngleDomain.T1, -AngleDomain.T0);
        }

        public bool Transform(Transform xform)
        {
            var circle = new Circle(Plane, Radius);
            if (!circle.Transform(xform))
            {
                return false;
            }
            Plane = circle.Plane;
            Radius = circle.Radius;
            return IsValid;
        }

        /// <summary>Sets the angle domain; false when it is not increasing or sweeps more than 2pi.</summary>
        public bool Trim(Interval domain)
        {
            if (!domain.IsIncreasing || domain.Length > 2.0 * Math.PI + RhinoMath.ZeroTolerance)
            {
                return false;
            }
            AngleDomain = domain;
            return true;
        }

        public bool EpsilonEquals(Arc other, double epsilon)
        {
            return RhinoMath.EpsilonEquals(Radius, other.Radius, epsilon)
                && Plane.EpsilonEquals(other.Plane, epsilon)
                && AngleDomain.EpsilonEquals(other.AngleDomain, epsilon);
        }

        public bool Equals(Arc other) => Plane == other.Plane && Radius == other.Radius && AngleDomain == other.AngleDomain;
        public override bool Equals(object obj) => obj is Arc other && Equals(other);
        public override int GetHashCode() => Plane.GetHashCode() ^ Radius.GetHashCode() ^ AngleDomain.GetHashCode();

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Center={0} Radius={1} Angle={2}", Center, Radius, Angle);
        }

        private static double Mod2Pi(double a)
        {
            double twoPi = 2.0 * Math.PI;
            a %= twoPi;
            if (a < 0.0)
            {
                a += twoPi;
            }
            return a;
        }
    }
}
