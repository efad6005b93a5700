/// <summary>
/// Mail categories, one tab each in the mail screen (the "category" of a mail record, and of the
/// server's mail list requests).
/// </summary>
public enum MailCategory
{
    Message = 0,
    BattleReport = 1,
    Alliance = 2,
    System = 3,
    Report = 4,
    Favorite = 5,
    Mod = 6,
}
