/*
 * Shows one invite search result, loading the portrait texture by number and formatting power and
 * language. Clicking it opens the invite confirm popup for that user's uid, using the data kept
 * from SetData, so SetData must run before a click.
 */
using UnityEngine;

public class AllianceInviteItemRenderer : MonoBehaviour
{
	public UITexture m_PlayerIcon;
	public UILabel m_PlayerName;
	public UILabel m_PlayerPower;
	public UILabel m_PlayerLanguage;

	private InviteSearchData m_InviteData;

	public void SetData(InviteSearchData inviteData)
	{
		BuilderFactory.Instance.HandyBuild(m_PlayerIcon, "Texture/Hero/player_portrait_" + inviteData.portrait, null, true, false, string.Empty);
		m_PlayerName.text = inviteData.name;
		m_PlayerPower.text = Utils.FormatThousands(inviteData.power.ToString());
		m_PlayerLanguage.text = Language.Instance.GetLanguageName(inviteData.language);
		m_InviteData = inviteData;
	}

	public void OnItemClick()
	{
		AllianceInviteConfirmPopup.Parameter param = new AllianceInviteConfirmPopup.Parameter();
		param.uid = m_InviteData.uid;
		UI.UIManager.inst.OpenPopup("Alliance/AllianceInviteConfirmPopup", param);
	}
}
