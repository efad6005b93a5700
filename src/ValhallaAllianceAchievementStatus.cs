/// <summary>
/// "status" of an alliance achievement row.
/// </summary>
public enum ValhallaAllianceAchievementStatus
{
    UNFINISHED = 0,
    FINISHED_UNTAKE = 1,
    FINISHED_TAKEN = 2,
}
