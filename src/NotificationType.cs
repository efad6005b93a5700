/// <summary>
/// The kinds of notifications a player can switch on or off in the notification settings.
/// </summary>
public enum NotificationType
{
    EWar = 1,
    ETraining = 2,
    EMail = 3,
    EAlliance = 4,
    EAllianceChat = 5,
    EGve = 6,
    EBlackmarketAuction = 7,
    EWorldAuction = 8,
    ETower = 9,
    EMisc = 10,
}
