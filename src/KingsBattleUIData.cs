/*
 * Describes the kings' battle calendar entry with a fixed type, key, localized name, icon and
 * priority 3. Opening it records the click, then picks one of two dialogs depending on whether the
 * event has finished.
 */
using UI;

/// <summary>
/// Calendar entry of the second-anniversary champion contest (kings' battle).
/// </summary>
public class KingsBattleUIData : ActivityBaseUIData
{
    public override ActivityType Type
    {
        get { return ActivityType.KingsBattle; }
    }

    public override string EventKey
    {
        get { return "kings_battle"; }
    }

    public override string ActivityName
    {
        get { return Utils.XLAT("event_2_year_kings_battle_name"); }
    }

    public override string IconPath
    {
        get { return "Texture/Events/icon_kings_battle"; }
    }

    public override int Priority
    {
        get { return 3; }
    }

    public override void DisplayActivityDetail()
    {
        OperationTrace.TraceClick(ClickArea.KingsBattle);
        // IsFinish is inherited from the base class. A finished event opens the over dialog
        // instead of the main one.
        if (IsFinish())
            UIManager.inst.OpenDlg("Anniversary/2ndAnniversaryOverDlg", null, true, true, true);
        else
            UIManager.inst.OpenDlg("Anniversary/2ndAnniversaryMainDlg", null, true, true, true);
    }
}
