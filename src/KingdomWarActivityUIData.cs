/*
 * Supplies the event centre with the kingdom war's key, texts and icon. Opening its detail shows
 * the kingdom war popup with the current activity data.
 */
using UI;

/// <summary>
/// Event-centre entry of the kingdom war; opens the kingdom war popup with its kingdoms.
/// </summary>
public class KingdomWarActivityUIData : ActivityBaseUIData
{
    public override ActivityType Type
    {
        get { return ActivityType.KingdomWar; }
    }

    public override string EventKey
    {
        get { return "kingdom_war"; }
    }

    public override string ActivityName
    {
        get { return Utils.XLAT("event_kingdom_war_name"); }
    }

    public override string ActivityDesc
    {
        get { return Utils.XLAT("event_kingdom_war_description"); }
    }

    public override string IconPath
    {
        get { return "Texture/Events/icon_kingdom_war"; }
    }

    public override void DisplayActivityDetail()
    {
        KingdomWarPopup.Parameter param = new KingdomWarPopup.Parameter();
        // If Data is not a KingdomWarActivityData, the popup receives null data.
        param.data = Data as KingdomWarActivityData;
        UIManager.inst.OpenPopup("Activity/KingdomWarPopup", param);
    }
}
