/// <summary>Relation of a contact to the player ("status" of a contact record).</summary>
public enum ContactStatus
{
    ForbidStatus_Friend = 0,
    /// <summary>Asked to be the player's contact; waiting for an answer.</summary>
    ForbidStatus_SendToMe = 1,
    /// <summary>Blocked by the player.</summary>
    ForbidStatus_Blocked = 2,
    /// <summary>Has blocked the player.</summary>
    ForbidStatus_Blocker = 3,
}
