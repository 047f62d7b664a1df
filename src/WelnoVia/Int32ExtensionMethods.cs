/*
 * Integer helpers: an int taken as seconds is formatted through the TimeSpan ToStringDuration
 * extension, and string parsing trims whitespace first.
 */
using System;

namespace WelnoVia
{
    public static class Int32ExtensionMethods
    {
        public static string ToStringDuration(this int i, bool showAlwaysSeconds = true)
        {
            return new TimeSpan(0, 0, i).ToStringDuration(showAlwaysSeconds);
        }

        public static bool IsInteger(this string s)
        {
            if (string.IsNullOrEmpty(s)) { return false; }
            long n;
            // Parses as long, so "3000000000" counts as an integer even though ParseIntDef returns
            // def for it.
            return long.TryParse(s.Trim(), out n);
        }

        public static int ParseIntDef(this string s, int def = -1)
        {
            if (string.IsNullOrEmpty(s)) { return def; }
            int n = def;
            if (!int.TryParse(s.Trim(), out n)) { n = def; }
            return n;
        }
    }
}
