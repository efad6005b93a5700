using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// App and device facts the client sends to the server and shows: the app version, the operating
/// system, the device language and the advertising id. On the desktop there is no native layer to
/// ask, so they come from the app settings and the .NET runtime.
/// </summary>
public class NativeManager
{
    private const string DEFAULT_LANGUAGE = "en-US";

    private static NativeManager _inst;

    public static NativeManager inst
    {
        get
        {
            if (_inst == null)
            {
                _inst = new NativeManager();
            }
            return _inst;
        }
    }

    /// <summary>
    /// The first three parts of the app version, e.g. "1.2.3" of "1.2.3.45".
    /// </summary>
    public string AppMajorVersion
    {
        get
        {
            string full = Convert.ToString(AppSetting.AppVersion, CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(full))
            {
                return string.Empty;
            }
            string[] parts = full.Split('.');
            if (parts.Length <= 3)
            {
                return full;
            }
            return string.Join(".", parts, 0, 3);
        }
    }

    /// <summary>
    /// The device language as a culture name such as "en-US".
    /// </summary>
    public string SysLanguage
    {
        get
        {
            string name = CultureInfo.CurrentUICulture.Name;
            return string.IsNullOrEmpty(name) ? DEFAULT_LANGUAGE : name;
        }
    }

    /// <summary>
    /// The Google advertising id; only Android devices have one.
    /// </summary>
    public string GAID
    {
        get { return string.Empty; }
    }

    public string GetOS()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                return "android";
            case RuntimePlatform.IPhonePlayer:
                return "ios";
            default:
                return "pc";
        }
    }

    /// <summary>
    /// Whether the device is an iPhone with the tall notched screen (aspect 2.1 or more).
    /// </summary>
    public bool IsIPHONEX()
    {
        if (Application.platform != RuntimePlatform.IPhonePlayer)
        {
            return false;
        }
        float longSide = Mathf.Max(Screen.width, Screen.height);
        float shortSide = Mathf.Min(Screen.width, Screen.height);
        return shortSide > 0 && longSide / shortSide >= 2.1f;
    }
}
