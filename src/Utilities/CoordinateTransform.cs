/*
 * Converts vectors into two angles in degrees, c around Z and b measured from straight down. It
 * also derives a Z increment from a Y increment and b.
 */
using Rhino.Geometry;
using System;

namespace lornenor.Utilities
{
    public static class CoordinateTransform
    {
        public static (double c, double b) NormalToCB(Vector3d normal)
        {
            double x = normal.X;
            double y = normal.Y;
            double z = normal.Z;

            // b = acos(-z) for a unit vector: (0,0,-1) gives 0, horizontal gives 90, and up gives
            // 180. The clamp keeps rounding errors inside acos's domain.
            double b = Math.Acos(Math.Max(-1.0, Math.Min(1.0, -z))) * (180.0 / Math.PI);
            double c;

            if (Math.Abs(x) < 1e-10 && Math.Abs(y) < 1e-10)
            {
                c = 0.0;
            }
            else
            {
                c = Math.Atan2(-x, -y) * (180.0 / Math.PI);
                if (c < 0) c += 360.0;
            }

            return (c, b);
        }

        public static (double c, double b) DirectionToCB(Vector3d direction)
        {
            double x = direction.X;
            double y = direction.Y;
            double z = direction.Z;

            double b = Math.Acos(Math.Max(-1.0, Math.Min(1.0, -z))) * (180.0 / Math.PI);
            double c;

            if (Math.Abs(x) < 1e-10 && Math.Abs(y) < 1e-10)
            {
                c = 0.0;
            }
            else
            {
                // Atan2(x, y) measures from +Y toward +X, so (1,0,0) gives 90. NormalToCB negates
                // x and y, which gives the reversed vector's heading.
                c = Math.Atan2(x, y) * (180.0 / Math.PI);
                if (c < 0) c += 360.0;
            }

            return (c, b);
        }

        public static double ComputeTiltedZI(double yi, double bAngleDeg)
        {
            if (Math.Abs(bAngleDeg) < 0.001)
                return 0.0;

            // For example, yi=10 with b=45 gives zi=-10.
            return -yi * Math.Tan(bAngleDeg * (Math.PI / 180.0));
        }
    }
}
