/*
 * Describes the destiny seal event for the activity list through fixed type, key, localized name,
 * icon and priority values. On selection it logs the click, then opens the main dialog only after
 * the player's info request completes.
 */
using UI;

/// <summary>
/// Calendar entry of the destiny seal card event; opens its main dialog after loading the player's
/// picks.
/// </summary>
public class DestinySealActivityUIData : ActivityBaseUIData
{
    public override ActivityType Type
    {
        get { return ActivityType.DestinySeal; }
    }

    public override string EventKey
    {
        get { return "destiny_seal"; }
    }

    public override string ActivityName
    {
        get { return Utils.XLAT("event_destiny_seal_name"); }
    }

    public override string IconPath
    {
        get { return "Texture/Events/icon_destiny_seal"; }
    }

    public override int Priority
    {
        get { return 2; }
    }

    public override void DisplayActivityDetail()
    {
        OperationTrace.TraceClick(ClickArea.DestinySeal);
        // When ShowDestinySeal returns false, no request is sent and no dialog opens.
        if (!DestinySealManager.Instance.ShowDestinySeal())
            return;
        DestinySealManager.Instance.RequestGetMyInfo(() =>
        {
            UIManager.inst.OpenDlg("Activity/DestinySealMainDialog", null, true, true, true);
        });
    }
}
