/// <summary>
/// Operation event data: IsClosed is true once server time passes EndTime and IsNotOpen before
/// StartTime; at either bound both are false.
/// </summary>
public class OperationActivityData : ActivityBaseData
{
    private const string EVENT_CLOSED = "event_already_closed_name";
    private const string EVENT_NOT_OPEN = "event_not_open_yet_name";
    private const string EVENT_OPENING = "event_opening_name";

    public bool IsClosed()
    {
        return NetServerTime.inst.ServerTimestamp > EndTime;
    }

    public bool IsNotOpen()
    {
        return NetServerTime.inst.ServerTimestamp < StartTime;
    }
}
