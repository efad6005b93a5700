/// <summary>
/// Period of the alliance celebration leaderboard, sent to the server as its number: 1 this week,
/// 2 all time.
/// </summary>
public enum RankType
{
    Week = 1,
    WEEK = Week,
    History = 2,
}
