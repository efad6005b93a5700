/*
 * Keeps a list of members without duplicates and passes each broadcast to every member in the
 * order they were added, including the sender.
 */
using System;
using System.Collections.Generic;

public class Group
{
    private List<GroupMember> m_GroupMembers = new List<GroupMember>();

    public void Broadcast(GroupMember sender, object data)
    {
        // The count is read once before the loop, so members added during a broadcast are not
        // reached.
        for (int i = 0, iLen = m_GroupMembers.Count; i < iLen; ++i)
        {
            GroupMember member = m_GroupMembers[i];
            member.Receive(sender, data);
        }
    }

    public bool ContainsMember(GroupMember member)
    {
        return m_GroupMembers.Contains(member);
    }

    public void AddMember(GroupMember member)
    {
        if (!ContainsMember(member))
        {
            m_GroupMembers.Add(member);
        }
    }

    public void RemoveMember(GroupMember member)
    {
        m_GroupMembers.Remove(member);
    }

    public void ClearMembers()
    {
        m_GroupMembers.Clear();
    }
}
