/*
 * Event-centre entry of the alliance event. It reaches its main-info row in two lookups through
 * the round's sub-config, and it opens the detail dialog only for players who are in an alliance.
 */
using UI;

/// <summary>
/// Event-centre entry of the alliance event; opens its stage detail dialog for alliance members.
/// </summary>
public class AllianceActivityUIData : RoundActivityUIData
{
    public override ActivityType Type
    {
        get { return ActivityType.AllianceActivity; }
    }

    public override string EventKey
    {
        get { return "alliance_activity"; }
    }

    protected override ActivityMainInfo MainInfo
    {
        get
        {
            // Any missing link returns null: no round data, no current round, no sub row, or no
            // main row.
            RoundActivityData data = RoundData;
            if (data == null || data.CurrentRound == null)
                return null;
            AllianceActivitySubInfo sub = ConfigManager.inst.DB_AllianceActivityMainSub.GetData(data.CurrentRound.ActivitySubConfigID);
            if (sub == null)
                return null;
            return ConfigManager.inst.DB_ActivityMain.GetData(sub.ActivityMainID);
        }
    }

    protected override void OpenDetail()
    {
        // An alliance id of 0 or lower means no alliance, so the player gets a toast instead of
        // the dialog.
        if (PlayerData.inst.allianceId <= 0)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_join_first"));
            return;
        }
        AllianceActivityDetailDlg.Parameter param = new AllianceActivityDetailDlg.Parameter();
        param.data = RoundData;
        UIManager.inst.OpenDlg("Activity/AllianceActivityDetailDlg", param, true, true, true);
    }
}
