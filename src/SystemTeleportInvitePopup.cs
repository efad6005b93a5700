/*
 * Shows a system teleport invite from an alliance: its mail body, its symbol, and its
 * "(acronym)name" label. OnShow deserializes the hashtable's "data" entry and fills the UI. The
 * teleport button is enabled only while the player belongs to the inviting alliance, and Update
 * re-checks this every frame. Update also shows the symbol only while this popup is on top. A
 * teleport click checks that the alliance creator's city is in the player's kingdom before closing
 * the UI and starting an invite teleport.
 */
using UnityEngine;
using System.Collections;
using UI;
using DB;

/// <summary>
/// 传送邀请
/// </summary>
public class SystemTeleportInvitePopup : BaseReportPopup
{
    public class SystemTeleportInviteData
    {
        public int symbol_code;
        public string name;
        public string acronym;
        public long alliance_id;
    }

    private SystemTeleportInviteData m_SystemTeleportInviteData;

    //=========================================
    public UILabel m_Content;
    public UILabel m_AllianceName;
    public AllianceSymbol m_AllianceSymbol;
    public UIButton m_TeleportButton;

    /// <summary>
    /// With no alliance it teleports at once. Otherwise it requests the creator's basic info, then
    /// looks up the creator's city by uid. It proceeds only if that city's K matches the player's
    /// own city and shows a toast when it does not. A failed request or a missing city does
    /// nothing.
    /// </summary>
    public void OnTeleportClicked()
    {
		DB.AllianceData _data = PlayerData.inst.allianceData;
		if(_data != null)
		{
			Hashtable _ht = new Hashtable();
			_ht["target_uid"] = _data.creatorId;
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

	/// <summary>
	/// Closes the open dialog and all popups, then starts an alliance teleport if one is available,
	/// or an advance teleport if not.
	/// </summary>
	private static void TakeAction()
	{
		UIManager.inst.CloseDlg();
		UIManager.inst.CloseAllPopup();
		if(TeleportHighlight.HasAllianceTeleport())
			TeleportManager.Instance.OnInviteTeleport(TeleportMode.ALLIANCE_TELEPORT);
		else
			TeleportManager.Instance.OnInviteTeleport(TeleportMode.ADVANCE_TELEPORT);
	}

    private void UpdateUI()
    {
        m_Content.text = maildata.GetBodyString();
        m_AllianceSymbol.SetSymbols(m_SystemTeleportInviteData.symbol_code);
        // Acronym "ABC" and name "Team" give "(ABC)Team".
        m_AllianceName.text = string.Format("({0}){1}", m_SystemTeleportInviteData.acronym, m_SystemTeleportInviteData.name);
        UpdateButton();
    }

    private void UpdateButton()
    {
        // 无法传送 地图传送按钮
        var _allianceid = PlayerData.inst.allianceId;
        // An alliance id of 0 means no alliance, so the button stays disabled unless the player's
        // id is non-zero and equals the invite's alliance_id.
        m_TeleportButton.isEnabled = _allianceid != 0 && _allianceid == m_SystemTeleportInviteData.alliance_id;
    }

    /// <summary>
    /// Runs every frame: the symbol is hidden whenever another popup covers this one, and the
    /// button state follows any change to the player's alliance.
    /// </summary>
    void Update()
    {
        if (UIManager.inst.IsTopPopup(ID))
        {
            m_AllianceSymbol.gameObject.SetActive(true);
        }
        else
        {
            m_AllianceSymbol.gameObject.SetActive(false);
        }
        UpdateButton();
    }


    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);
        string json = Utils.Object2Json(param.hashtable["data"]);
        m_SystemTeleportInviteData = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<SystemTeleportInviteData>(json);
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);
    }
}
