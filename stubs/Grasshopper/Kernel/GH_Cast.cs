// Stand-in for Grasshopper (the host that loads the plug-in): the conversions the host applies when
// a component asks a parameter for data of a type T.
using System;
using System.Globalization;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    internal static class GH_Cast
    {
        /// <summary>
        /// Converts a parameter's item to T: a T is taken as is; a goo T is created and takes the
        /// item through CastFrom (a non-goo item asked for as IGH_Goo is wrapped in a
        /// GH_ObjectWrapper); goo is asked for a T through CastTo; text, numbers, integers and
        /// booleans convert into each other.
        /// </summary>
        public static bool TryCast<T>(object value, out T result)
        {
            result = default;
            if (value == null)
            {
                return false;
            }
            if (value is T same)
            {
                result = same;
                return true;
            }

            Type type = typeof(T);
            if (typeof(IGH_Goo).IsAssignableFrom(type))
            {
                if (!type.IsAbstract && !type.IsInterface && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    var goo = (IGH_Goo)Activator.CreateInstance(type);
                    if (goo.CastFrom(value))
                    {
                        result = (T)goo;
                        return true;
                    }
                    return false;
                }
                if (!(value is IGH_Goo) && type.IsAssignableFrom(typeof(GH_ObjectWrapper)))
                {
                    result = (T)(object)new GH_ObjectWrapper(value);
                    return true;
                }
                return false;
            }

            if (value is IGH_Goo wrapped)
            {
                T target = default;
                if (wrapped.CastTo(ref target))
                {
                    result = target;
                    return true;
                }
            }

            if (TryConvert(value, type, out object converted))
            {
                result = (T)converted;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts between text, numbers (double), integers (int) and booleans: numbers become
        /// integers by rounding (halves away from zero), non-zero numbers are true, true is 1, text
        /// is read in the invariant culture ("True"/"False", "yes"/"no" or a number for booleans).
        /// Other types don't convert.
        /// </summary>
        public static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            if (value == null)
            {
                return false;
            }
            if (type == typeof(string))
            {
                if (value is string || value is bool || IsNumber(value))
                {
                    result = Convert.ToString(value, CultureInfo.InvariantCulture);
                    return true;
                }
                return false;
            }
            if (type == typeof(double))
            {
                if (TryGetNumber(value, out double number))
                {
                    result = number;
                    return true;
                }
                return false;
            }
            if (type == typeof(int))
            {
                if (TryGetNumber(value, out double number))
                {
                    double rounded = Math.Round(number, MidpointRounding.AwayFromZero);
                    if (rounded >= int.MinValue && rounded <= int.MaxValue)
                    {
                        result = (int)rounded;
                        return true;
                    }
                }
                return false;
            }
            if (type == typeof(bool))
            {
                if (value is string text)
                {
                    text = text.Trim();
                    if (bool.TryParse(text, out bool flag))
                    {
                        result = flag;
                        return true;
                    }
                    if (text.Equals("yes", StringComparison.OrdinalIgnoreCase) || text.Equals("no", StringComparison.OrdinalIgnoreCase))
                    {
                        result = text.Equals("yes", StringComparison.OrdinalIgnoreCase);
                        return true;
                    }
                }
                if (TryGetNumber(value, out double number))
                {
                    result = number != 0.0;
                    return true;
                }
                return false;
            }
            return false;
        }

        private static bool IsNumber(object value)
        {
            return value is double || value is float || value is decimal
                || value is int || value is long || value is short || value is byte
                || value is uint || value is ulong || value is ushort || value is sbyte;
        }

        private static bool TryGetNumber(object value, out double number)
        {
            number = 0.0;
            if (IsNumber(value))
            {
                number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return !double.IsNaN(number);
            }
            if (value is bool flag)
            {
                number = flag ? 1.0 : 0.0;
                return true;
            }
            if (value is string text)
            {
                return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            }
            return false;
        }
    }
}
