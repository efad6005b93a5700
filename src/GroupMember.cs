/// <summary>
/// Lets an object join at most one Group. SetGroup leaves the old group before joining the new one,
/// and null only leaves. Send broadcasts while the group still lists this member, and Receive
/// forwards to OnReceived subscribers.
/// </summary>
public delegate void OnGroupMemberReceived(GroupMember sender, object data);

public class GroupMember
{
    private Group m_Group;

    public event OnGroupMemberReceived OnReceived;

    public void SetGroup(Group group)
    {
        if (m_Group != null)
        {
            m_Group.RemoveMember(this);
        }

        m_Group = group;

        if (m_Group != null)
        {
            m_Group.AddMember(this);
        }
    }

    public void Send(object data)
    {
        if (m_Group != null
            && m_Group.ContainsMember(this))
        {
            m_Group.Broadcast(this, data);
        }
    }

    public void Receive(GroupMember sender, object data)
    {
        if (OnReceived != null)
        {
            OnReceived(sender, data);
        }
    }
}
