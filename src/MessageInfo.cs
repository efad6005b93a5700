using System;

/// <summary>
/// One server reply on its way from RequestManager to MessageHub: the action it answers, the
/// caller's callback, whether it succeeded, the server time (ms) and its "data" and "payload"
/// sections. Taken from MessageHub.PopMsgInfo and returned to that pool once handled.
/// </summary>
public class MessageInfo
{
    public string Action;
    public Action<bool, object> Callback;
    public bool Ret;
    public long TimeStamp;
    public object Data;
    public object Payload;

    public void Reset()
    {
        Action = null;
        Callback = null;
        Ret = false;
        TimeStamp = 0;
        Data = null;
        Payload = null;
    }
}
