// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.BoundingBox, a world-axis-aligned box (partial: ToBrep lives with the Brep stand-in).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Rhino.Geometry
{
    public partial struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max)
        {
            Min = min;
            Max = max;
        }

        public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
        {
            Min = new Point3d(minX, minY, minZ);
            Max = new Point3d(maxX, maxY, maxZ);
        }

        /// <summary>The tightest box around the valid points (Empty when there are none).</summary>
        public BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            if (points == null)
            {
                return;
            }
            foreach (Point3d p in points)
            {
                Union(p);
            }
        }

        public BoundingBox(IEnumerable<Point3d> points, Transform xform)
        {
            this = Empty;
            if (points == null)
            {
                return;
            }
            foreach (Point3d p in points)
            {
                Union(xform * p);
            }
        }

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        /// <summary>An invalid box (Min (1,0,0), Max (-1,0,0)) that any union replaces.</summary>
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);

        /// <summary>True when Min and Max are valid points and Min &lt;= Max on every axis.</summary>
        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        public Point3d Center => new Point3d(0.5 * (Min.X + Max.X), 0.5 * (Min.Y + Max.Y), 0.5 * (Min.Z + Max.Z));

        public Vector3d Diagonal => Max - Min;

        public double Volume
        {
            get
            {
                Vector3d d = Diagonal;
                return IsValid ? d.X * d.Y * d.Z : 0.0;
            }
        }

        public double Area
        {
            get
            {
                Vector3d d = Diagonal;
                return IsValid ? 2.0 * (d.X * d.Y + d.Y * d.Z + d.Z * d.X) : 0.0;
            }
        }

        /// <summary>Point at normalized parameters (0 at Min, 1 at Max) along each axis.</summary>
        public Point3d PointAt(double tx, double ty, double tz)
        {
            return new Point3d(
                (1.0 - tx) * Min.X + tx * Max.X,
                (1.0 - ty) * Min.Y + ty * Max.Y,
                (1.0 - tz) * Min.Z + tz * Max.Z);
        }

        /// <summary>
        /// The eight corners: the four at Min.Z counter-clockwise from Min (Min, (Max.X, Min.Y), (Max.X, Max.Y),
        /// (Min.X, Max.Y)), then the same four at Max.Z.
        /// </summary>
        public Point3d[] GetCorners()
        {
            if (!IsValid)
            {
                return null;
            }
            return new[]
            {
                new Point3d(Min.X, Min.Y, Min.Z),
                new Point3d(Max.X, Min.Y, Min.Z),
                new Point3d(Max.X, Max.Y, Min.Z),
                new Point3d(Min.X, Max.Y, Min.Z),
                new Point3d(Min.X, Min.Y, Max.Z),
                new Point3d(Max.X, Min.Y, Max.Z),
                new Point3d(Max.X, Max.Y, Max.Z),
                new Point3d(Min.X, Max.Y, Max.Z),
            };
        }

        /// <summary>The twelve edges: the bottom four, the top four, then the four verticals.</summary>
        public Line[] GetEdges()
        {
            Point3d[] c = GetCorners();
            if (c == null)
            {
                return null;
            }
            return new[]
            {
                new Line(c[0], c[1]), new Line(c[1], c[2]), new Line(c[2], c[3]), new Line(c[3], c[0]),
                new Line(c[4], c[5]), new Line(c[5], c[6]), new Line(c[6], c[7]), new Line(c[7], c[4]),
                new Line(c[0], c[4]), new Line(c[1], c[5]), new Line(c[2], c[6]), new Line(c[3], c[7]),
            };
        }

        public bool Contains(Point3d point)
        {
            return Contains(point, false);
        }

        public bool Contains(Point3d point, bool strict)
        {
            if (!IsValid || !point.IsValid)
            {
                return false;
            }
            if (strict)
            {
                return Min.X < point.X && point.X < Max.X && Min.Y < point.Y && point.Y < Max.Y && Min.Z < point.Z && point.Z < Max.Z;
            }
            return Min.X <= point.X && point.X <= Max.X && Min.Y <= point.Y && point.Y <= Max.Y && Min.Z <= point.Z && point.Z <= Max.Z;
        }

        public bool Contains(BoundingBox box)
        {
            return Contains(box, false);
        }

        public bool Contains(BoundingBox box, bool strict)
        {
            return box.IsValid && Contains(box.Min, strict) && Contains(box.Max, strict);
        }

        /// <summary>The point in the box nearest to the test point.</summary>
        public Point3d ClosestPoint(Point3d point)
        {
            return new Point3d(
                Math.Max(Min.X, Math.Min(Max.X, point.X)),
                Math.Max(Min.Y, Math.Min(Max.Y, point.Y)),
                Math.Max(Min.Z, Math.Min(Max.Z, point.Z)));
        }

        /// <summary>Grows the box by amount on every side.</summary>
        public void Inflate(double amount)
        {
            Inflate(amount, amount, amount);
        }

        public void Inflate(double xAmount, double yAmount, double zAmount)
        {
            if (!IsValid)
            {
                return;
            }
            Min = new Point3d(Min.X - xAmount, Min.Y - yAmount, Min.Z - zAmount);
            Max = new Point3d(Max.X + xAmount, Max.Y + yAmount, Max.Z + zAmount);
        }

        /// <summary>Swaps coordinates so that Min &lt;= Max on every axis.</summary>
        public bool MakeValid()
        {
            if (!Min.IsValid || !Max.IsValid)
            {
                return false;
            }
            Point3d a = Min, b = Max;
            Min = new Point3d(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
            Max = new Point3d(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
            return true;
        }

        public void Union(BoundingBox other)
        {
            if (!other.IsValid)
            {
                return;
            }
            if (!IsValid)
            {
                this = other;
                return;
            }
            Min = new Point3d(Math.Min(Min.X, other.Min.X), Math.Min(Min.Y, other.Min.Y), Math.Min(Min.Z, other.Min.Z));
            Max = new Point3d(Math.Max(Max.X, other.Max.X), Math.Max(Max.Y, other.Max.Y), Math.Max(Max.Z, other.Max.Z));
        }

        public void Union(Point3d point)
        {
            if (!point.IsValid)
            {
                return;
            }
            Union(new BoundingBox(point, point));
        }

        public static BoundingBox Union(BoundingBox a, BoundingBox b)
        {
            a.Union(b);
            return a;
        }

        public static BoundingBox Union(BoundingBox box, Point3d point)
        {
            box.Union(point);
            return box;
        }

        /// <summary>The overlap of two boxes, or Empty when they are disjoint.</summary>
        public static BoundingBox Intersection(BoundingBox a, BoundingBox b)
        {
            if (!a.IsValid || !b.IsValid)
            {
                return Empty;
            }
            var box = new BoundingBox(
                Math.Max(a.Min.X, b.Min.X), Math.Max(a.Min.Y, b.Min.Y), Math.Max(a.Min.Z, b.Min.Z),
                Math.Min(a.Max.X, b.Max.X), Math.Min(a.Max.Y, b.Max.Y), Math.Min(a.Max.Z, b.Max.Z));
            return box.IsValid ? box : Empty;
        }

        /// <summary>Replaces the box with the world-aligned box around its transformed corners.</summary>
        public bool Transform(Transform xform)
        {
            Point3d[] corners = GetCorners();
            if (corners == null)
            {
                return false;
            }
            this = new BoundingBox(corners, xform);
            return IsValid;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} - {1}", Min, Max);
        }
    }
}
