/*
 * Context menu for a board entry: OnShow takes the clicked payload, shows the author's name,
 * toggles the action buttons from both players' alliance titles and then sizes the frame to the
 * grid. Each action closes the popup first, then opens a follow-up view or sends a request for the
 * author's uid or name.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using UI;
using DB;
using I2.Loc;


[ExecuteInEditMode]
public class AllianceBoardMenuPopup : UI.Popup
{	
	/// <summary>
	/// Setting this in the inspector triggers one Resize from Update, and ExecuteInEditMode lets
	/// that happen in the editor as well.
	/// </summary>
	public bool m_ResizeNow;

	public UIGrid m_Grid;
	public UISprite m_Frame;
	public UILabel m_PlayerName;
	public UIButton m_Invite;
	public UIButton m_View;
	public UIButton m_Mail;
	public UIButton m_Block;
	public UIButton m_Kick;

	private Parameter m_Parameter;

	public class Parameter : UI.Popup.PopupParameter
	{
		public AllianceBoardPayload payload;
	}

	public override void OnShow(UIControler.UIParameter orgParam)
	{		
		base.OnShow (orgParam);
		m_Parameter = orgParam as Parameter;
		UpdateUI ();
	}

	private void UpdateUI()
	{
		m_PlayerName.text = m_Parameter.payload.name;

		long selfUid = PlayerData.inst.uid;
		long targetUid = m_Parameter.payload.uid;
		// Both titles stay 0 when the player has no alliance data or when a uid is missing from
		// its member list.
		long selfTitle = 0;
		long targetTitle = 0;

		if (PlayerData.inst.allianceData != null)
		{
			AllianceMemberData target = PlayerData.inst.allianceData.members.Get(targetUid);
			if (target != null)
				targetTitle = target.title;

			AllianceMemberData self = PlayerData.inst.allianceData.members.Get(selfUid);
			if (self != null)
				selfTitle = self.title;
		}

		// set status for buttons
		m_Invite.gameObject.SetActive(AllianceUtilities.CanInvite(selfUid, selfTitle, targetUid, targetTitle));
		// Block is always hidden. View and Mail are not changed here, and only Invite and Kick
		// depend on AllianceUtilities.
		m_Block.gameObject.SetActive(false);
		m_Kick.gameObject.SetActive(AllianceUtilities.CanKick(selfUid, selfTitle, targetUid, targetTitle));
		Resize ();
	}

	void Update()
	{
		if (m_ResizeNow)
		{
			m_ResizeNow = false;
			Resize ();
		}
	}

	void Resize()
	{
		m_Grid.Reposition ();

		Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(m_Grid.transform);
		// The grid must be repositioned before it is measured. The frame height is the content
		// height plus 200, so bounds 300 units tall give a frame 500 high.
		m_Frame.height = (int)(bounds.max.y - bounds.min.y + 200);
	}

	public void OnClosePressed()
	{
		UIManager.inst.ClosePopup (ID);
	}

	public void OnInviteAlliance()
	{
		OnClosePressed ();
		AllianceInviteConfirmPopup.Parameter parameter = new AllianceInviteConfirmPopup.Parameter();
		parameter.uid = m_Parameter.payload.uid;
		UIManager.inst.OpenPopup ("Alliance/AllianceInviteConfirmPopup", parameter);
	}

	public void OnViewLord()
	{
		OnClosePressed ();
		UIManager.inst.OpenDlg( "PlayerProfile/PlayerProfileDlgDetail", new PlayerProfileDlgDetail.Parameter(){ uid = m_Parameter.payload.uid }, true, true, true );
	}

	public void OnSendMail()
	{
		OnClosePressed ();
		List<string> recipents = new List<string>();
		recipents.Add(m_Parameter.payload.name);
		UIManager.inst.OpenDlg( "Mail/MailComposeDlg", new MailComposeDlg.Parameter(){ recipents = recipents }, true, true, true );
	}

	public void OnBlockLord()
	{
		OnClosePressed ();
		Hashtable postData = new Hashtable ();
		postData.Add ("alliance_id", PlayerData.inst.allianceId);
		postData.Add ("banned_uid", m_Parameter.payload.uid);
		postData.Add ("operate", "ban");
		MessageHub.inst.GetPortByAction ("Alliance:banByAdmin").SendRequest (postData);
	}

	public void OnKickOut()
	{
		OnClosePressed ();
		AllianceManager.Instance.Kick (m_Parameter.payload.uid);
	}
}
