// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Line, a finite segment From -> To parameterised on [0, 1].
namespace Rhino.Geometry
{
    public struct Line
    {
        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        public Line(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            From = new Point3d(x0, y0, z0);
            To = new Point3d(x1, y1, z1);
        }

        public Point3d From { get; set; }
        public Point3d To { get; set; }

        public bool IsValid => From.IsValid && To.IsValid && From != To;

        /// <summary>Distance from From to To.</summary>
        public double Length => From.DistanceTo(To);

        /// <summary>To - From (not unitized).</summary>
        public Vector3d Direction => To - From;

        public Point3d PointAt(double t)
        {
            double s = 1.0 - t;
            return new Point3d(
                From.X == To.X ? From.X : s * From.X + t * To.X,
                From.Y == To.Y ? From.Y : s * From.Y + t * To.Y,
                From.Z == To.Z ? From.Z : s * From.Z + t * To.Z);
        }

        public bool Transform(Transform xform)
        {
            From = xform * From;
            To = xform * To;
            return IsValid;
        }
    }
}
