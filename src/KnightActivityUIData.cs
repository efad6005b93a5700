/*
 * Describes the fallen knight entry and reads its start and end times from the activity data cast
 * to KnightActivityData. With no such data, both times read 0 and the event counts as finished.
 */
using UI;

/// <summary>
/// Event-centre entry of the fallen knight event; its detail is the event's reward dialog.
/// </summary>
public class KnightActivityUIData : ActivityBaseUIData
{
    protected ActivityManager.KnightActivityData KnightData
    {
        // The as cast gives null when Data is missing or of another type, and every getter below
        // checks for that.
        get { return Data as ActivityManager.KnightActivityData; }
    }

    public override ActivityType Type
    {
        get { return ActivityType.Knight; }
    }

    public override string EventKey
    {
        get { return "knight"; }
    }

    public override string ActivityName
    {
        get { return Utils.XLAT("event_fallen_knight_name"); }
    }

    public override string ActivityDesc
    {
        get { return Utils.XLAT("event_fallen_knight_description"); }
    }

    public override string IconPath
    {
        get { return "Texture/Events/icon_fallen_knight"; }
    }

    public override long StartTime
    {
        get { return KnightData != null ? KnightData.startTime : 0; }
    }

    public override long EndTime
    {
        get { return KnightData != null ? KnightData.endTime : 0; }
    }

    public override bool IsFinish()
    {
        // The event is finished when there is no knight data, when the data says the activity is
        // not included, or when server time has reached endTime. For example, with endTime 1000 it
        // is already finished at timestamp 1000.
        return KnightData == null || (!KnightData.isContainActivity) || NetServerTime.inst.ServerTimestamp >= KnightData.endTime;
    }

    public override void DisplayActivityDetail()
    {
        UIManager.inst.OpenDlg("Activity/ActivityFallenKnightRewardDlg", null, true, true, true);
    }
}
