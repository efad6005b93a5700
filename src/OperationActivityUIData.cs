/*
 * Presents the operation event in the activity calendar. The name and icon are fixed, the start
 * and end times come from the wrapped OperationActivityData, the state text is color-coded, and a
 * priority of 6 decides its place in the sorted list. A click records a trace and opens the
 * operation activity popup.
 */
using UI;

public class OperationActivityUIData : ActivityBaseUIData
{
    /// <summary>
    /// Data must be an OperationActivityData; otherwise this cast returns null and StartTime and
    /// EndTime throw.
    /// </summary>
    protected OperationActivityData OperationData { get { return Data as OperationActivityData; } }

    public override ActivityType Type { get { return ActivityType.OperationActivity; } }

    public override string ActivityName { get { return Utils.XLAT("event_celebration_community_event_name"); } }

    public override string IconPath { get { return "Texture/Events/icon_ann_event"; } }

    public override long StartTime { get { return OperationData.StartTime; } }
    public override long EndTime { get { return OperationData.EndTime; } }

    /// <summary>
    /// IsStart is checked before IsFinish; the text is green for an open event and red otherwise,
    /// inside color tags that the [-] tag closes.
    /// </summary>
    public override string ActivityState
    {
        get
        {
            if (IsStart())
                return string.Format("[00e100]{0}[-]", Utils.XLAT("event_opening_name"));
            if (IsFinish())
                return string.Format("[ff0000]{0}[-]", Utils.XLAT("event_already_closed_name"));
            else
                return string.Format("[ff0000]{0}[-]", Utils.XLAT("event_not_open_yet_name"));
        }
    }

    /// <summary>
    /// Higher than a lower-priority activity, so it sorts after it in the calendar.
    /// </summary>
    public override int Priority { get { return 6; } }

    public override void DisplayActivityDetail()
    {
        OperationTrace.TraceClick(ClickArea.OperationActivity);
        UIManager.inst.OpenPopup("SuperLogin/OperationActivityPopup", null);
    }

    /// <summary>
    /// Records the current server timestamp under the open_operation_activity key as a single step.
    /// </summary>
    private void PushOpenOperationBI()
    {
        BIStep step = new BIStep();
        step.value = NetServerTime.inst.ServerTimestamp.ToString();
        step.key = "open_operation_activity";

        BIDataFormat format = new BIDataFormat();
        format.d_c1 = step;

        string JsonStr = Utils.Object2Json(format);
        NetWorkDetector.Instance.PushBI("open_operation_activity_through_calendar", JsonStr);
    }
}
