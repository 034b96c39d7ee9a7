// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Box, a plane with X, Y and Z intervals along its axes.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public struct Box
    {
        /// <summary>The world-aligned box spanned by a bounding box.</summary>
        public Box(BoundingBox bbox)
        {
            Plane = Plane.WorldXY;
            X = new Interval(bbox.Min.X, bbox.Max.X);
            Y = new Interval(bbox.Min.Y, bbox.Max.Y);
            Z = new Interval(bbox.Min.Z, bbox.Max.Z);
        }

        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
        {
            Plane = basePlane;
            X = xSize;
            Y = ySize;
            Z = zSize;
        }

        /// <summary>The box aligned to a plane that contains all the points.</summary>
        public Box(Plane basePlane, IEnumerable<Point3d> points)
        {
            var local = BoundingBox.Empty;
            foreach (Point3d p in points)
            {
                basePlane.RemapToPlaneSpace(p, out Point3d q);
                local.Union(q);
            }
            this = new Box(basePlane, local);
        }

        /// <summary>The box aligned to a plane whose plane coordinates are those of the bounding box.</summary>
        private Box(Plane basePlane, BoundingBox planeSpaceBox)
        {
            Plane = basePlane;
            X = new Interval(planeSpaceBox.Min.X, planeSpaceBox.Max.X);
            Y = new Interval(planeSpaceBox.Min.Y, planeSpaceBox.Max.Y);
            Z = new Interval(planeSpaceBox.Min.Z, planeSpaceBox.Max.Z);
        }

        public Plane Plane { get; set; }
        public Interval X { get; set; }
        public Interval Y { get; set; }
        public Interval Z { get; set; }

        public static Box Empty => new Box(Plane.WorldXY, new Interval(0, 0), new Interval(0, 0), new Interval(0, 0));
        public static Box Unset => new Box(Plane.Unset, Interval.Unset, Interval.Unset, Interval.Unset);

        public bool IsValid => Plane.IsValid && X.IsValid && Y.IsValid && Z.IsValid && X.T0 <= X.T1 && Y.T0 <= Y.T1 && Z.T0 <= Z.T1;

        public Point3d Center => Plane.PointAt(X.Mid, Y.Mid, Z.Mid);
        public double Volume => Math.Abs(X.Length * Y.Length * Z.Length);
        public double Area => 2.0 * (Math.Abs(X.Length * Y.Length) + Math.Abs(Y.Length * Z.Length) + Math.Abs(Z.Length * X.Length));

        public BoundingBox BoundingBox => new BoundingBox(GetCorners() ?? new Point3d[0]);

        /// <summary>Point at normalized parameters (0 at T0, 1 at T1) along the three intervals.</summary>
        public Point3d PointAt(double x, double y, double z)
        {
            return Plane.PointAt(X.ParameterAt(x), Y.ParameterAt(y), Z.ParameterAt(z));
        }

        /// <summary>The eight corners, in the order of BoundingBox.GetCorners taken in plane coordinates.</summary>
        public Point3d[] GetCorners()
        {
            if (!Plane.IsValid || !X.IsValid || !Y.IsValid || !Z.IsValid)
            {
                return null;
            }
            return new[]
            {
                Plane.PointAt(X.T0, Y.T0, Z.T0),
                Plane.PointAt(X.T1, Y.T0, Z.T0),
                Plane.PointAt(X.T1, Y.T1, Z.T0),
                Plane.PointAt(X.T0, Y.T1, Z.T0),
                Plane.PointAt(X.T0, Y.T0, Z.T1),
                Plane.PointAt(X.T1, Y.T0, Z.T1),
                Plane.PointAt(X.T1, Y.T1, Z.T1),
                Plane.PointAt(X.T0, Y.T1, Z.T1),
            };
        }

        public bool Contains(Point3d point)
        {
            return Contains(point, false);
        }

        public bool Contains(Point3d point, bool strict)
        {
            Plane.RemapToPlaneSpace(point, out Point3d q);
            return X.IncludesParameter(q.X, strict) && Y.IncludesParameter(q.Y, strict) && Z.IncludesParameter(q.Z, strict);
        }

        public Point3d ClosestPoint(Point3d point)
        {
            Plane.RemapToPlaneSpace(point, out Point3d q);
            return Plane.PointAt(
                RhinoMath.Clamp(q.X, X.T0, X.T1),
                RhinoMath.Clamp(q.Y, Y.T0, Y.T1),
                RhinoMath.Clamp(q.Z, Z.T0, Z.T1));
        }

        /// <summary>Transforms the box; exact for rigid motions (the plane is transformed, the intervals kept).</summary>
        public bool Transform(Transform xform)
        {
            Plane p = Plane;
            if (!p.Transform(xform))
            {
                return false;
            }
            Plane = p;
            return true;
        }
    }
}
