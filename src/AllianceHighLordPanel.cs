/*
 * Shows the alliance highlord's card: name, power, city level, portrait, alliance title and, for a
 * member with title R2DISTRACT, a countdown to the end of the temporary-highlord job. SetDetails
 * shows the panel and subscribes to the per-second oscillator event, or hides it and unsubscribes
 * when there is no member. The info button passes the shown member to the caller's callback.
 */
using System;
using DB;
using UI;
using UnityEngine;

public class AllianceHighLordPanel : MonoBehaviour 
{
	public UILabel m_LordTitle;
	public UILabel m_LordName;
	public UILabel m_LordPower;
	public UILabel m_LordLevel;
	public UIButton m_InfoButton;
	public UILabel m_CountDown;
	public UITexture m_Icon;

	private AllianceMemberData m_Member;
	private JobHandle m_Job;
	private Action<AllianceMemberData> m_Callback;

	/// <summary>
	/// Returns whether a member was given, so the caller knows whether the panel is shown.
	/// </summary>
	public bool SetDetails(AllianceMemberData member, Action<AllianceMemberData> callback)
	{
		m_Member = member;
		m_Callback = callback;
		bool exist = member != null;

		if (exist)
		{
			Show();
			UserData userData = DBManager.inst.DB_User.Get(member.uid);
			CityData city = DBManager.inst.DB_City.GetByUid(member.uid);
			m_LordName.text = userData.userName;
			m_LordPower.text = Utils.FormatThousands(userData.power.ToString());
			m_LordLevel.text = city.level.ToString();
			CustomIconLoader.Instance.requestCustomIcon(m_Icon, userData.PortraitIconPath, userData.Icon);
			LordTitlePayload.Instance.ApplyUserAvator(m_Icon, userData.LordTitle);
			if (member.uid == GameEngine.Instance.PlayerData.uid)
			{
				// The info button is disabled when the card shows the player themself.
				m_InfoButton.isEnabled = false;
			}
			else
			{
				m_InfoButton.isEnabled = true;
			}
			m_LordTitle.text = PlayerData.inst.allianceData.GetTitleName(member.title);
			// The job is looked up once here; OnSecond uses it for the countdown.
			m_Job = JobManager.Instance.GetSingleJobByClass(JobEvent.JOB_TEMP_HIGHLORD);
		}
		else
		{
			Hide();
		}
		
		return exist;
	}
	
	private void Show()
	{
		gameObject.SetActive(true);
		Oscillator.Instance.secondEvent += OnSecond;
	}
	
	private void Hide()
	{
		gameObject.SetActive(false);
		// The oscillator may already be gone, for example during teardown, so unsubscribing is
		// guarded.
		if (Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= OnSecond;
		}
	}

	private void OnSecond(int timestamp)
	{
		if (m_CountDown == null || m_Job == null)
		{
			return;
		}
		if (m_Member != null && m_Member.title == (int)AllianceRank.R2DISTRACT)
		{
			long endTime = m_Job.EndTime();
			// With an end time of 1000 and a timestamp of 940, the countdown shows 60 seconds. A
			// past end time shows 0 instead of a negative time.
			long t = endTime - timestamp;
			t = t > 0 ? t : 0;
			m_CountDown.text = Utils.FormatTime(t, false, false, true);
		}
		else
		{
			// Members with any other title have no countdown.
			m_CountDown.text = string.Empty;
		}
	}

	public void OnInfoButtonClicked()
	{
		if (m_Callback != null)
		{
			m_Callback(m_Member);
		}
	}
}
