using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The player's notification settings (one switch per NotificationType, kept per player, on by
/// default) and whether local notifications are due: Start is called when the game goes to the
/// background and Stop when it comes back. This build carries no phone notification plugin, so
/// nothing is handed to a system service. OnReviceNotificationData takes the data of the
/// notification the game was opened from and reports it to BI.
/// </summary>
public class NotificationManager
{
    private const string SETTING_KEY = "notification_setting_";

    private static NotificationManager _instance;

    private bool _initialized;
    private bool _started;

    public static NotificationManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new NotificationManager();
            }
            return _instance;
        }
    }

    public void Initialize()
    {
        _initialized = true;
        _started = false;
    }

    public bool IsOpen(int type)
    {
        return PlayerPrefsEx.GetIntByUid(SETTING_KEY + type, 1) == 1;
    }

    public void SaveSetting(int type, bool open)
    {
        PlayerPrefsEx.SetIntByUid(SETTING_KEY + type, open ? 1 : 0);
        PlayerPrefsEx.Save();
    }

    public void Start()
    {
        if (!_initialized || _started)
        {
            return;
        }
        _started = true;
        D.Log("[NotificationManager] no notification service on {0}", Application.platform);
    }

    public void Stop()
    {
        _started = false;
    }

    public void OnReviceNotificationData(string json)
    {
        Hashtable data = string.IsNullOrEmpty(json) ? null : Utils.Json2Object(json, true) as Hashtable;
        if (data == null)
        {
            D.warn("[NotificationManager] unreadable notification data: {0}", json);
            return;
        }
        NetWorkDetector.Instance.PushBI("notification_open", Utils.Object2Json(data));
    }
}
