/*
 * Handles the alliance teleport item. Use is refused with a toast when the player's city is in a
 * pit-world kingdom; otherwise a yes/no box asks for confirmation. On yes, OnUseAllianceTeleport
 * looks up where the alliance creator's city is: with alliance data it requests the creator's
 * basic info from the server and then reads that city from DB_City, continuing only if it is in
 * the player's own kingdom. Without alliance data it skips the check and calls TakeAction, which
 * hands off to TeleportManager in alliance teleport mode. The resultHandler passed in is never
 * invoked.
 */
using System.Collections;
using I2.Loc;
using UI;

public class AllianceTeleportUse : ItemBaseUse
{
    public AllianceTeleportUse(long id, bool isShopItem = false) : base(id, isShopItem)
    { }

    public AllianceTeleportUse(string id, bool isShopItem = false) : base(id, isShopItem)
    { }

    protected override void CustomUse(System.Action<bool , object> resultHandler)
    {
        if (MapUtils.IsPitWorld(PlayerData.inst.CityData.Location.K))
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("exception_2300150", true), null, 3f);
            return;
        }

        MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
        param.title = ScriptLocalization.Get("alliance_teleport_uppercase_title", true);
        param.content = ScriptLocalization.Get("alliance_teleport_confirm_use_description", true);
        param.yes = ScriptLocalization.Get("id_uppercase_yes", true);
        param.no = ScriptLocalization.Get("id_no", true);
        // Only the yes button has a handler; the no button just closes the box.
        param.yesCallback = OnUseAllianceTeleport;
        param.noCallback = null;
        UIManager.inst.OpenPopup("MessageBoxWith2Buttons", param);
    }

    public static void OnUseAllianceTeleport()
    {
        DB.AllianceData allianceData = PlayerData.inst.allianceData;
        if (allianceData != null)
        {
            Hashtable postData = new Hashtable();
            postData["target_uid"] = allianceData.creatorId;
            // The callback reads the creator's city from DB_City after the request returns. A
            // failed request or a missing city ends silently, with no toast and no teleport.
            MessageHub.inst.GetPortByAction("Player:loadUserBasicInfo").SendRequest(postData, (bool ret, object data) =>
            {
                if (ret)
                {
                    DB.CityData leader_city = DB.DBManager.inst.DB_City.GetByUid(allianceData.creatorId);
                    if (leader_city == null)
                        return;
                    // Only the kingdom key K is compared, so a leader anywhere in the same kingdom
                    // passes.
                    if (leader_city.cityLocation.K == PlayerData.inst.playerCityData.cityLocation.K)
                    {
                        TakeAction();
                    }
                    else
                    {
                        UIManager.inst.toast.Show(Utils.XLAT("toast_excalibur_war_tele_leader_not_in_kingdom"), null, 3f);
                    }
                }
            }, true);
        }
        else
        {
            TakeAction();
        }
    }

    static void TakeAction()
    {
        TeleportManager.Instance.OnInviteTeleport(TeleportMode.ALLIANCE_TELEPORT);
    }
}
