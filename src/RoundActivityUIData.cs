using System.Collections.Generic;
using I2.Loc;
using UI;

/// <summary>
/// Event-centre entry of a staged event (RoundActivityData): name, texts and images come from the
/// event's main config row, found through the current stage's sub-activity.
/// </summary>
public abstract class RoundActivityUIData : ActivityBaseUIData
{
    protected RoundActivityData RoundData
    {
        get { return Data as RoundActivityData; }
    }

    protected virtual ActivityMainInfo MainInfo
    {
        get
        {
            RoundActivityData data = RoundData;
            if (data == null || data.CurrentRound == null)
                return null;
            ActivityMainSubInfo sub = ConfigManager.inst.DB_ActivityMainSub.GetData(data.CurrentRound.ActivitySubConfigID);
            if (sub == null)
                return null;
            return ConfigManager.inst.DB_ActivityMain.GetData(sub.ActivityMainID);
        }
    }

    public virtual string GetName()
    {
        ActivityMainInfo info = MainInfo;
        return info != null ? info.LocalName : string.Empty;
    }

    /// <summary>
    /// The description line with the stage number, e.g. "Stage 2/5" and the stage description.
    /// </summary>
    public virtual string GetNormalDesc()
    {
        ActivityMainInfo info = MainInfo;
        string desc = info != null ? info.LocalDesc : string.Empty;
        RoundActivityData data = RoundData;
        if (data != null && data.CurrentRound != null)
        {
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("1", data.CurrentRound.index + "/" + data.TotalRounds);
            desc = ScriptLocalization.GetWithPara("event_stage_num", para, true) + " " + desc;
        }
        return desc;
    }

    public long GetTotalRemainTime()
    {
        RoundActivityData data = RoundData;
        return data != null ? data.TotalRemainTime : 0;
    }

    public override string ActivityName
    {
        get { return GetName(); }
    }

    public override string ActivityDesc
    {
        get { return GetNormalDesc(); }
    }

    public override string IconPath
    {
        get
        {
            ActivityMainInfo info = MainInfo;
            return info != null ? info.IconPath : base.IconPath;
        }
    }

    public override string ADIconPath
    {
        get
        {
            ActivityMainInfo info = MainInfo;
            return info != null ? info.ADImagePath : base.ADIconPath;
        }
    }

    public override long ActivityID
    {
        get
        {
            ActivityMainInfo info = MainInfo;
            if (info != null)
                return info.internalId;
            return base.ActivityID;
        }
    }

    /// <summary>
    /// A running event shows its current stage; one that has not started shows what it will give.
    /// </summary>
    public override void DisplayActivityDetail()
    {
        if (IsStart())
        {
            OpenDetail();
        }
        else if (!IsFinish())
        {
            ActivityNotStartPopup.Parameter param = new ActivityNotStartPopup.Parameter();
            param.baseData = this;
            UIManager.inst.OpenPopup("Activity/ActivityNotStartPopup", param);
        }
    }

    protected abstract void OpenDetail();
}
