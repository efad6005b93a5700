/// <summary>
/// The kinds of notifications a player can switch on or off in the notification settings, numbered
/// as the notification rows' "type" (NotificationStaticInfo.NoficationType).
/// </summary>
public enum NotificationType
{
    EWar = 1,
    ETraining = 2,
    EMail = 3,
    EAlliance = 4,
    EMisc = 5,
    EAllianceChat = 6,
    EGve = 7,
    EBlackmarketAuction = 8,
    EWorldAuction = 10,
    ETower = 11,
}
