using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using I2.Loc;

/// <summary>Number, duration and date formatting. Server times are Unix seconds (UTC).</summary>
public static partial class Utils
{
    /// <summary>Groups the integer part of a number text by thousands: "1234567.5" gives "1,234,567.5".</summary>
    public static string FormatThousands(string number)
    {
        if (string.IsNullOrEmpty(number))
            return number;
        int start = number[0] == '-' || number[0] == '+' ? 1 : 0;
        int end = number.IndexOf('.');
        if (end < 0)
            end = number.Length;
        string digits = number.Substring(start, end - start);
        for (int i = 0; i < digits.Length; i++)
            if (!char.IsDigit(digits[i]))
                return number;
        for (int i = digits.Length - 3; i > 0; i -= 3)
            digits = digits.Insert(i, ",");
        return number.Substring(0, start) + digits + number.Substring(end);
    }

    /// <summary>Short form of a count: 950, 1.2K, 3.4M, 5B (one decimal, a trailing ".0" dropped).</summary>
    public static string FormatShortThousands(long value)
    {
        return FormatShortThousandsLong(value);
    }

    public static string FormatShortThousandsLong(long value)
    {
        long abs = Math.Abs(value);
        if (abs < 1000)
            return value.ToString();
        string[] units = { "K", "M", "B", "T" };
        double scaled = value;
        int unit = -1;
        while (Math.Abs(scaled) >= 1000 && unit < units.Length - 1)
        {
            scaled /= 1000;
            unit++;
        }
        // Truncated, not rounded, so 1999 reads 1.9K and never more than it is.
        scaled = Math.Truncate(scaled * 10) / 10;
        return scaled.ToString("0.#", CultureInfo.InvariantCulture) + units[unit];
    }

    /// <summary>The number, rounded to whole, with thousands separators: 1234567 gives "1,234,567".</summary>
    public static string ConvertNumberToNormalString(double value)
    {
        return value.ToString("#,0", CultureInfo.InvariantCulture);
    }

    /// <summary>A number with thousands separators and at most three decimals.</summary>
    public static string ConvertNumberToNormalString3(double value)
    {
        return value.ToString("#,0.###", CultureInfo.InvariantCulture);
    }

    /// <summary>The first number written in a text (a formula such as "x*100" gives 100), or 0.</summary>
    public static double GetNumber(string text)
    {
        Match m = Regex.Match(text ?? string.Empty, @"-?\d+(\.\d+)?");
        return m.Success ? double.Parse(m.Value, CultureInfo.InvariantCulture) : 0;
    }

    public static long FloorToLong(double value)
    {
        return (long)Math.Floor(value);
    }

    public static long CeilToLong(double value)
    {
        return (long)Math.Ceiling(value);
    }

    /// <summary>
    /// A duration as [Nd ][hh:]mm[:ss]. isDay: whole days go in front as "Nd"; isHour: the hours
    /// field shows even when 0 (it always shows when there are hours); isSeconds: the seconds field
    /// shows. Negative durations read as 0.
    /// </summary>
    public static string FormatTime(long seconds, bool isDay = false, bool isHour = true, bool isSeconds = true)
    {
        if (seconds < 0)
            seconds = 0;
        long days = isDay ? seconds / 86400 : 0;
        long rest = seconds - days * 86400;
        long h = rest / 3600, m = rest % 3600 / 60, s = rest % 60;
        string text = days > 0 ? days + "d " : string.Empty;
        if (isHour || h > 0 || days > 0)
            text += h.ToString("00") + ":";
        text += m.ToString("00");
        if (isSeconds)
            text += ":" + s.ToString("00");
        return text;
    }

    public static string FormatTime(long seconds, bool is_with_day)
    {
        return FormatTime(seconds, is_with_day, true, true);
    }

    /// <summary>A countdown as hh:mm:ss, with "Nd " in front from one day on.</summary>
    public static string FormatTime1(long seconds)
    {
        return FormatTime(seconds, true, true, true);
    }

    /// <summary>A duration in units, zero units left out: "1d 2h 5s"; 0 gives "0s".</summary>
    public static string ConvertSecsToString(double seconds)
    {
        long total = (long)Math.Ceiling(Math.Max(0, seconds));
        long d = total / 86400, h = total % 86400 / 3600, m = total % 3600 / 60, s = total % 60;
        List<string> parts = new List<string>();
        if (d > 0) parts.Add(d + "d");
        if (h > 0) parts.Add(h + "h");
        if (m > 0) parts.Add(m + "m");
        if (s > 0 || parts.Count == 0) parts.Add(s + "s");
        return string.Join(" ", parts.ToArray());
    }

    /// <summary>A ceremony cool-down in hours and minutes: "2h", "1h 30m", "45m".</summary>
    public static string FormatCeremonyCDTime(double seconds)
    {
        long total = (long)Math.Max(0, seconds);
        long h = total / 3600, m = total % 3600 / 60;
        if (h > 0 && m > 0)
            return h + "h " + m + "m";
        return h > 0 ? h + "h" : m + "m";
    }

