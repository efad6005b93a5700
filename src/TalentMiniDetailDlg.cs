/*
 * Shows details for one active talent skill. Open stores the skill id, loads the icon and calls
 * FreshPanel, which OnSecond repeats every second while the panel is enabled so the timers keep
 * counting. FreshPanel fills the title and description and decides whether the skill is locked,
 * running, cooling down or ready. The action button sends "Hero:playSkill" and animates the
 * rewards, or opens the talent tree dialog when the skill isn't usable. Reset binds the Panel
 * fields from child paths.
 */
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;
using DB;
using I2.Loc;
using Pathfinding.Serialization.JsonFx;

public class TalentMiniDetailDlg : MonoBehaviour
{
	protected class Data
	{
		private long _skillInteralId;

		/// <summary>
		/// Setting the id also looks up skillInfo, so the two always match.
		/// </summary>
		public long skillActiveId
		{
			get {return _skillInteralId;}
			set
			{
				_skillInteralId = value;
				skillInfo = ConfigManager.inst.DB_HeroTalentActive.GetItem(_skillInteralId);
			}
		}
		public HeroTalentActiveInfo skillInfo{ get; private set; }
	}

	public class ResData
	{
		/// <summary>
		/// Response of "Hero:playSkill"; each string key and int value is handed to the rewards
		/// animator.
		/// </summary>
		public Dictionary<string,int> skill_data;
	}
	[Serializable]
	protected class Panel
	{
		public UITexture icon;
		public Transform lockIcon;
		public UILabel title;
		public UILabel noSkillWarning;
		public UILabel skillActive;
		public UILabel skillCoolDown;
		public UILabel skilLDes;
		public UILabel activeSkillText;
		public UIButton BT_close;
		public UIButton BT_activeSkill;
	}

	[SerializeField]
	private Panel panel;

	private Data _data = new Data();

	public void OnEnable()
	{
		Oscillator.Instance.secondEvent += OnSecond;
	}

	public void OnDisable()
	{
		// Unsubscribes only when the Oscillator reports itself available.
		if (Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= OnSecond;
		}
	}

	public void FreshPanel()
	{
		// An id of 0 means no skill has been opened, so nothing is updated.
		if (_data.skillActiveId != 0)
		{
			HeroData heroData = PlayerData.inst.heroData;
			if (heroData != null)
			{
				var skillData = heroData.skills.GetSkill(_data.skillInfo.skillId);
				TalentData talentData = DBManager.inst.DB_Talent.Get(_data.skillInfo.skillId);
				PlayerTalentInfo skillTalent = ConfigManager.inst.DB_PlayerTalent.GetPlayerTalentInfo(_data.skillInfo.skillId);
				if(skillTalent!=null){
					panel.title.text = skillTalent.Loc_name;
					Dictionary<string, string> pas = new Dictionary<string, string>();
					pas.Add("active_time",skillTalent.ActiveTimeInMinutes.ToString());
					pas.Add("active_value",skillTalent.activeValue);
					pas.Add("cd_time",skillTalent.CdTimeInHour.ToString());
					if (skillTalent.benefit!=null && skillTalent.benefit.benefits!=null && skillTalent.benefit.benefits.Count>0) {
						foreach(var item in skillTalent.benefit.benefits.Values){
							pas.Add("benefit_value_1",string.Format("{0}%",(int)(Mathf.Abs(item)*1000)/10f));
							break;
						}
					}
					panel.skilLDes.text = ScriptLocalization.GetWithPara(skillTalent.description,pas,true);
				}
				panel.BT_activeSkill.isEnabled = true;
				// in which talent tree
				if (talentData==null || !talentData.InCurrentGroup(PlayerData.inst.heroData.skillGroupId)) {
					panel.activeSkillText.text = Utils.XLAT("talent_active_skill_go_to_button");
				} else {
					panel.activeSkillText.text = Utils.XLAT("talent_active_skill_activate_button");
				}
				// locked.
				if (skillData != null && talentData!=null && talentData.InCurrentGroup(PlayerData.inst.heroData.skillGroupId))
				{
					panel.lockIcon.gameObject.SetActive(false);
					panel.noSkillWarning.gameObject.SetActive(false);
					panel.BT_activeSkill.isEnabled = talentData.InCurrentGroup(PlayerData.inst.heroData.skillGroupId);
					// in cool down
					if (skillData != null)
					{
						// A nonzero jobId means the skill is running, so the job's remaining time
						// is shown and the button is disabled.
						if (skillData.jobId != 0)
						{
							panel.skillActive.gameObject.SetActive(true);
							panel.skillCoolDown.gameObject.SetActive(false);
							JobHandle handle = JobManager.Instance.GetJob(skillData.jobId);
							panel.skillActive.text = Utils.FormatTime(handle.LeftTime(), false, false, true);
							panel.BT_activeSkill.isEnabled = false;
						}
						else
						{
							panel.skillActive.gameObject.SetActive(false);
							// An activeTime in the future means cooldown; the time left is
							// activeTime minus the server time.
							if (skillData.activeTime > NetServerTime.inst.ServerTimestamp)
							{
								panel.skillCoolDown.gameObject.SetActive(true);
								panel.skillCoolDown.text = Utils.FormatTime(skillData.activeTime - NetServerTime.inst.ServerTimestamp, false, false, true);
								panel.BT_activeSkill.isEnabled = false;
							}
							else
							{
								panel.skillCoolDown.gameObject.SetActive(false);
							}
						}
					}
					else
					{
						panel.noSkillWarning.gameObject.SetActive(true);
						panel.skillActive.gameObject.SetActive(false);
						panel.skillCoolDown.gameObject.SetActive(false);
					}
					GreyUtility.Normal(panel.icon.gameObject);
				}
				else
				{
					panel.lockIcon.gameObject.SetActive(true);
					panel.noSkillWarning.gameObject.SetActive(true);
					panel.skillActive.gameObject.SetActive(false);
					panel.skillCoolDown.gameObject.SetActive(false);
					GreyUtility.Grey(panel.icon.gameObject);
				}
			}
		}
	}
		
