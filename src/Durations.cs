using System;
using System.Globalization;

namespace ClockDaddyPlus
{
    internal static class Durations
    {
        /// <summary>
        /// Reads a duration the way people actually write them: a bare number of
        /// minutes, "mm:ss", or "hh:mm:ss".  Falls back rather than failing, so a
        /// typo in the config leaves the timer at the fallback length instead of
        /// silently turning it into a zero-second alarm.
        /// </summary>
        public static TimeSpan Parse(string text, TimeSpan fallback)
        {
            // Null, empty or whitespace gives the fallback.
            if (string.IsNullOrWhiteSpace(text)) return fallback;

            string[] parts = text.Trim().Split(':');
            try
            {
                TimeSpan result;
                switch (parts.Length)
                {
                    case 1:
                        // A bare number is minutes, with a dot as decimals in every locale. For
                        // example, "1.5" is 90 s.
                        result = TimeSpan.FromMinutes(double.Parse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture));
                        break;
                    case 2:
                        // Minutes may pass 59. For example, "90:00" becomes 1:30:00.
                        result = new TimeSpan(0, int.Parse(parts[0], CultureInfo.InvariantCulture),
                            int.Parse(parts[1], CultureInfo.InvariantCulture));
                        break;
                    case 3:
                        result = new TimeSpan(int.Parse(parts[0], CultureInfo.InvariantCulture),
                            int.Parse(parts[1], CultureInfo.InvariantCulture),
                            int.Parse(parts[2], CultureInfo.InvariantCulture));
                        break;
                    default:
                        return fallback;
                }
                // Zero or negative results, such as "0" or "-3", give the fallback.
                return result > TimeSpan.Zero ? result : fallback;
            }
            catch (FormatException) { return fallback; }
            catch (OverflowException) { return fallback; }
        }

        /// <summary>
        /// "h:mm:ss" while it is an hour or more away, "m:ss" once it is not.
        /// Seconds are rounded up, so the display only reaches 0:00 when the time
        /// has run out.
        /// </summary>
        public static string Format(TimeSpan t)
        {
            if (t < TimeSpan.Zero) t = TimeSpan.Zero;
            // For example, 59.2 s left shows as 1:00, and 0.1 s shows as 0:01.
            int total = (int)Math.Ceiling(t.TotalSeconds);
            // For example, 3725 s gives 1:02:05.
            int h = total / 3600, m = total / 60 % 60, s = total % 60;
            return h > 0 ? string.Format("{0}:{1:00}:{2:00}", h, m, s)
                         : string.Format("{0}:{1:00}", m, s);
        }
    }
}
