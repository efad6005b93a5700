/// <summary>
/// Status of a quest record (QuestData2.Status): in progress, completed and not yet claimed, claimed.
/// </summary>
public enum QuestStatus
{
    IN_PROGRESS = 0,
    COMPLETED = 1,
    CLAIMED = 2,
}
