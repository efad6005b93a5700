/*
 * Shows one active talent skill as a small icon with a countdown. Setup stores the active-skill
 * id, whose setter looks up the config row, then draws the slot and loads the talent's image.
 * While the component is enabled it listens to the oscillator's per-second event, so FreshSlot
 * runs again each second. Each run greys the slot and blocks clicks when the skill is not usable,
 * or shows either a running-effect countdown or a cooldown countdown. Clicks pass the active id
 * out through onSkillClick.
 */
using UnityEngine;
using System;
using DB;
using JALVEDOR.Core;

[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(UIEventTrigger))]
[RequireComponent(typeof(UIDragScrollView))]
public class TalentMiniSlot : MonoBehaviour
{
	/// <summary>
	/// Setting skillActiveId also refreshes skillInfo, so skillInfo always matches the id last
	/// assigned through the setter; it stays null until the first assignment.
	/// </summary>
	private class Data
	{
		private long _skillActiveId;
		public long skillActiveId
		{
			get
			{
				return _skillActiveId;
			}
			set
			{
				_skillActiveId = value;
				skillInfo = ConfigManager.inst.DB_HeroTalentActive.GetItem (_skillActiveId);
			}
		}

		public HeroTalentActiveInfo skillInfo{ get; private set;}
	}
	private Data _data = new Data();


	public Action<long> onSkillClick;

	[SerializeField]
	private Panel panel ;

	[System.Serializable]
	protected class Panel
	{
		public UITexture icon;
		public Transform timerBackground;
		public UILabel activeTime;
		public UILabel cdTime;
		public UIEventTrigger eventTriggle;
	}

	public void OnEnable()
	{
		Oscillator.Instance.secondEvent += OnSecond;    
	}

	/// <summary>
	/// Unsubscribes only when the oscillator reports itself available, so a slot disabled after the
	/// oscillator is gone skips the removal.
	/// </summary>
	public void OnDisable()
	{
		if (Oscillator.IsAvailable) 
		{
			Oscillator.Instance.secondEvent -= OnSecond;    
		}
	}

	/// <summary>
	/// The id must be stored before FreshSlot, because FreshSlot reads skillInfo from it. The icon
	/// is only rebuilt when a talent row exists for the skill; otherwise the previous texture
	/// stays.
	/// </summary>
	public void Setup(long skillInternalId)
	{
		_data.skillActiveId = skillInternalId;
		
		FreshSlot();

		PlayerTalentInfo talentInfo = ConfigManager.inst.DB_PlayerTalent.GetPlayerTalentInfo(_data.skillInfo.skillId);
		if(talentInfo!=null)
		{
			BuilderFactory.Instance.HandyBuild(panel.icon, talentInfo.imagePath, null, true, false, string.Empty);
		}
	}

	public void FreshSlot()
	{
		// Zero means no skill has been set yet, and skillInfo would still be null, so the lookups
		// below are skipped.
		if (_data.skillActiveId == 0)
			return;
		HeroData heroData = PlayerData.inst.heroData;
		if (heroData == null) return;
		HeroSkills.Skill skill = heroData.skills.GetSkill(_data.skillInfo.skillId);
		var talent = DBManager.inst.DB_Talent.Get(_data.skillInfo.skillId);
		// The slot is usable only when three things hold: the hero owns the skill, the talent
		// exists, and the talent belongs to the hero's current skill group.
		bool isEffect = skill != null && talent != null && talent.InCurrentGroup(PlayerData.inst.heroData.skillGroupId);
		if (isEffect)
		{
			panel.eventTriggle.enabled = true;
			GreyUtility.Normal (panel.icon.gameObject);
			if (skill != null)
			{
				// A nonzero jobId means the effect is running, so the label shows the time left on
				// that job.
				if(skill.jobId != 0)
				{// active restore

					panel.activeTime.gameObject.SetActive(true);
					panel.cdTime.gameObject.SetActive(false);

					var timer = JobManager.Instance.GetJob(skill.jobId);
					panel.activeTime.text = Utils.FormatTime(timer.LeftTime(),false,false,true);

				}
				else
				{// cool down
					panel.activeTime.gameObject.SetActive(false);
					// activeTime is the server timestamp at which the cooldown ends. For example,
					// activeTime 1000 at server time 940 shows the remaining 60. Once server time
					// reaches activeTime, the label hides.
					if(skill.activeTime > NetServerTime.inst.ServerTimestamp)
					{
						panel.cdTime.gameObject.SetActive(true);
						panel.cdTime.text = Utils.FormatTime(skill.activeTime - NetServerTime.inst.ServerTimestamp,false,false,true);
					}
					else
						panel.cdTime.gameObject.SetActive(false);

				}
			}
			else
			{
				panel.activeTime.gameObject.SetActive(false);
				panel.cdTime.gameObject.SetActive(false);
			}

		} else 
		{
			panel.eventTriggle.enabled = false;
			panel.activeTime.gameObject.SetActive(false);
			panel.cdTime.gameObject.SetActive(false);
			GreyUtility.Grey(panel.icon.gameObject);
		}

		// Reads activeSelf after the branches above have set both labels, so the backdrop appears
		// only behind a visible countdown.
		panel.timerBackground.gameObject.SetActive( panel.activeTime.gameObject.activeSelf || panel.cdTime.gameObject.activeSelf );
	}

	public void OnSkillClick()
	{
		if (onSkillClick != null)
			onSkillClick(_data.skillActiveId);
	}

	/// <summary>
	/// The serverTime argument is ignored; every tick redraws from current data.
	/// </summary>
	public void OnSecond(int serverTime)
	{
		FreshSlot();
	}

	/// <summary>
	/// Unity calls Reset when the component is added or reset in the editor. It fills the panel
	/// references from fixed child paths, and Find returns null for any missing path, so the
	/// .gameObject access then throws.
	/// </summary>
	public void Reset()
	{
		GameObject tgo = transform.Find("TimerPanel/Icon").gameObject;
		panel.icon = tgo.GetComponent<UITexture>();
		tgo = transform.Find("TimerPanel/TimeBg").gameObject;
		panel.timerBackground = tgo.transform;
		tgo = transform.Find("TimerPanel/ActiveTime").gameObject;
		panel.activeTime = tgo.GetComponent<UILabel>();
		tgo = transform.Find("TimerPanel/CoolDownTime").gameObject;
		panel.cdTime = tgo.GetComponent<UILabel>();
		panel.eventTriggle = GetComponent<UIEventTrigger>();
	}
}
