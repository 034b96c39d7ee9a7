// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.BoundingBox, a world-axis-aligned box (partial: ToBrep lives with the Brep stand-in).
using System;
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

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        /// <summary>An invalid box (Min (1,0,0), Max (-1,0,0)) that any union replaces.</summary>
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));

        /// <summary>True when Min and Max are valid points and Min &lt;= Max on every axis.</summary>
        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        public Point3d Center => new Point3d(0.5 * (Min.X + Max.X), 0.5 * (Min.Y + Max.Y), 0.5 * (Min.Z + Max.Z));

        public Vector3d Diagonal => Max - Min;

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

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} - {1}", Min, Max);
        }
    }
}
