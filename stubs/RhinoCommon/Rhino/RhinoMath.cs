// Stand-in for RhinoCommon (Rhino's SDK): Rhino.RhinoMath, numeric constants and helpers.
using System;

namespace Rhino
{
    public static class RhinoMath
    {
        /// <summary>The value Rhino uses for "not set" doubles.</summary>
        public const double UnsetValue = -1.23432101234321E+308;
        /// <summary>2^-32</summary>
        public const double ZeroTolerance = 2.3283064365386962890625E-10;
        /// <summary>sqrt(2^-52)</summary>
        public const double SqrtEpsilon = 1.490116119384765625E-8;
        /// <summary>One degree, in radians.</summary>
        public const double DefaultAngleTolerance = Math.PI / 180.0;

        public static double ToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        /// <summary>True when x is a finite number and not UnsetValue.</summary>
        public static bool IsValidDouble(double x)
        {
            return x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
        }

        public static double Clamp(double value, double bound1, double bound2)
        {
            double min = Math.Min(bound1, bound2);
            double max = Math.Max(bound1, bound2);
            return value < min ? min : (value > max ? max : value);
        }
    }
}
