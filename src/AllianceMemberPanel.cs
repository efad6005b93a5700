/*
 * Shows one alliance member row with name, power, city level and an online marker. SetDetails
 * looks up the member's user and city records by uid. Pressing the row passes the member data to
 * the callback given by the owning header. UpdateOnlineStatus recomputes the online flag from a
 * list of channel ids and returns it, so the header can count online members.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;

public class AllianceMemberPanel : MonoBehaviour
{
	public UILabel	mPanelMemberName;
	public UILabel	mPanelLevel;
	public UILabel	mPanelPower;
	public UISprite	mOnlineStateOn;
	public UISprite	mOnlineStateOff;
	public UIButton	mSendBtn;
	
	private DB.AllianceMemberData	m_MemberData;
	private DB.UserData m_UserData;
	private DB.CityData m_CityData;
	private System.Action<DB.AllianceMemberData> m_Callback;
	
	public void SetDetails(DB.AllianceMemberData member, System.Action<DB.AllianceMemberData> callback){
		m_Callback = callback;
		m_MemberData = member;
		// Both lookups must return a record for this uid, because their fields are read below
		// without checks.
		m_UserData = DBManager.inst.DB_User.Get(member.uid);
		m_CityData = DBManager.inst.DB_City.GetByUid(member.uid);
		mPanelMemberName.text = m_UserData.userName;
		mPanelPower.text = Utils.FormatThousands(m_UserData.power.ToString());
		mPanelLevel.text = m_CityData.level.ToString();
		mOnlineStateOff.gameObject.SetActive(!m_UserData.online);
		mOnlineStateOn.gameObject.SetActive(m_UserData.online);
		// The send button is optional and is disabled on the local player's own row.
		if (mSendBtn != null && member.uid == PlayerData.inst.uid)
		{
			mSendBtn.isEnabled = false;
		}
	}
	
	public void OnMemberBtnPressed(){
		if (m_Callback != null)
		{
			m_Callback(m_MemberData);
		}
	}

	public DB.AllianceMemberData member { get { return m_MemberData; } }
	public DB.CityData city { get { return m_CityData; } }
	public DB.UserData user { get { return m_UserData; } }
	
	public bool UpdateOnlineStatus(List<long> onlineStatus)
	{
		// The flag is reset first and set only when the user's channel id appears in the list.
		// This keeps the stored flag matched to the latest list.
		m_UserData.online = false;
		for (int i = 0; i < onlineStatus.Count; ++i)
		{
			if (onlineStatus[i] == m_UserData.channelId)
			{
				m_UserData.online = true;
				break;
			}
		}
		mOnlineStateOff.gameObject.SetActive(!m_UserData.online);
		mOnlineStateOn.gameObject.SetActive(m_UserData.online);
		return m_UserData.online;
	}
}
