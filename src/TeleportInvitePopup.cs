/*
 * Shows a player teleport invite mail with the sender's icon and body text. It offers a reply that
 * opens mail compose addressed to the sender, and a teleport button. The teleport first refuses
 * pit-world kingdoms. It then applies the same leader-kingdom check as the system invite before
 * closing the UI and starting an alliance or advance invite teleport. OnShow deserializes the
 * hashtable's "data" entry into TIData before Init.
 */
using UnityEngine;
using System.Collections;
using Pathfinding.Serialization.JsonFx;
using UI;
using DB;

public class TeleportInvitePopup : BaseReportPopup {
    //=========================================
    //contents
    public Icon ai;
    public UILabel content;

    // Basic information 
    public class TIData
    {
        public int k, x ,y;
        public int portrait;
        public string icon;
        public int lord_title;
        public string name;
    }

    private TIData tid;


    private void Init()
    {
        ai.FeedData(new IconData(DB.UserData.GetPortraitIconPath(tid.portrait),
            tid.icon, tid.lord_title, tid.name));
        content.text = param.mail.GetBodyString();
    }


    /// <summary>
    /// Opens the compose dialog with the sender's name as the only recipient, then closes all
    /// popups, including this one.
    /// </summary>
    public void OnMailTo()
    {
        System.Collections.Generic.List<string> recipents = new System.Collections.Generic.List<string>(1);
        recipents.Add(tid.name);
        UIManager.inst.OpenDlg("Mail/MailComposeDlg", new MailComposeDlg.Parameter { recipents = recipents }, true, true, true);
		UIManager.inst.CloseAllPopup();
    }

    /// <summary>
    /// The pit-world check runs before any alliance lookup, so blocked kingdoms never send a
    /// request. After that, a player with no alliance teleports directly. Otherwise the creator's
    /// city must share the player's kingdom K, and a toast appears when it does not.
    /// </summary>
    public void OnTeleportClicked()
    {
		// 暗雷地区禁止传送
		if(MapUtils.IsPitWorld(PlayerData.inst.CityData.Location.K))
		{
			UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.Get("exception_2300150", true), null);
			return;
		}
		// 增加跨服活动场景判断
		DB.AllianceData _data = PlayerData.inst.allianceData;
		if(_data != null)
		{
			Hashtable _ht = new Hashtable();
			_ht["target_uid"] = _data.creatorId;
            // The lambda captures _data and only acts when ret is true. A missing leader city ends
            // it with no message.
            MessageHub.inst.GetPortByAction("Player:loadUserBasicInfo").SendRequest(_ht, (bool ret, object data) => { 
              if(ret){
                var _leaderData = DBManager.inst.DB_City.GetByUid(_data.creatorId);
                if(_leaderData == null) return;
                if(_leaderData.cityLocation.K == PlayerData.inst.playerCityData.cityLocation.K){
                    TakeAction();
                }else{
                    UIManager.inst.toast.Show(Utils.XLAT("toast_excalibur_war_tele_leader_not_in_kingdom"), null, 3, false);
                }
              }
            });
		}else{
			TakeAction();
		}
    }

	private static void TakeAction()
	{
		UIManager.inst.CloseDlg();
		UIManager.inst.CloseAllPopup();

		if(TeleportHighlight.HasAllianceTeleport())
			TeleportManager.Instance.OnInviteTeleport(TeleportMode.ALLIANCE_TELEPORT);
		else
			TeleportManager.Instance.OnInviteTeleport(TeleportMode.ADVANCE_TELEPORT);
	}
    
    //回调处理之类的
    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);
        string _json = Utils.Object2Json(param.hashtable["data"]);
        // Init reads tid, so deserialization must complete first.
        tid = JsonReader.Deserialize<TIData>(_json);
        Init();
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);
    }
}
