/*
 * Shows a title header that also builds one AllianceMemberPanel for each active member with that
 * title. The panels are stacked downward from the prefab's position, and the header resizes its
 * own widget to fit them. Online updates are handed to those panels. The count shows how many
 * panels report online against how many panels were created.
 */
using UnityEngine;
using System.Collections.Generic;

public class AllianceMemberHeaderExpanded : MonoBehaviour, IOnlineUpdateable 
{
	public UISprite	mHeaderIcon;
	public UILabel 	mHeaderLabel;
	public UILabel	mOnlineLabel;
	public GameObject	mMemberItemPrefab;
	public UIWidget		mPanelFrame;
	
	private DB.AllianceData m_AllianceData = null;
	private int			m_Title = 1;
	
	List<AllianceMemberPanel> m_AllianceMembers = new List<AllianceMemberPanel>();
		
	public void SetDetails(DB.AllianceData allianceData, int title, int online, int total, System.Action<DB.AllianceMemberData> callback)
	{
		m_AllianceData = allianceData;
		m_Title = title;
		mHeaderIcon.spriteName = AllianceUtilities.GetTitleIconPath(title);
		mHeaderLabel.text = m_AllianceData.GetTitleName(title);
		mOnlineLabel.text = string.Format("({0}/{1})", online, total);

		// Rows start at the prefab's y and step down by the prefab's height. For example, a prefab
		// at y -50 with height 100 and three members gives rows at -50, -150 and -250. y then ends
		// at -350, so the widget height becomes 350.
		float y = mMemberItemPrefab.transform.localPosition.y;
		float yDiff = mMemberItemPrefab.GetComponent<UIWidget>().height;
		
		UIWidget widget = GetComponent<UIWidget>();
		
		foreach (var m in allianceData.members.datas.Values)
		{
			if (m.title == title && m.status == 0)
			{

				AllianceMemberPanel memberPanel = Utils.DuplicateGOB(mMemberItemPrefab).GetComponent<AllianceMemberPanel>();
				memberPanel.gameObject.SetActive(true);
				memberPanel.SetDetails(m, callback);
				Utils.SetLPY(memberPanel.gameObject, y);
				y -= yDiff;
				
				m_AllianceMembers.Add(memberPanel);
			}
		}
		
		widget.height = (int)(-y);
	}
	
	public int title {
		get { 
			return m_Title; 
		}
	}
	
	public void UpdateOnlineStatus(List<long> status)
	{
		int count = 0;
		int total = m_AllianceMembers.Count;

		for (int i = 0; i < total; ++i)
		{
			AllianceMemberPanel panel = m_AllianceMembers[i];
			// Each panel updates its own markers and returns whether its user is online.
			if (panel.UpdateOnlineStatus(status))
			{
				++count;
			}
		}
		mOnlineLabel.text = string.Format("({0}/{1})", count, total);
	}
	
	GameObject IOnlineUpdateable.gameObject { get { return this.gameObject; } }
}