	public void Open(long skillActiveId)
	{
		gameObject.SetActive(true);
		// Must come before the icon lookup, because the setter is what loads skillInfo.
		_data.skillActiveId = skillActiveId;
		PlayerTalentInfo skillTalent = ConfigManager.inst.DB_PlayerTalent.GetPlayerTalentInfo(_data.skillInfo.skillId);
		if(skillTalent!=null)
			BuilderFactory.Instance.HandyBuild(panel.icon,skillTalent.imagePath, null, true, false);

		FreshPanel();
	}

	public void Close()
	{
		BuilderFactory.Instance.Release(panel.icon);
		gameObject.SetActive(false);
	}

	public void OnSecond(int serverTime)
	{
		FreshPanel();
	}

	public void OnActiveButtonClick()
	{
		var skillData = PlayerData.inst.heroData.skills.GetSkill(_data.skillInfo.skillId);
		TalentData talentData = DBManager.inst.DB_Talent.Get(_data.skillInfo.skillId);
		if (skillData != null&&talentData!=null && talentData.InCurrentGroup(PlayerData.inst.heroData.skillGroupId))
		{
			RequestManager.inst.SendRequest("Hero:playSkill", Utils.Hash("uid", PlayerData.inst.uid, "skill_id", _data.skillInfo.skillId), (bool ret, object obj)=>{
				// The response object is turned into JSON and then read back as ResData.
				string json = Utils.Object2Json(obj);
				ResData rd = JsonReader.Deserialize<ResData>(json);
				if (rd != null && rd.skill_data != null)
				{
					RewardsCollectionAnimator.Instance.Clear();
					foreach (var reward in rd.skill_data)
					{
						var res = RewardsCollectionAnimator.Instance.GetRRID(reward);
						RewardsCollectionAnimator.Instance.Ress.Add(res);
					}
					RewardsCollectionAnimator.Instance.CollectResource(true);
				}
			});

		}
		else
		{
			var playertalent=ConfigManager.inst.DB_PlayerTalent.GetPlayerTalentInfo(_data.skillInfo.skillId);
			var talenttree=ConfigManager.inst.DB_TalentTree.GetTalentTreeInfo(playertalent.talentTreeInternalId);
			// Tree numbers start at 1 and the dialog index at 0, hence the minus one.
			UIManager.inst.OpenDlg("Talent/TalentTreeDlg", new TalentTreeDlg.Parameter() {index = talenttree.tree -1 }, true, true, true);
			UIManager.inst.publicHUD.talentMiniDlg.Hide();
		}
	}

	public void OnCloseButtonClick()
	{
		Close();
	}

	public void Reset()
	{
		// The child paths must match the prefab; a missing child makes Find return null and the
		// .gameObject access throw.
		var go = transform.Find("Dialog_Small_S/Title_Label").gameObject;
		panel.title = go.GetComponent<UILabel>();
		go = transform.Find("icon/SkillTexture").gameObject;
		panel.icon = go.GetComponent<UITexture>();
		go = transform.Find("icon/LockIcon").gameObject;
		panel.lockIcon = go.transform;
		go = transform.Find("NoSkillWarning").gameObject;
		panel.noSkillWarning = go.GetComponent<UILabel>();
		go = transform.Find("SkillActiving").gameObject;
		panel.skillActive = go.GetComponent<UILabel>();
		go = transform.Find("SkillCoolDown").gameObject;
		panel.skillCoolDown = go.GetComponent<UILabel>();
		go = transform.Find("SkillDiscription").gameObject;
		panel.skilLDes = go.GetComponent<UILabel>();
		go = transform.Find("Btn_Close").gameObject;
		panel.BT_close = go.GetComponent<UIButton>();
		go = transform.Find("Btn_Active").gameObject;
		panel.BT_activeSkill = go.GetComponent<UIButton>();
		go = transform.Find("Btn_Active/Label").gameObject;
		panel.activeSkillText = go.GetComponent<UILabel>();
	}
}
