// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Line, a finite segment From -> To parameterised on [0, 1].
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Line : IEquatable<Line>
    {
        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        /// <summary>Line from a start point and a span vector (To = start + span).</summary>
        public Line(Point3d start, Vector3d span)
        {
            From = start;
            To = start + span;
        }

        /// <summary>Line from a start point along a direction with a given length.</summary>
        public Line(Point3d start, Vector3d direction, double length)
        {
            Vector3d d = direction;
            if (!d.Unitize())
            {
                d = Vector3d.ZAxis;
            }
            From = start;
            To = start + d * length;
        }

        public Line(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            From = new Point3d(x0, y0, z0);
            To = new Point3d(x1, y1, z1);
        }

        public Point3d From { get; set; }
        public Point3d To { get; set; }

        public double FromX { get => From.X; set => From = new Point3d(value, From.Y, From.Z); }
        public double FromY { get => From.Y; set => From = new Point3d(From.X, value, From.Z); }
        public double FromZ { get => From.Z; set => From = new Point3d(From.X, From.Y, value); }
        public double ToX { get => To.X; set => To = new Point3d(value, To.Y, To.Z); }
        public double ToY { get => To.Y; set => To = new Point3d(To.X, value, To.Z); }
        public double ToZ { get => To.Z; set => To = new Point3d(To.X, To.Y, value); }

        public static Line Unset => new Line(Point3d.Unset, Point3d.Unset);

        public bool IsValid => From.IsValid && To.IsValid && From != To;

        /// <summary>Distance from From to To; setting it moves To along the direction.</summary>
        public double Length
        {
            get => From.DistanceTo(To);
            set
            {
                Vector3d d = Direction;
                if (!d.Unitize())
                {
                    d = Vector3d.XAxis;
                }
                To = From + d * value;
            }
        }

        /// <summary>To - From (not unitized).</summary>
        public Vector3d Direction => To - From;

        public Vector3d UnitTangent
        {
            get
            {
                Vector3d d = Direction;
                return d.Unitize() ? d : Vector3d.Zero;
            }
        }

        public BoundingBox BoundingBox => new BoundingBox(new[] { From, To });

        public Point3d PointAt(double t)
        {
            double s = 1.0 - t;
            return new Point3d(
                From.X == To.X ? From.X : s * From.X + t * To.X,
                From.Y == To.Y ? From.Y : s * From.Y + t * To.Y,
                From.Z == To.Z ? From.Z : s * From.Z + t * To.Z);
        }

        /// <summary>Parameter of the closest point on the infinite line (0 for a zero-length line).</summary>
        public double ClosestParameter(Point3d testPoint)
        {
            Vector3d d = Direction;
            double dd = d * d;
            if (dd <= 0.0)
            {
                return 0.0;
            }
            return ((testPoint - From) * d) / dd;
        }

        public Point3d ClosestPoint(Point3d testPoint, bool limitToFiniteSegment)
        {
            double t = ClosestParameter(testPoint);
            if (limitToFiniteSegment)
            {
                t = Math.Max(0.0, Math.Min(1.0, t));
            }
            return PointAt(t);
        }

        public double DistanceTo(Point3d testPoint, bool limitToFiniteSegment)
        {
            return ClosestPoint(testPoint, limitToFiniteSegment).DistanceTo(testPoint);
        }

        public double MinimumDistanceTo(Point3d testPoint)
        {
            return DistanceTo(testPoint, true);
        }

        public void Flip()
        {
            Point3d p = From;
            From = To;
            To = p;
        }

        public bool Transform(Transform xform)
        {
            From = xform * From;
            To = xform * To;
            return IsValid;
        }

        /// <summary>Lengthens the line by distance0 before From and distance1 after To (negative values shorten it).</summary>
        public bool Extend(double distance0, double distance1)
        {
            Vector3d d = Direction;
            if (!d.Unitize())
            {
                return false;
            }
            Point3d from = From - d * distance0;
            Point3d to = To + d * distance1;
            From = from;
            To = to;
            return true;
        }

        public bool EpsilonEquals(Line other, double epsilon)
        {
            return From.EpsilonEquals(other.From, epsilon) && To.EpsilonEquals(other.To, epsilon);
        }

        public static bool operator ==(Line a, Line b) => a.From == b.From && a.To == b.To;
        public static bool operator !=(Line a, Line b) => !(a == b);

        public bool Equals(Line other) => this == other;
        public override bool Equals(object obj) => obj is Line other && this == other;
        public override int GetHashCode() => From.GetHashCode() ^ (To.GetHashCode() * 397);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", From, To);
        }
    }
}
