using UnityEngine;

/// <summary>The application's settings as built: its version.</summary>
public static class AppSetting
{
    /// <summary>The app version ("1.2.3.45"), as the build gives it.</summary>
    public static string AppVersion
    {
        get { return Application.version; }
    }
}
