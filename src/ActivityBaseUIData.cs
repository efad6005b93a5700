using System;
using System.Collections.Generic;
using I2.Loc;
using UI;

/// <summary>
/// What the event centre, its banner and the event calendar show for one event: name, icon, state
/// and time texts, stars and "new" mark, and the screen its entry opens. Data holds the event's
/// data object (mostly an ActivityBaseData) and each event kind derives its own class.
/// </summary>
public abstract class ActivityBaseUIData
{
    public enum ActivityType
    {
        None,
        TimeLimit,
        AllianceActivity,
        AllianceBoss,
        AlianceWar,
        Festival,
        Knight,
        Personal,
        WorldBoss,
        DKArena,
        Pit,
        KingdomWar,
        PeakednessBattle,
        InRelocation,
        OutRelocation,
        DestinySeal,
        KingsBattle,
        OperationActivity,
    }

    /// <summary>
    /// One value of a tracking event ("key" and "value").
    /// </summary>
    public class BIStep
    {
        public string value;
        public string key = string.Empty;
    }

    /// <summary>
    /// Body of a tracking event sent with NetWorkDetector.PushBI.
    /// </summary>
    public class BIDataFormat
    {
        public BIStep d_c1;
        public BIStep d_c2;
        public BIStep d_c3;
    }

    const string RED_POINT_KEY = "ACTIVITY_SEEN_{0}_{1}";

    public object Data;

    protected ActivityBaseData BaseData
    {
        get { return Data as ActivityBaseData; }
    }

    public virtual ActivityType Type
    {
        get { return ActivityType.None; }
    }

    public virtual long ActivityID
    {
        get { return BaseData != null ? BaseData.ActivityId : 0; }
    }

    /// <summary>
    /// Key of the event in the priority table (its sort slot and its stars).
    /// </summary>
    public virtual string EventKey
    {
        get { return Type.ToString(); }
    }

    public virtual string ActivityName
    {
        get { return string.Empty; }
    }

    public virtual string ActivityDesc
    {
        get { return string.Empty; }
    }

    public virtual string IconPath
    {
        get { return "Texture/Events/icon_event_default"; }
    }

    public virtual string ADIconPath
    {
        get { return IconPath; }
    }

    public virtual long StartTime
    {
        get { return BaseData != null ? BaseData.StartTime : 0; }
    }

    public virtual long EndTime
    {
        get { return BaseData != null ? BaseData.EndTime : 0; }
    }

    /// <summary>
    /// Order in the event calendar (ascending).
    /// </summary>
    public virtual int Priority
    {
        get { return ConfigManager.inst.DB_ActivityPriority.GetPriority(EventKey); }
    }

    /// <summary>
    /// Text key of the countdown line; "{1}" receives the time.
    /// </summary>
    public virtual string TimePre
    {
        get { return IsStart() ? "event_finishes_num" : "event_starts_num"; }
    }

    public virtual bool ShowADTime
    {
        get { return true; }
    }

    public virtual string ActivityState
    {
        get
        {
            if (IsStart())
                return string.Format("[00e100]{0}[-]", Utils.XLAT("event_opening_name"));
            if (IsFinish())
                return string.Format("[ff0000]{0}[-]", Utils.XLAT("event_already_closed_name"));
            return string.Format("[ff0000]{0}[-]", Utils.XLAT("event_not_open_yet_name"));
        }
    }

    public virtual bool IsStart()
    {
        long now = NetServerTime.inst.ServerTimestamp;
        return StartTime <= now && now < EndTime;
    }

    public virtual bool IsFinish()
    {
        return EndTime > 0 && NetServerTime.inst.ServerTimestamp >= EndTime;
    }

    /// <summary>
    /// Seconds to the end while running, to the start before it; 0 or less once over.
    /// </summary>
    public virtual long GetRemainTime()
    {
        long now = NetServerTime.inst.ServerTimestamp;
        if (IsStart())
            return EndTime - now;
        if (now < StartTime)
            return StartTime - now;
        return 0;
    }

    public virtual int GetStar()
    {
        return ConfigManager.inst.DB_ActivityPriority.GetPriorityStart(EventKey);
    }

    protected string RedPointKey
    {
        get { return string.Format(RED_POINT_KEY, EventKey, ActivityID); }
    }

    /// <summary>
    /// "New" while the event runs and its entry was not opened since it started.
    /// </summary>
    public virtual bool HadRedPoint()
    {
        if (!IsStart())
            return false;
        return PlayerPrefsEx.GetIntByUid(RedPointKey, 0) != (int)StartTime;
    }

    public virtual void ClearRedPont()
    {
        PlayerPrefsEx.SetIntByUid(RedPointKey, (int)StartTime);
        PlayerPrefsEx.Save();
    }

    /// <summary>
    /// The event's days as the calendar shows them, e.g. "2024/05/01 ~ 2024/05/07".
    /// </summary>
    public virtual string FormatOpenTimeDisplay()
    {
        return string.Format("{0} ~ {1}", Utils.FormatTimeYYYYMMDD(StartTime, "/"), Utils.FormatTimeYYYYMMDD(EndTime, "/"));
    }

    protected virtual string GetCountdownText()
    {
        long remain = GetRemainTime();
        if (remain <= 0)
            return string.Empty;
        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("1", Utils.FormatTime(remain, true, true, true));
        return ScriptLocalization.GetWithPara(TimePre, para, true);
    }

    /// <summary>
    /// Entry of the event centre's list: icon, name and description; Data is this object.
    /// </summary>
    public virtual IconData GetNormalIconData()
    {
        IconData data = new IconData(IconPath, ActivityName, ActivityDesc);
        data.Data = this;
        return data;
    }

    /// <summary>
    /// Banner of the event centre: the big image with name and description.
    /// </summary>
    public virtual IconData GetADIconData()
    {
        IconData data = new IconData(ADIconPath, ActivityName, ActivityDesc);
        data.Data = this;
        return data;
    }

    /// <summary>
    /// Entry shown by the "not started yet" popup: icon, name and the start countdown.
    /// </summary>
    public virtual IconData GetUnstartIconData()
    {
        IconData data = new IconData(IconPath, ActivityName, GetCountdownText());
        data.Data = this;
        return data;
    }

    public abstract void DisplayActivityDetail();
}