    /// <summary>
    /// How long ago, through the "chat_time_display" text with its d/h/m parts: days and hours only
    /// when not 0, minutes always.
    /// </summary>
    public static string FormatOfflineTime(long seconds)
    {
        if (seconds < 0)
            seconds = 0;
        long d = seconds / 86400, h = seconds % 86400 / 3600, m = seconds % 3600 / 60;
        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("d", d > 0 ? d + XLAT("chat_time_day") : string.Empty);
        para.Add("h", h > 0 ? h + XLAT("chat_time_hour") : string.Empty);
        para.Add("m", m + XLAT("chat_time_min"));
        return ScriptLocalization.GetWithPara("chat_time_display", para, true);
    }

    /// <summary>A mail's time in local time: "2018-01-05 13:04".</summary>
    public static string FormatTimeForMail(long serverTime)
    {
        return ServerTime2DateTime(serverTime).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
    }

    /// <summary>The UTC date with the given separator: FormatTimeYYYYMMDD(t, ".") gives "2018.01.05"; "/" by default.</summary>
    public static string FormatTimeYYYYMMDD(long serverTime, string separator = "/")
    {
        DateTime t = ServerTime2UTCDateTime(serverTime);
        return string.Join(separator, t.Year.ToString("0000"), t.Month.ToString("00"), t.Day.ToString("00"));
    }

    /// <summary>The UTC date and time: "2018-01-05 13:04:05" with separator "-".</summary>
    public static string FormatTimeYYYYMMDDHHMMSS(long serverTime, string separator)
    {
        return FormatTimeYYYYMMDD(serverTime, separator) + " " + ServerTime2UTCDateTime(serverTime).ToString("HH:mm:ss", CultureInfo.InvariantCulture);
    }

    /// <summary>The UTC month, day and time: "01-05 13:04:05" with separator "-".</summary>
    public static string FormatTimeMMDDHHMMSS(long serverTime, string separator)
    {
        DateTime t = ServerTime2UTCDateTime(serverTime);
        return t.Month.ToString("00") + separator + t.Day.ToString("00") + " " + t.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
    }

    public static string FormatTimeMMDDHHMMSS(string serverTime, string separator)
    {
        long t;
        long.TryParse(serverTime, out t);
        return FormatTimeMMDDHHMMSS(t, separator);
    }

    /// <summary>A server time as UTC text: "2018-01-05 13:04 (UTC)".</summary>
    public static string FormatTimeToUTC(long serverTime)
    {
        return ServerTime2UTCDateTime(serverTime).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + " (UTC)";
    }

    public static DateTime ServerTime2UTCDateTime(long serverTime)
    {
        return DateTimeOffset.FromUnixTimeSeconds(serverTime).UtcDateTime;
    }

    /// <summary>A server time in the device's local time.</summary>
    public static DateTime ServerTime2DateTime(long serverTime)
    {
        return DateTimeOffset.FromUnixTimeSeconds(serverTime).LocalDateTime;
    }

    /// <summary>
    /// Server time of a UTC date text as the config tables write it ("2018-1-5 10:00:00", or with
    /// another date separator): 0 when it cannot be read.
    /// </summary>
    public static long DateTime2ServerTime(string dateText, string separator = "-")
    {
        if (string.IsNullOrEmpty(dateText))
            return 0;
        if (separator != "-")
            dateText = dateText.Replace(separator, "-");
        DateTime t;
        if (!DateTime.TryParse(dateText, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out t))
            return 0;
        return new DateTimeOffset(t, TimeSpan.Zero).ToUnixTimeSeconds();
    }

    /// <summary>The device clock as Unix seconds (UTC), unlike NetServerTime's server clock.</summary>
    public static long ClientSideUnixUTCSeconds
    {
        get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
    }

    /// <summary>
    /// Server time of a weekly moment in the current week (weeks start on Monday, UTC): dayOfWeek
    /// 1 to 7 for Monday to Sunday (0 is Sunday as well), time "hh:mm[:ss]". Missing parts count as
    /// Monday and 00:00.
    /// </summary>
    public static long GetSpecificTime(string dayOfWeek, string time)
    {
        int day;
        int.TryParse(dayOfWeek, out day);
        if (day <= 0 || day > 7)
            day = day == 0 && !string.IsNullOrEmpty(dayOfWeek) ? 7 : 1;
        TimeSpan clock;
        if (!TimeSpan.TryParse(time ?? string.Empty, CultureInfo.InvariantCulture, out clock))
            clock = TimeSpan.Zero;
        DateTime now = ServerTime2UTCDateTime(NetServerTime.inst.ServerTimestamp);
        int sinceMonday = ((int)now.DayOfWeek + 6) % 7;
        DateTime moment = now.Date.AddDays(day - 1 - sinceMonday) + clock;
        return new DateTimeOffset(moment, TimeSpan.Zero).ToUnixTimeSeconds();
    }
}
