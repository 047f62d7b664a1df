/*
 * Formats a count of seconds through the TimeSpan ToStringDuration extension after casting it to
 * int.
 */
using System;

namespace WelnoVia
{
    public static class Int64ExtensionMethods
    {
        public static string ToStringDuration(this long l, bool showAlwaysSeconds = true)
        {
            return new TimeSpan(0, 0, (int)l).ToStringDuration(showAlwaysSeconds);
        }
    }
}
