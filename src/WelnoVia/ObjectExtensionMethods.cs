/*
 * Converts loosely typed values into nullable numbers, TimeSpans or enums by going through their
 * string form. It returns the supplied default for DBNull or unparsable input.
 */
using System;

namespace WelnoVia
{
    public static class ObjectExtensionMethods
    {
        public static object ToNullable(this object o, object defaultValue = null)
        {
            if (o == DBNull.Value)
            {
                return defaultValue;
            }
            return o;
        }

        public static long? ToLongNullable(this object o, long? defaultValue = null)
        {
            long res;
            // Convert.ToString turns both null and DBNull into an empty string, which fails to
            // parse, so both give defaultValue.
            if (!Int64.TryParse(Convert.ToString(o), out res))
            {
                return defaultValue;
            }
            return res;
        }

        public static int? ToIntNullable(this object o, int? defaultValue = null)
        {
            int res;
            if (!Int32.TryParse(Convert.ToString(o), out res))
            {
                return defaultValue;
            }
            return res;
        }

        public static object ToEnum<T>(this object o, T defaultValue) where T : struct
        {
            string val = Convert.ToString(o);
            T myEnum;
            // Accepts names or numeric strings, but IsDefined rejects numbers that match no
            // declared member. For example, "99" for an enum without 99 yields defaultValue, and
            // the result is boxed.
            return Enum.TryParse(val, out myEnum) && Enum.IsDefined(typeof(T), myEnum) ? myEnum : defaultValue;
        }

        public static TimeSpan? ToTimeSpanNullable(this object o, TimeSpan? defaultValue = null)
        {
            int res;
            if (!Int32.TryParse(Convert.ToString(o), out res))
            {
                return defaultValue;
            }
            return new TimeSpan(0,0,res);
        }

    }
}
