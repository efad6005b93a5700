using UI;

/// <summary>
/// Event-centre entry of the world boss (storm) event; opens the boss detail dialog.
/// </summary>
public class WorldBossActivityUIData : ActivityBaseUIData
{
    public override ActivityType Type
    {
        get { return ActivityType.WorldBoss; }
    }

    public override string EventKey
    {
        get { return "world_boss"; }
    }

    public override string ActivityName
    {
        get { return Utils.XLAT("event_world_boss_name"); }
    }

    public override string ActivityDesc
    {
        get { return Utils.XLAT("event_world_boss_description"); }
    }

    public override string IconPath
    {
        get { return "Texture/Events/icon_world_boss"; }
    }

    /// <summary>
    /// The kingdom's boss is loaded first: the dialog shows it once the server calls it ready.
    /// </summary>
    public override void DisplayActivityDetail()
    {
        WorldBossActivityPayload.Instance.RequestData((ret, data) =>
        {
            UIManager.inst.OpenDlg("Activity/WorldBossActivityDetailsDlg", null, true, true, true);
        });
    }
}
