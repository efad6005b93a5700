/*
 * Shows the header for one alliance title: its icon, its title name and an online/total member
 * count. SetDetails fills the header from counts passed in. UpdateOnlineStatus recounts the active
 * members of the player's current alliance that hold this title, matching each member's channel id
 * against a list of online channel ids. It also writes the result back into each matched user's
 * online flag.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;

public class AllianceMemberHeader : MonoBehaviour, IOnlineUpdateable 
{
	public UISprite mHeaderIcon;
	public UILabel mHeaderLabel;
	public UILabel mOnlineLabel;

	private DB.AllianceData m_AllianceData = null;
	private int m_Title = 1;

	public void SetDetails(DB.AllianceData allianceData, int title, int online, int total)
	{
		m_AllianceData = allianceData;
		m_Title = title;
		mHeaderIcon.spriteName = AllianceUtilities.GetTitleIconPath(title);
		mHeaderLabel.text = m_AllianceData.GetTitleName(title);
		mOnlineLabel.text = string.Format("({0}/{1})", online, total);
	}

	public int title { get { return m_Title; } }

	public void UpdateOnlineStatus(List<long> onlineStatus)
	{
		int online = 0, total = 0;
		// The recount uses the player's current alliance from the database, not the alliance
		// stored by SetDetails.
		var allianceData = DB.DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);
		foreach (var m in allianceData.members.datas.Values)
		{
			if (m.title == title && m.status == 0)
			{
				DB.UserData userData = DBManager.inst.DB_User.Get(m.uid);
				++total;
				// A member missing from the local user table is counted as offline.
				if (userData == null)
					continue;
				
				// The flag is cleared before matching, so a user who dropped out of the list is
				// shown offline.
				userData.online = false;
				for (int i = 0; i < onlineStatus.Count; ++i)
				{
					if (onlineStatus[i] == userData.channelId)
					{
						userData.online = true;
						++online;
						break;
					}
				}
			}
		}
		mOnlineLabel.text = string.Format("({0}/{1})", online, total);
	}

	GameObject IOnlineUpdateable.gameObject { get { return this.gameObject; } }
}
