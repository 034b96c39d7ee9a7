// Stand-in for KUKA|prc (a robot-programming plug-in): KUKAprcCore.Geometry, KUKA|prc's own point,
// vector and plane, which hold what they are given.
using System;

namespace KUKAprcCore.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>
    /// A robot target frame: the origin and X and Y axes as given; the Z axis is their unit cross
    /// product.
    /// </summary>
    public struct Plane
    {
        public Plane(Point3d origin, Vector3d xAxis, Vector3d yAxis)
        {
            Origin = origin;
            XAxis = xAxis;
            YAxis = yAxis;
            double zx = xAxis.Y * yAxis.Z - xAxis.Z * yAxis.Y;
            double zy = xAxis.Z * yAxis.X - xAxis.X * yAxis.Z;
            double zz = xAxis.X * yAxis.Y - xAxis.Y * yAxis.X;
            double length = Math.Sqrt(zx * zx + zy * zy + zz * zz);
            ZAxis = length > 0.0 ? new Vector3d(zx / length, zy / length, zz / length) : new Vector3d(0, 0, 0);
        }

        public Point3d Origin { get; }
        public Vector3d XAxis { get; }
        public Vector3d YAxis { get; }
        public Vector3d ZAxis { get; }
    }
}
