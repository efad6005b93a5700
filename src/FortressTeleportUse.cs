/*
 * Handles the fortress teleport item through a chain of guards, each ending in a toast. Use is
 * refused in a pit-world kingdom, without an alliance, and when the alliance fortress is missing
 * or incomplete. After a yes/no confirmation, OnUseAllianceTeleport refuses foreigners and players
 * in the pit, and otherwise hands off to TeleportManager in fortress teleport mode. resultHandler
 * is never invoked.
 */
using DB;
using I2.Loc;
using UI;

public class FortressTeleportUse : ItemBaseUse
{
    public FortressTeleportUse(long id, bool isShopItem = false) : base(id, isShopItem)
    { }

    public FortressTeleportUse(string id, bool isShopItem = false) : base(id, isShopItem)
    { }

    protected override void CustomUse(System.Action<bool, object> resultHandler)
    {
        if (MapUtils.IsPitWorld(PlayerData.inst.CityData.Location.K))
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("exception_2300150", true), null, 3f);
            return;
        }

        if (PlayerData.inst.allianceId <= 0)
        {
            string key = ScriptLocalization.Get("toast_not_join_alliance_use", true);
            UIManager.inst.toast.Show(key, null, 3f);
            return;
        }
      
        string fortBuildingName = "alliance_fortress";
        // The fortress config is found by building name. Its internalId then identifies the
        // player's alliance fortress among alliance fortress records.
        var fortTableInfo = ConfigManager.inst.DB_AllianceBuildings.Get(fortBuildingName);
        AllianceFortressData myFortress = DBManager.inst.DB_AllianceFortress.GetMyFortressDataByBuildingConfigId(fortTableInfo.internalId);
        // Both a missing fortress and one still under construction give the same incomplete toast.
        if(myFortress == null || !myFortress.IsComplete)
        {
            string key = ScriptLocalization.Get("toast_alliance_fortress_incomplete", true);
            UIManager.inst.toast.Show(key, null, 3f);
            return;
        }

        MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
        param.title = ScriptLocalization.Get("alliance_fortress_teleport_uppercase_title", true);
        param.content = ScriptLocalization.Get("alliance_fortress_teleport_confirm_use_description", true);
        param.yes = ScriptLocalization.Get("id_uppercase_yes", true);
        param.no = ScriptLocalization.Get("id_no", true);
        param.yesCallback = OnUseAllianceTeleport;
        param.noCallback = null;
        UIManager.inst.OpenPopup("MessageBoxWith2Buttons", param);
    }

    public static void OnUseAllianceTeleport()
    {
        // Checked when the player confirms, on user data rather than the city-location check in
        // CustomUse.
        if(PlayerData.inst.userData.IsForeigner || PlayerData.inst.IsInPit)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_excalibur_war_fortress_not_in_same_kingdom"), null, 3f);
        }
        else
        {
            TakeAction();
        }
    }

    static void TakeAction()
    {
        TeleportManager.Instance.OnFortressTeleport(TeleportMode.FORTRESS_TELEPORT);
    }
}
