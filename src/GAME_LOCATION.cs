/// <summary>
/// Where the player is, for the parts the main HUD shows (PublicHUD.SwitchToPart).
/// </summary>
public enum GAME_LOCATION
{
    CITY,
    WORLD,
    KINGDOM,
    MINI_MAP,
    MERLIN_TOWER_FLOOR,
    MERLIN_TOWER_KINGDOM
}
