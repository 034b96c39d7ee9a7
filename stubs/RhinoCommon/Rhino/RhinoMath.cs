// Stand-in for RhinoCommon (Rhino's SDK): Rhino.RhinoMath, numeric constants and helpers.
using System;

namespace Rhino
{
    public static class RhinoMath
    {
        /// <summary>The value Rhino uses for "not set" doubles.</summary>
        public const double UnsetValue = -1.23432101234321E+308;
        public const float UnsetSingle = -1.234321E+38f;
        public const int UnsetIntIndex = int.MinValue + 1;
        /// <summary>2^-32</summary>
        public const double ZeroTolerance = 2.3283064365386962890625E-10;
        /// <summary>sqrt(2^-52)</summary>
        public const double SqrtEpsilon = 1.490116119384765625E-8;
        public const double Epsilon = 2.2204460492503131E-16;
        public const double DefaultDistanceToleranceMillimeters = 0.01;
        /// <summary>One degree, in radians.</summary>
        public const double DefaultAngleTolerance = Math.PI / 180.0;
        public const double TwoPI = 2.0 * Math.PI;

        public static double ToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        public static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        /// <summary>True when x is a finite number and not UnsetValue.</summary>
        public static bool IsValidDouble(double x)
        {
            return x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
        }

        public static bool EpsilonEquals(double x, double y, double epsilon)
        {
            if (double.IsNaN(x) || double.IsNaN(y))
            {
                return false;
            }
            return Math.Abs(x - y) <= epsilon;
        }

        public static double Clamp(double value, double bound1, double bound2)
        {
            double min = Math.Min(bound1, bound2);
            double max = Math.Max(bound1, bound2);
            return value < min ? min : (value > max ? max : value);
        }

        public static int Clamp(int value, int bound1, int bound2)
        {
            int min = Math.Min(bound1, bound2);
            int max = Math.Max(bound1, bound2);
            return value < min ? min : (value > max ? max : value);
        }
    }
}
