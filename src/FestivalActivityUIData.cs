/*
 * Turns a festival's runtime data into an event-centre entry. The base Data is read as
 * FestivalActivityData, and its activityId looks up the FestivalInfo config that supplies the
 * name, description and images. Without that data the id is 0. Without data or config, the name
 * and description are empty and the icons fall back to the base values.
 */
using UI;

/// <summary>
/// Event-centre entry of one festival; its detail is the festival panel inside the event centre.
/// </summary>
public class FestivalActivityUIData : ActivityBaseUIData
{
    protected ActivityManager.FestivalActivityData FestivalData
    {
        get { return Data as ActivityManager.FestivalActivityData; }
    }

    protected FestivalInfo Info
    {
        // Looked up again on every read. It is null when Data is not festival data or when the id
        // has no config entry.
        get { return FestivalData != null ? ConfigManager.inst.DB_FestivalActives.GetData(FestivalData.activityId) : null; }
    }

    public override ActivityType Type
    {
        get { return ActivityType.Festival; }
    }

    public override string EventKey
    {
        get { return "festival"; }
    }

    public override long ActivityID
    {
        get { return FestivalData != null ? FestivalData.activityId : 0; }
    }

    public override string ActivityName
    {
        get { return Info != null ? Info.Loc_outTitle : string.Empty; }
    }

    public override string ActivityDesc
    {
        get { return Info != null ? Info.Loc_outDescription : string.Empty; }
    }

    public override string IconPath
    {
        get { return Info != null ? Info.outIconPath : base.IconPath; }
    }

    public override string ADIconPath
    {
        get { return Info != null ? Info.outImagePath : base.ADIconPath; }
    }

    public override bool ShowADTime
    {
        get { return false; }
    }

    /// <summary>
    /// The kingdom task's festival opens its own screen; the others their panel in the event centre.
    /// </summary>
    public override void DisplayActivityDetail()
    {
        // A festival with no config also falls through to the event-centre panel.
        if (Info != null && Info.type == "kingdom_task")
        {
            UIManager.inst.OpenDlg("KingdomTask/KingdomTaskDlg", new KingdomTaskDlg.Parameter(), true, true, true);
            return;
        }
        ActivityMainDlg dlg = UIManager.inst.GetDlg<ActivityMainDlg>("Activity/ActivityMainDlg");
        // When no dialog is returned, the tap does nothing.
        if (dlg != null)
            dlg.ShowFestivalEntrance(ActivityID);
    }
}
