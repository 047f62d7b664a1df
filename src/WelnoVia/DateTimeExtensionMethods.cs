/*
 * Formats DateTime values in one of the Enumerator.EDateFormat layouts and trims them to whole
 * seconds for database storage. ToString is a single switch: the fixed-pattern branches such as
 * yyyyMMdd keep their layout in every culture, while the ToShortDateString and ToLongTimeString
 * branches follow the current culture. The nullable precision overload turns null and
 * DateTime.MinValue into null and otherwise delegates to the non-nullable one.
 */
using System;
using System.Text;

namespace WelnoVia
{
    public static class DateTimeExtensionMethods
    {
        public static string ToString(this DateTime dt, Enumerator.EDateFormat df)
        {
            string dateTimeFormatted;
            // GeneralDate, ShortDateShortTime and any unlisted value all produce the same text:
            // short date, a space, then short time.
            switch (df)
            {
                case Enumerator.EDateFormat.GeneralDate:
                    dateTimeFormatted = dt.ToShortDateString() + " " + dt.ToShortTimeString();
                    break;
                case Enumerator.EDateFormat.IsoDate:
                    dateTimeFormatted = dt.ToString("yyyyMMdd");
                    break;
                case Enumerator.EDateFormat.IsoMonthYearDate:
                    dateTimeFormatted = dt.ToString("yyyyMM");
                    break;
                case Enumerator.EDateFormat.IsoDateTime:
                    dateTimeFormatted = dt.ToString("yyyyMMdd HH:mm:ss");
                    break;
                case Enumerator.EDateFormat.IsoDateTimeFile:
                    dateTimeFormatted = dt.ToString("yyyyMMdd_HHmmss");
                    break;
                case Enumerator.EDateFormat.IsoLongTime:
                    dateTimeFormatted = dt.ToString("HH:mm:ss");
                    break;
                case Enumerator.EDateFormat.IsoShortTime:
                    dateTimeFormatted = dt.ToString("HH:mm");
                    break;
                case Enumerator.EDateFormat.LongDate:
                    dateTimeFormatted = dt.ToLongDateString();
                    break;
                case Enumerator.EDateFormat.LongTime:
                    dateTimeFormatted = dt.ToLongTimeString();
                    break;
                case Enumerator.EDateFormat.MonthNameYearDate:
                    dateTimeFormatted = dt.ToString("MMMM yyyy");
                    // Upper-cases only the first character, because some cultures write month
                    // names in lowercase; the rest of the formatted text is left as it is.
                    dateTimeFormatted = dateTimeFormatted.Substring(0, 1).ToUpper() + dateTimeFormatted.Substring(1);
                    break;
                case Enumerator.EDateFormat.MonthYearDate:
                    dateTimeFormatted = dt.ToString("MM/yyyy");
                    break;
                case Enumerator.EDateFormat.ShortDate:
                    dateTimeFormatted = dt.ToShortDateString();
                    break;
                case Enumerator.EDateFormat.ShortDateLongTime:
                    dateTimeFormatted = dt.ToShortDateString() + " " + dt.ToLongTimeString();
                    break;
                case Enumerator.EDateFormat.ShortDateShortTime:
                    dateTimeFormatted = dt.ToShortDateString() + " " + dt.ToShortTimeString();
                    break;
                case Enumerator.EDateFormat.ShortTime:
                    dateTimeFormatted = dt.ToShortTimeString();
                    break;
                case Enumerator.EDateFormat.StringTime:
                    // Builds a compact duration from the time of day and ignores the date part.
                    // For example, 01:05:00 gives "1h 5m" and 01:00:30 gives "1h 30s".
                    var sbTime = new System.Text.StringBuilder("");
                    if (dt.Hour != 0)
                        sbTime.AppendFormat("{0}h ", dt.Hour);
                    if (dt.Minute != 0)
                        sbTime.AppendFormat("{0}m ", dt.Minute);
                    // Seconds are written when they are non-zero or when hours and minutes are
                    // both zero, so midnight yields "0s" instead of an empty string.
                    if ((dt.Second != 0) || ((dt.Hour == 0) && (dt.Minute == 0)))
                        sbTime.AppendFormat("{0}s", dt.Second);

                    // TrimEnd drops the trailing space left when the last part written is hours or
                    // minutes.
                    dateTimeFormatted = sbTime.ToString().TrimEnd();
                    break;
                default:
                    dateTimeFormatted = dt.ToShortDateString() + " " + dt.ToShortTimeString();
                    break;
            }
            return dateTimeFormatted;
        }

        public static DateTime AsCompatibleWithSQLDatetimePrecision(this DateTime datetime)
        {
            // Rebuilding from components drops milliseconds and sub-second ticks, so 10:15:30.750
            // becomes 10:15:30. The result's Kind is Unspecified whatever the input's Kind.
            return new DateTime(datetime.Year, datetime.Month, datetime.Day, datetime.Hour, datetime.Minute, datetime.Second);
        }

        public static DateTime? AsCompatibleWithSQLDatetimePrecision(this DateTime? datetime)
        {
            if (!datetime.HasValue)
            {
                return null;
            }
            
            // MinValue is treated like a missing value, so callers get null rather than the
            // minimum date.
            if (datetime.Value == DateTime.MinValue)
            {
                return null;
            }

            return datetime.Value.AsCompatibleWithSQLDatetimePrecision();
        }
    }
}
