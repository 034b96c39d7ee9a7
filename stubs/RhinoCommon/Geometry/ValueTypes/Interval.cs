// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Interval, a parameter domain [T0, T1].
using System;

namespace Rhino.Geometry
{
    public struct Interval
    {
        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        public double T0 { get; }
        public double T1 { get; }

        public static Interval Unset => new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Mid => T0 == T1 ? T0 : 0.5 * (T0 + T1);
        /// <summary>T1 - T0 (negative for a decreasing interval).</summary>
        public double Length => T1 - T0;

        /// <summary>Converts a normalized parameter (0 at T0, 1 at T1) to an interval parameter.</summary>
        public double ParameterAt(double normalizedParameter)
        {
            return RhinoMath.IsValidDouble(normalizedParameter)
                ? (1.0 - normalizedParameter) * T0 + normalizedParameter * T1
                : RhinoMath.UnsetValue;
        }

        public static Interval operator *(Interval interval, double number) => new Interval(interval.T0 * number, interval.T1 * number);
    }
}
