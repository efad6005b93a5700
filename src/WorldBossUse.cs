/*
 * Starts boss placement from an item. It first refuses in a pit or to a foreigner. Otherwise it
 * closes the dialog and takes the player to their city's location on the PVP map, behind a cloud
 * cover when another mode is active. There it enters placement mode for this item.
 */
using UI;

/// <summary>
/// Using a boss summoner: on the kingdom map the player picks where the boss appears (world boss
/// placement mode; the placement confirm sends "Map:placeFestivalBoss").
/// </summary>
public class WorldBossUse : ItemBaseUse
{
    public WorldBossUse(long id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    public WorldBossUse(string id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    protected override void CustomUse(System.Action<bool, object> resultHandler)
    {
        // This refusal, like the foreigner one below, returns without calling resultHandler.
        if (PlayerData.inst.IsInPit || MapUtils.IsPitWorld(PlayerData.inst.CityData.Location.K))
        {
            UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.Get("exception_2300150", true), null, 3f);
            return;
        }
        if (PlayerData.inst.userData.IsForeigner)
        {
            UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.Get("toast_foreigner_cannot_use_item", true), null, 3f);
            return;
        }

        // Captured here because placement may run later, from the cloud callback.
        long itemId = Info.internalId;
        Coordinate location = PlayerData.inst.CityData.Location;
        System.Action enterPlacement = () =>
        {
            PVPSystem.Instance.Map.EnterTeleportMode(location, TeleportMode.PLACE_WORLD_BOSS, itemId, true);
        };

        UIManager.inst.CloseDlg();
        if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
        {
            UIManager.inst.Cloud.CoverCloud(() =>
            {
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
                PVPSystem.Instance.Map.GotoLocation(location, false);
                enterPlacement();
            });
        }
        else
        {
            PVPSystem.Instance.Map.GotoLocation(location, false);
            enterPlacement();
        }
        // Success is reported at once, before the cloud callback has switched the mode or
        // placement has begun.
        if (resultHandler != null)
            resultHandler(true, null);
    }
}
