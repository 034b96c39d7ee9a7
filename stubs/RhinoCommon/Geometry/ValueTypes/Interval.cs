// Stand-in for RhinoCommon (Rhino's SDK): Rhino.Geometry.Interval, a parameter domain [T0, T1].
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Interval : IEquatable<Interval>
    {
        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        public Interval(Interval other)
        {
            T0 = other.T0;
            T1 = other.T1;
        }

        public double T0 { get; set; }
        public double T1 { get; set; }

        public static Interval Unset => new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Mid => T0 == T1 ? T0 : 0.5 * (T0 + T1);
        /// <summary>T1 - T0 (negative for a decreasing interval).</summary>
        public double Length => T1 - T0;

        public bool IsValid => RhinoMath.IsValidDouble(T0) && RhinoMath.IsValidDouble(T1);
        public bool IsIncreasing => IsValid && T0 < T1;
        public bool IsDecreasing => IsValid && T0 > T1;
        public bool IsSingleton => IsValid && T0 == T1;

        public double this[int index]
        {
            get => index == 0 ? T0 : (index == 1 ? T1 : throw new IndexOutOfRangeException());
            set
            {
                if (index == 0)
                {
                    T0 = value;
                }
                else if (index == 1)
                {
                    T1 = value;
                }
                else
                {
                    throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>Converts a normalized parameter (0 at T0, 1 at T1) to an interval parameter.</summary>
        public double ParameterAt(double normalizedParameter)
        {
            return RhinoMath.IsValidDouble(normalizedParameter)
                ? (1.0 - normalizedParameter) * T0 + normalizedParameter * T1
                : RhinoMath.UnsetValue;
        }

        /// <summary>Converts an interval parameter to a normalized one (0 at T0, 1 at T1).</summary>
        public double NormalizedParameterAt(double intervalParameter)
        {
            if (!RhinoMath.IsValidDouble(intervalParameter))
            {
                return RhinoMath.UnsetValue;
            }
            if (T0 == T1)
            {
                return intervalParameter == T0 ? 0.0 : RhinoMath.UnsetValue;
            }
            return (intervalParameter - T0) / (T1 - T0);
        }

        public Interval ParameterIntervalAt(Interval normalizedInterval)
        {
            return new Interval(ParameterAt(normalizedInterval.T0), ParameterAt(normalizedInterval.T1));
        }

        public Interval NormalizedIntervalAt(Interval intervalParameter)
        {
            return new Interval(NormalizedParameterAt(intervalParameter.T0), NormalizedParameterAt(intervalParameter.T1));
        }

        /// <summary>True when Min &lt;= t &lt;= Max.</summary>
        public bool IncludesParameter(double t)
        {
            return IncludesParameter(t, false);
        }

        public bool IncludesParameter(double t, bool strict)
        {
            if (!IsValid || !RhinoMath.IsValidDouble(t))
            {
                return false;
            }
            return strict ? (Min < t && t < Max) : (Min <= t && t <= Max);
        }

        public bool IncludesInterval(Interval interval)
        {
            return IncludesParameter(interval.T0) && IncludesParameter(interval.T1);
        }

        public void Swap()
        {
            double t = T0;
            T0 = T1;
            T1 = t;
        }

        /// <summary>Changes [a, b] to [-b, -a].</summary>
        public void Reverse()
        {
            double t = T0;
            T0 = -T1;
            T1 = -t;
        }

        /// <summary>Makes the interval increasing (swaps decreasing ones).</summary>
        public void MakeIncreasing()
        {
            if (T0 > T1)
            {
                Swap();
            }
        }

        /// <summary>Grows the interval to include the value.</summary>
        public void Grow(double value)
        {
            if (!RhinoMath.IsValidDouble(value))
            {
                return;
            }
            if (!IsValid)
            {
                T0 = value;
                T1 = value;
                return;
            }
            if (IsDecreasing)
            {
                Swap();
            }
            if (value < T0)
            {
                T0 = value;
            }
            else if (value > T1)
            {
                T1 = value;
            }
        }

        public static Interval FromUnion(Interval a, Interval b)
        {
            if (!a.IsValid)
            {
                return b;
            }
            if (!b.IsValid)
            {
                return a;
            }
            return new Interval(Math.Min(a.Min, b.Min), Math.Max(a.Max, b.Max));
        }

        /// <summary>The common part of two intervals (increasing), or Unset when they do not overlap.</summary>
        public static Interval FromIntersection(Interval a, Interval b)
        {
            if (!a.IsValid || !b.IsValid)
            {
                return Unset;
            }
            double t0 = Math.Max(a.Min, b.Min);
            double t1 = Math.Min(a.Max, b.Max);
            return t0 <= t1 ? new Interval(t0, t1) : Unset;
        }

        public bool EpsilonEquals(Interval other, double epsilon)
        {
            return RhinoMath.EpsilonEquals(T0, other.T0, epsilon) && RhinoMath.EpsilonEquals(T1, other.T1, epsilon);
        }

        public static Interval operator +(Interval interval, double number) => new Interval(interval.T0 + number, interval.T1 + number);
        public static Interval operator -(Interval interval, double number) => new Interval(interval.T0 - number, interval.T1 - number);
        public static Interval operator *(Interval interval, double number) => new Interval(interval.T0 * number, interval.T1 * number);
        public static bool operator ==(Interval a, Interval b) => a.T0 == b.T0 && a.T1 == b.T1;
        public static bool operator !=(Interval a, Interval b) => !(a == b);

        public bool Equals(Interval other) => this == other;
        public override bool Equals(object obj) => obj is Interval other && this == other;
        public override int GetHashCode() => T0.GetHashCode() ^ (T1.GetHashCode() * 397);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", T0, T1);
        }
    }
}
