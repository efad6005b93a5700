/*
 * Adapts AllianceWarActivityData for the event centre. Start, finish and remaining time are read
 * from the war data, and missing war data counts as not started, finished, with -1 seconds left.
 * GetLocDescription maps each war phase to a text key. DisplayActivityDetail fetches the event
 * info again and decodes it into ActivityManager's shared alliance war object. It opens the war
 * dialog with that object only when the request succeeded.
 */
using System.Collections;
using UI;

/// <summary>
/// Event-centre entry of the alliance war; its state line follows the war's phase and its detail
/// is the alliance war dialog, opened with fresh data.
/// </summary>
public class AllianceWarActivityUIData : ActivityBaseUIData
{
    public AllianceWarActivityData AllianceWarData
    {
        // Null when Data is unset or of another type, which every member below checks for.
        get { return Data as AllianceWarActivityData; }
    }

    public override ActivityType Type
    {
        get { return ActivityType.AlianceWar; }
    }

    public override string EventKey
    {
        get { return "alliance_war"; }
    }

    public override string ActivityName
    {
        get { return Utils.XLAT("alliance_warfare_name"); }
    }

    public override string ActivityDesc
    {
        get { return Utils.XLAT("alliance_warfare_description"); }
    }

    public override string IconPath
    {
        get { return "Texture/Events/icon_alliance_war"; }
    }

    public override bool IsStart()
    {
        return AllianceWarData != null && AllianceWarData.IsStart();
    }

    public override bool IsFinish()
    {
        // Finished only in the Closed phase; RegisterFail and Completed still count as running.
        return AllianceWarData == null || AllianceWarData.GetAllianceWarState() == AllianceWarActivityData.AllianceWarState.Closed;
    }

    public override long GetRemainTime()
    {
        return AllianceWarData != null ? AllianceWarData.RemainTime : -1;
    }

    /// <summary>
    /// Text key of the phase line; "{0}" receives the phase's remaining time.
    /// </summary>
    public string GetLocDescription()
    {
        if (AllianceWarData == null)
            return "alliance_warfare_name";
        switch (AllianceWarData.GetAllianceWarState())
        {
            case AllianceWarActivityData.AllianceWarState.NotOpen:
                return "alliance_warfare_start_status";
            case AllianceWarActivityData.AllianceWarState.Registering:
                return "alliance_warfare_enrollment_status";
            case AllianceWarActivityData.AllianceWarState.RegisterFail:
                return "alliance_warfare_enrollment_failed_status";
            case AllianceWarActivityData.AllianceWarState.Matching:
                return "alliance_warfare_matching_status";
            case AllianceWarActivityData.AllianceWarState.Preparing:
                return "alliance_warfare_prepare_status";
            case AllianceWarActivityData.AllianceWarState.Opened:
                return "alliance_warfare_fighting_status";
            case AllianceWarActivityData.AllianceWarState.Completed:
                return "alliance_warfare_finished_status";
            // Reached for the Closed phase.
            default:
                return "event_already_closed_name";
        }
    }

    public override void DisplayActivityDetail()
    {
        MessageHub.inst.GetPortByAction("AC:getActivityInfo").SendRequest(null, (ret, data) =>
        {
            if (!ret)
                return;
            AllianceWarActivityData war = ActivityManager.Intance.allianceWar;
            // Decoding into the shared object also changes what other readers of allianceWar see;
            // a reply that is not a table leaves it untouched, since Decode returns on null.
            war.Decode(data as Hashtable);
            AllianceWarMainDlg.Parameter param = new AllianceWarMainDlg.Parameter();
            param.allianceWarData = war;
            UIManager.inst.OpenDlg("Alliance/AllianceWarMainDlg", param, true, true, true);
        }, true);
    }
}
