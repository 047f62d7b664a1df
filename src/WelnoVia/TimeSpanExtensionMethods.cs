using System;
using System.Text;

namespace WelnoVia
{
    public static class TimeSpanExtensionMethods
    {
        /// <summary>
        /// Compact duration skipping zero hours and minutes: 3605 seconds give "1h 5s". Seconds are
        /// always shown when showAlwaysSeconds is set, else only when non-zero or alone.
        /// </summary>
        public static string ToStringDuration(this TimeSpan ts, bool showAlwaysSeconds = true)
        {
            var sbTime = new StringBuilder("");
            int hours = (int)ts.TotalHours;
            if (hours != 0)
                sbTime.AppendFormat("{0}h ", hours);
            if (ts.Minutes != 0)
                sbTime.AppendFormat("{0}m ", ts.Minutes);
            if (showAlwaysSeconds || (ts.Seconds != 0) || ((hours == 0) && (ts.Minutes == 0)))
                sbTime.AppendFormat("{0}s", ts.Seconds);
            return sbTime.ToString().TrimEnd();
        }
    }
}
