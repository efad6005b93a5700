/*
 * Event-centre entry of the alliance boss. It takes no times from an event config: the start is
 * the summoned boss's CTime, the end is the portal's end time, and started and finished both
 * follow only whether the portal exists.
 */
using DB;
using UI;

/// <summary>
/// Event-centre entry of the alliance boss (portal). It has no event data of its own: its times
/// come from the alliance portal and the summoned boss.
/// </summary>
public class AllianceBossActivityUIData : ActivityBaseUIData
{
    public override ActivityType Type
    {
        get { return ActivityType.AllianceBoss; }
    }

    public override string EventKey
    {
        get { return "alliance_boss"; }
    }

    public override string ActivityName
    {
        get { return Utils.XLAT("alliance_portal_name"); }
    }

    public override string ActivityDesc
    {
        get { return Utils.XLAT("alliance_portal_description"); }
    }

    public override string IconPath
    {
        get { return "Texture/AllianceBoss/alliance_boss"; }
    }

    public override long StartTime
    {
        get
        {
            // Without boss data the start time is 0.
            AllianceBossData boss = DBManager.inst.DB_AllianceBoss.GetAllianceBossData();
            return boss != null ? boss.CTime : 0;
        }
    }

    public override long EndTime
    {
        get { return ActivityManager.Intance.PortalEndTime; }
    }

    public override bool IsStart()
    {
        // IsStart and IsFinish are exact opposites, so the entry is always one or the other.
        return ActivityManager.Intance.isPortalExist;
    }

    public override bool IsFinish()
    {
        return !ActivityManager.Intance.isPortalExist;
    }

    public override long GetRemainTime()
    {
        // Example: end 1000 and server time 900 give 100. Any time at or after the end gives 0
        // instead of a negative value.
        long remain = EndTime - NetServerTime.inst.ServerTimestamp;
        return remain > 0 ? remain : 0;
    }

    public override void DisplayActivityDetail()
    {
        // The boss details dialog is opened with no parameter.
        UIManager.inst.OpenDlg("Alliance/AllianceBossDetailsDlg", null, true, true, true);
    }
}
