/*
 * A single board row: SetData keeps the payload and fills in the portrait, title avatar, name,
 * elapsed time and text, and clicking the row opens the board menu popup with that payload.
 */
using UnityEngine;

using UI;

public class AllianceBoardItemRenderer : MonoBehaviour
{	
	public UITexture m_PortraitIcon;
	public UILabel m_UserName;
	public UILabel m_DateTime;
	public UILabel m_Text;

	AllianceBoardPayload m_Payload;

	public void SetData( AllianceBoardPayload payload )
	{
		m_Payload = payload;
		CustomIconLoader.Instance.requestCustomIcon( m_PortraitIcon, "Texture/Hero/Portrait_Icon/player_portrait_icon_" + payload.portrait, payload.icon, false );
        LordTitlePayload.Instance.ApplyUserAvator(m_PortraitIcon, payload.lordTitleId, LordTitlePayload.HeadIconType.Header);
        m_UserName.text = payload.name;
		// The elapsed time is computed once from the server clock here, so the label does not
		// advance while the row stays open.
		m_DateTime.text = Utils.FormatOfflineTime( NetServerTime.inst.ServerTimestamp - payload.ctime );
		m_Text.text = payload.content;
	}

	public AllianceBoardPayload Payload
	{
		get
		{
			return m_Payload;
		}
	}

    public void OnItemClick()
    {
        AllianceBoardMenuPopup.Parameter parameter = new AllianceBoardMenuPopup.Parameter();
        parameter.payload = m_Payload;
        UIManager.inst.OpenPopup("Alliance/AllianceBoardMenuPopup", parameter);
    }
}
