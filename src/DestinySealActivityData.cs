using System.Collections;

/// <summary>
/// Destiny seal event window and the reward group it uses, decoded from the event-state reply and
/// from the open/reopen pushes. Initialized tells whether data of this session was decoded.
/// </summary>
public class DestinySealActivityData : ActivityBaseData
{
    public long GroupID;
    public bool Initialized;

    public override void Decode(Hashtable source)
    {
        if (source == null)
            return;
        base.Decode(source);
        DB.DatabaseTools.UpdateData(source, "group_id", ref GroupID);
        Initialized = true;
    }

    public override void Clear()
    {
        base.Clear();
        GroupID = 0;
        Initialized = false;
    }
}
