using UI;

/// <summary>
/// Event-centre entry of the time-limited personal event; opens its stage detail dialog.
/// </summary>
public class TimeLimtActivityUIData : RoundActivityUIData
{
    public override ActivityType Type
    {
        get { return ActivityType.TimeLimit; }
    }

    public override string EventKey
    {
        get { return "time_limit"; }
    }

    protected override void OpenDetail()
    {
        ActivityDetailDlg.Parameter param = new ActivityDetailDlg.Parameter();
        param.data = RoundData;
        UIManager.inst.OpenDlg("Activity/ActivityDetailDlg", param, true, true, true);
    }
}
