using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The player's notification settings (one switch per NotificationType, kept per player, on by
/// default) and the local notifications: Start is called when the game goes to the background (or
/// quits) and hands the device one notification for each of the player's running jobs that has a
/// notification row whose kind is switched on, due when the job ends; Stop, when the game comes
/// back, takes them back. OnReviceNotificationData takes the data of the notification the game was
/// opened from and reports it to BI.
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
        foreach (JobHandle job in JobManager.Instance.GetJobDict().Values)
        {
            if (job.IsFinished() || job.UID != PlayerData.inst.uid)
            {
                continue;
            }
            NotificationStaticInfo info = ConfigManager.inst.DB_Notification.GetData(NotificationOf(job.GetJobEvent()));
            if (info != null && IsOpen(info.type))
            {
                LocalNotification.SendNotification((int)job.GetJobID(), job.LeftTime(), info.LocalMessage, info.LocalSoundName);
            }
        }
    }

    public void Stop()
    {
        _started = false;
        LocalNotification.CancelAllNotifications();
    }

    /// <summary>The notification row (NoficationID) told when a job of that kind ends.</summary>
    private static string NotificationOf(JobEvent jobEvent)
    {
        switch (jobEvent)
        {
            case JobEvent.JOB_BUILDING_CONSTRUCTION:
            case JobEvent.JOB_BUILDING_DECONSTRUCTION:
                return NotificationStaticInfo.NoficationID.BUILD_FINISH;
            case JobEvent.JOB_RESEARCH:
                return NotificationStaticInfo.NoficationID.RESEARCH_FINISH;
            case JobEvent.JOB_TRAIN_TROOP:
            case JobEvent.JOB_UPGRADE_TROOPS:
                return NotificationStaticInfo.NoficationID.TRAIN_FINISH;
            case JobEvent.JOB_FORGE:
            case JobEvent.JOB_DK_FORGE:
                return NotificationStaticInfo.NoficationID.FORGE_FINISH;
            case JobEvent.JOB_PVP_RETURNING:
                return NotificationStaticInfo.NoficationID.TROOP_BACK;
        }
        return string.Empty;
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
