/*
 * Describes the cross-kingdom tournament to the event lists. Its type, key, texts, icon and
 * priority are fixed; its times and open state are read from its activity data. Every data-based
 * member copes with missing data by returning zero, false or an empty string. Opening the detail
 * first reloads the tournament data through its payload, and only then picks a dialog, so the
 * choice is made on the reloaded state.
 */
using UI;

/// <summary>
/// Event-centre and calendar entry of the cross-kingdom alliance tournament. During registration
/// it opens the sign-up dialog, afterwards the tournament dialog, each after reloading its data.
/// </summary>
public class PeakednessBattleUIData : ActivityBaseUIData
{
    /// <summary>
    /// Null when Data is missing or is not tournament data; the members below check for that.
    /// </summary>
    protected PeakednessBattleActivityData BattleData
    {
        get { return Data as PeakednessBattleActivityData; }
    }

    public override ActivityType Type
    {
        get { return ActivityType.PeakednessBattle; }
    }

    public override string EventKey
    {
        get { return "peakedness_battle"; }
    }

    public override string ActivityName
    {
        get { return Utils.XLAT("event_kingdom_conquest_name"); }
    }

    public override string ActivityDesc
    {
        get { return Utils.XLAT("event_kingdom_conquest_description"); }
    }

    public override string IconPath
    {
        get { return "Texture/Events/icon_kingdom_conquest"; }
    }

    public override long StartTime
    {
        get { return BattleData != null ? BattleData.StartTime : 0; }
    }

    public override long EndTime
    {
        get { return BattleData != null ? BattleData.EndTime : 0; }
    }

    public override bool IsStart()
    {
        return BattleData != null && BattleData.IsOpend;
    }

    public override int Priority
    {
        get { return 1; }
    }

    public string GetTimeDescription()
    {
        return BattleData != null ? BattleData.StatusDescription : string.Empty;
    }

    public override void DisplayActivityDetail()
    {
        // The dialog is chosen inside the load callback and from
        // ActivityManager.Intance.PeakednessBattle, not from BattleData, so it reflects the
        // reloaded state.
        PeakednessBattlePayload.Instance.LoadInformation(() =>
        {
            PeakednessBattleActivityData data = ActivityManager.Intance.PeakednessBattle;
            // Both Register and UnOpend lead to the sign-up dialog; every other state leads to the
            // main tournament dialog.
            if (data.CurrentState == PeakednessBattleActivityData.State.Register || data.CurrentState == PeakednessBattleActivityData.State.UnOpend)
                UIManager.inst.OpenDlg("PeakednessBattle/PeakednessBattleSignUpDlg", null, true, true, true);
            else
                UIManager.inst.OpenDlg("PeakednessBattle/PeakednessMainDlg", null, true, true, true);
        });
    }

    /// <summary>
    /// From the calendar: the tournament's dialogs while it runs, its story popup otherwise.
    /// </summary>
    public void DisplayCalendarAcitivityDetail()
    {
        // This is the same open check as IsStart. When it fails, the introduction popup is shown
        // without loading anything.
        if (BattleData != null && BattleData.IsOpend)
            DisplayActivityDetail();
        else
            PeakednessBattlePayload.Instance.ShowPlogIntroductionPopup();
    }
}
