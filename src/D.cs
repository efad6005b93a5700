using UnityEngine;

/// <summary>
/// The game's one logger. D.error/D.warn are called directly; Logger and the Logger aliases
/// (DP.Logger, ValterenQuery.Logger, see Logger.cs) derive from it.
/// Level: 0 silent, 1 errors, 2 and warnings, 3 and more, logs. Filter: when set, only logs whose
/// channel or text contains it are shown (errors and warnings always are).
/// </summary>
public class D
{
    public static int Level = 4;
    public static string Filter;

    public static void error(string format, params object[] args)
    {
        if (Level >= 1)
            Debug.LogError(Format(format, args));
    }

    public static void warn(string format, params object[] args)
    {
        if (Level >= 2)
            Debug.LogWarning(Format(format, args));
    }

    public static void Error(string format, params object[] args)
    {
        error(format, args);
    }

    public static void Log(string format, params object[] args)
    {
        LogChannel(null, format, args);
    }

    public static void Log(Color color, string format, params object[] args)
    {
        LogChannel(null, string.Format("<color=#{0:X2}{1:X2}{2:X2}>{3}</color>",
            (int)(color.r * 255), (int)(color.g * 255), (int)(color.b * 255), Format(format, args)));
    }

    public static void LogChannel(string channel, string format, params object[] args)
    {
        string text = Format(format, args);
        if (channel != null)
            text = "[" + channel + "] " + text;
        if (Level >= 3 && (string.IsNullOrEmpty(Filter) || text.Contains(Filter)))
            Debug.Log(text);
    }

    public static void WarnChannel(string channel, string format, params object[] args)
    {
        warn("[" + channel + "] " + Format(format, args));
    }

    static string Format(string format, object[] args)
    {
        if (format == null)
            return "null";
        return args == null || args.Length == 0 ? format : string.Format(format, args);
    }
}
