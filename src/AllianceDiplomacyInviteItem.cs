/*
 * Displays one diplomacy invite row. SetDetails fills the labels, stores the alliance id and the
 * callback, and shows Accept and Deny only for received invites viewed by a Highlord. Accept, Deny
 * and Revoke each first open their own AllianceDiplomacyInvitePopup. The popup's Yes button closes
 * all popups and passes the stored id and action to the callback, while its No button only closes
 * them. OnInfo requests the alliance's details and opens the join dialog, in view-only mode when
 * the player already has an alliance.
 */
using UnityEngine;
using System.Collections;
using DB;
using UI;

public class AllianceDiplomacyInviteItem : MonoBehaviour
{
	public UISprite mAllianceIcon;
	public UILabel  mAllianceName;
	public UILabel  mAllianceMemeberCount;
	public UILabel  mAllianceGiftLevel;
	public UILabel  mAlliancePower;
	public UISprite mRelationIcon;

	public GameObject mAcceptBtn;
	public GameObject mDenyBtn;

	public AllianceDiplomacyInvitePopup mAcceptInvitePopup;
	public AllianceDiplomacyInvitePopup mDenyInvitePopup;
	public AllianceDiplomacyInvitePopup mRevokeInvitePopup;

	/// <summary>
	/// Stays -1 until SetDetails runs; the action callbacks and OnInfo send whatever value is
	/// stored here.
	/// </summary>
	private long _allianceID = -1;

	public enum DiplomacyInviteAction
	{
		ACCEPT,
		DENY,
		MAKE_ENEMY,
		REVOKE,
	}

	private System.Action<long, DiplomacyInviteAction> onActionSelected = null;

	public void SetDetails(bool bSent, long ID, string iconName, string allianceName, string allianceTag, string memberCount, string maxMemberCount, string giftLevel, string power, string level, float levelPercent, string diplomacy, System.Action<long, DiplomacyInviteAction> onActionSelected)
	{
		_allianceID = ID;

		mAllianceIcon.spriteName = iconName;
		// For example, tag "ABC" and name "North" display as "(ABC) North".
		mAllianceName.text		 = string.Format("({0}) {1}", allianceTag, allianceName);
		mAllianceMemeberCount.text = Utils.XLAT("MEMBERS") + ": " + memberCount;
		mAllianceGiftLevel.text	= Utils.XLAT("GIFT LEVEL") + ": " + giftLevel;
		mAlliancePower.text		= power;
		mRelationIcon.spriteName = diplomacy;

		if (bSent)
		{
			mAcceptBtn.SetActive(false);
			mDenyBtn.SetActive(false);
		}
		else
		{
			mAcceptBtn.SetActive(true);
			mDenyBtn.SetActive(true);
		}

		this.onActionSelected = onActionSelected;

		var allianceData = DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);
		var member       = allianceData.members.Get(PlayerData.inst.uid);

		// This check runs after the bSent choice and overrides it, so non-Highlords never see
		// Accept or Deny. It requires the player's alliance and member record to be loaded.
		if (member.title != AllianceTitle.Highlord)
		{
			mAcceptBtn.SetActive(false);
			mDenyBtn.SetActive(false);
		}
	}

	public void OnAskAccept()
	{
		// The popup reuses the icon and formatted name already shown on this row; its second No
		// button gets no action.
		mAcceptInvitePopup.SetDetails(mAllianceIcon.spriteName, mAllianceName.text, OnAcceptBtnPressed, CancelPopup, null);
		mAcceptInvitePopup.gameObject.SetActive(true);
	}

	public void OnAskDeny()
	{
		mDenyInvitePopup.SetDetails(mAllianceIcon.spriteName, mAllianceName.text, OnDenyBtnPressed, CancelPopup, null);
		mDenyInvitePopup.gameObject.SetActive(true);
	}

	public void OnAskDenyEnemy()
	{
	}

	public void OnAskRevoke()
	{
		mRevokeInvitePopup.SetDetails(mAllianceIcon.spriteName, mAllianceName.text, OnRevokeBtnPressed, CancelPopup, null);
		mRevokeInvitePopup.gameObject.SetActive(true);
	}

	public void OnMsgLeader()
	{
	}

	public void OnInfo()
	{
		Hashtable param = new Hashtable();
		param["alliance_id"] = _allianceID;

		// If the request fails, no dialog opens.
		MessageHub.inst.GetPortByAction("Alliance:getAllianceDetailInfo").SendRequest(param, (bool ret, object data) => {
			if (ret == true)
			{
				AllianceJoinAndApplyDialog.Parameter dlgParam = new AllianceJoinAndApplyDialog.Parameter();
				dlgParam.allianceData = DBManager.inst.DB_Alliance.Get(_allianceID);

				dlgParam.justView = PlayerData.inst.allianceId > 0;

				UIManager.inst.OpenDlg("Alliance/AllianceJoinAndApplyDialog", dlgParam, true, true, true);
			}
		}, true);
	}

	public void OnAcceptBtnPressed()
	{
		// Closes all popups before invoking the callback, so no popup stays open if the callback's
		// work rebuilds the list.
		CancelPopup();
		if (onActionSelected != null)
			onActionSelected(_allianceID, DiplomacyInviteAction.ACCEPT);
	}

	public void OnDenyBtnPressed()
	{
		CancelPopup();
		if (onActionSelected != null)
			onActionSelected(_allianceID, DiplomacyInviteAction.DENY);
	}

	public void OnRevokeBtnPressed()
	{
		CancelPopup();
		if (onActionSelected != null)
			onActionSelected(_allianceID, DiplomacyInviteAction.REVOKE);
	}

	public void CancelPopup()
	{
		mAcceptInvitePopup.gameObject.SetActive(false);
		mDenyInvitePopup.gameObject.SetActive(false);
		mRevokeInvitePopup.gameObject.SetActive(false);
	}
}
