/*
 * Describes the personal points event to the event lists. Its description is the current round
 * score, and its detail is a how-to popup.
 */
using UI;

/// <summary>
/// Event-centre entry of the personal progression event (PersonalActivityData); its detail lists
/// how the points are earned.
/// </summary>
public class PersonalActivityUIData : ActivityBaseUIData
{
    /// <summary>
    /// Null when Data is missing or is another kind of activity.
    /// </summary>
    protected PersonalActivityData PersonalData
    {
        get { return Data as PersonalActivityData; }
    }

    public override ActivityType Type
    {
        get { return ActivityType.Personal; }
    }

    public override string EventKey
    {
        get { return "personal"; }
    }

    public override string ActivityName
    {
        get { return Utils.XLAT("event_personal_event_name"); }
    }

    public override string ActivityDesc
    {
        get
        {
            PersonalActivityData data = PersonalData;
            if (data == null)
                return string.Empty;
            // For a score of 1500, the text is the XLAT text for event_my_points, a space, then
            // 1500.
            return Utils.XLAT("event_my_points") + " " + data.CurrentRoundScore;
        }
    }

    public override string IconPath
    {
        get { return "Texture/Events/icon_personal_event"; }
    }

    public override void DisplayActivityDetail()
    {
        // Reuses the alliance event requirement popup's parameter type and hands it this event's
        // data, which may be null.
        AllianceActivityRequirementPopup.Parameter param = new AllianceActivityRequirementPopup.Parameter();
        param.data = PersonalData;
        UIManager.inst.OpenPopup("Activity/AllianceEventHowToPopup", param);
    }
}
