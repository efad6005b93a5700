/*
 * Shows one alliance research tech in a slot: icon, name, level, effect, donation progress, mark
 * state, action buttons and a research timer. Setup stores the research id, loads the icon and
 * draws the panel once. While the slot is enabled, the panel is redrawn every second through the
 * Oscillator tick. Button clicks pass the research id to Action delegates set by the owner. Slot
 * and mark clicks are swallowed for a limited tech that is fully donated or already researching.
 */
using UnityEngine;
using DB;
using UI;

public class AllianceTechSlot : MonoBehaviour
{
	/// <summary>
	/// Each delegate may be left null, in which case that click does nothing.
	/// </summary>
	public System.Action<long> onSlotClick;
	public System.Action<long> onMarkClick;
	public System.Action<long> onResearchClick;
	public System.Action<long> onSpeedUpClick;
	private long _researchId;

	[SerializeField]
	private AllianceTechSlot.Panel panel;

	[System.Serializable]
	protected class Panel
	{
		public UITexture techIcon;
		public UILabel techName;
		public UILabel techLevel;
		public UILabel techCurEffect;
		public UILabel techMaxLevelText;

		public AllianceTechSlotProgressBar techProgress;

		public UISlider techTimerBar;
		public UILabel techTimerBarText;
		public UIButton BT_Slot;
		public UIButton BT_Mark;
		public UISprite techMarkSprite;
		public UIButton BT_Research;
		public UIButton BT_SpeedUp;
		public UISprite techLevelFlag;
	}

	public void Setup(long researchId)
	{
		_researchId = researchId;

		AllianceTechInfo info = ConfigManager.inst.DB_AllianceTech.GetItem(_researchId);

		BuilderFactory.Instance.HandyBuild(panel.techIcon, info.ImagePath, null, true, false, string.Empty);

		RefreshPanel();
	}

	private void RefreshPanel()
	{
		// The dialog is closed when the player no longer has an alliance, since every later step
		// reads alliance data.
		if (PlayerData.inst.allianceData == null)
		{
			UIManager.inst.CloseDlg(null);
			return;
		}
		long jobId = 0;
		long donation = 0;
		var techData = DBManager.inst.DB_AllianceTech.Get(_researchId);
		// With no live tech record, the donation and job id stay 0, which draws the tech as
		// unstarted.
		if (techData != null)
		{
			donation = techData.donation;
			jobId = techData.jobId;
		}
		AllianceTechInfo curInfo = ConfigManager.inst.DB_AllianceTech.GetItem(_researchId);
		AllianceTechInfo nextInfo = ConfigManager.inst.DB_AllianceTech.GetNextAllianceTechInfo(_researchId);

		panel.techName.text = curInfo.LocName;
		panel.techLevel.text = curInfo.Level.ToString();
		panel.techCurEffect.text = Utils.GetBenefitsDesc(curInfo.Benefits);
		if (AllianceTechUtils.IsUnlimitedTech(curInfo))
		{
			panel.techProgress.gameObject.SetActive(true);
			panel.techMaxLevelText.gameObject.SetActive(false);

			panel.techProgress.maxStep = curInfo.maxExpIndex;
			panel.techProgress.curProgress = 0;
			panel.techLevel.gameObject.SetActive(false);
			panel.techLevelFlag.gameObject.SetActive(false);

		}
		else
		{
			// A null next level means the tech is at its maximum, so the max-level text replaces
			// the bar.
			if (nextInfo == null)
			{
				panel.techProgress.gameObject.SetActive(false);
				panel.techMaxLevelText.gameObject.SetActive(true);
			}
			else
			{
				panel.techProgress.gameObject.SetActive(true);
				panel.techMaxLevelText.gameObject.SetActive(false);

				panel.techProgress.maxStep = curInfo.maxExpIndex;
				// The donated amount is turned into a fraction of the whole bar by the config
				// table.
				panel.techProgress.curProgress = ConfigManager.inst.DB_AllianceTech.GetProgressInTotal(_researchId, donation);
			}
		}
		if (PlayerData.inst.allianceData.techMark == _researchId)
			panel.techMarkSprite.gameObject.SetActive(true);
		else
			panel.techMarkSprite.gameObject.SetActive(false);



		// Only members for whom isAllianceR4Member is true get the mark and research buttons.
		if (!PlayerData.inst.isAllianceR4Member)
		{
			panel.BT_Mark.gameObject.SetActive(false);
			panel.BT_Research.gameObject.SetActive(false);
		}
		else
		{
			 if (AllianceTechUtils.IsUnlimitedTech(curInfo))
			 {
				panel.BT_Mark.gameObject.SetActive(true);
				panel.BT_Research.gameObject.SetActive(false);
			 }
			 else
			 {
						// While the donation is below the level's total, research is hidden. Mark
						// is offered only if this tech is not already marked and a next level
						// exists. Once the donation reaches the total, research replaces mark and
						// the mark sprite is hidden.
						if (donation < curInfo.TotalExp)
						{
							panel.BT_Research.gameObject.SetActive(false);
							if (PlayerData.inst.allianceData.techMark != _researchId && nextInfo != null)
								panel.BT_Mark.gameObject.SetActive(true);
							else
								panel.BT_Mark.gameObject.SetActive(false);
						}
						else
						{
							panel.BT_Mark.gameObject.SetActive(false);
							panel.techMarkSprite.gameObject.SetActive(false);
							panel.BT_Research.gameObject.SetActive(true);
						}
			 }
		}


		// A running job overrides the button choices above. Mark, research, mark sprite and
		// progress are hidden, the timer is shown, and speed-up is shown to the same members who
		// see mark and research.
		if (jobId != 0)
		{
			panel.BT_Mark.gameObject.SetActive(false);
			panel.BT_Research.gameObject.SetActive(false);
			panel.techMarkSprite.gameObject.SetActive(false);
			panel.techProgress.gameObject.SetActive(false);
			panel.techTimerBar.gameObject.SetActive(true);
			panel.BT_SpeedUp.gameObject.SetActive(PlayerData.inst.isAllianceR4Member);

		    JobHandle job = JobManager.Instance.GetJob(jobId);
            if (job != null)
            {
                // The remaining time is clamped at 0. The bar shows the elapsed fraction: with
                // start 1000, duration 600 and now 1300, the value is 300/600 = 0.5.
                panel.techTimerBarText.text = Utils.FormatTime(job.EndTime() - NetServerTime.inst.ServerTimestamp > 0 ? job.EndTime() - NetServerTime.inst.ServerTimestamp : 0, false, false, true);
                panel.techTimerBar.value = Mathf.Clamp01((NetServerTime.inst.ServerTimestamp - job.StartTime()) / (float)(job.Duration()));
            }
		}
		else
		{
			panel.techTimerBar.gameObject.SetActive(false);
			panel.BT_SpeedUp.gameObject.SetActive(false);
		}
	}

	public void OnSecond(int serverTime)
	{
		RefreshPanel();
	}

	public void OnSlotButtonClick()
	{
		DB.AllianceTechData curTechData = DBManager.inst.DB_AllianceTech.Get(_researchId);
		AllianceTechInfo curinfo = ConfigManager.inst.DB_AllianceTech.GetItem(_researchId);
		// The checks apply only when a live record exists and the tech is limited. Unlimited techs
		// always forward the click.
		if (curTechData != null && !AllianceTechUtils.IsUnlimitedTech(curinfo))
		{
			if (curTechData.info.TotalExp <= curTechData.donation)
				return;
			if (curTechData.jobId != 0)
				return;
		}
		if (onSlotClick != null)
			onSlotClick(_researchId);
	}

	public void OnMarkButtonClick()
	{
		DB.AllianceTechData curTechData = DBManager.inst.DB_AllianceTech.Get(_researchId);
		AllianceTechInfo curinfo = ConfigManager.inst.DB_AllianceTech.GetItem(_researchId);
		if (curTechData != null && !AllianceTechUtils.IsUnlimitedTech(curinfo))
		{
			if (curTechData.info.TotalExp <= curTechData.donation)
				return;
			if (curTechData.jobId != 0)
				return;
		}
		if (onMarkClick != null)
			onMarkClick(_researchId);
	}

	public void OnResearchButtonClick()
	{
		// Only one research may run at a time across the alliance tech table, so a toast is shown
		// instead.
		if (DBManager.inst.DB_AllianceTech.researchingId != 0)
		{
			UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.Get("toast_alliance_tech_already_researching", true), null, 3f, false);
			return;
		}
		if (onResearchClick != null)
			onResearchClick(_researchId);
	}

	public void OnSpeedUpButtonClick()
	{
		if (onSpeedUpClick != null)
			onSpeedUpClick(_researchId);
	}

	void OnEnable()
	{
		// Subscribing on enable and unsubscribing on disable ties the per-second redraw to the
		// slot's visibility.
		Oscillator.Instance.secondEvent += OnSecond;
	}

	void OnDisable()
	{
		// The unsubscribe goes through Instance only when Oscillator reports it is available.
		if (Oscillator.IsAvailable)
			Oscillator.Instance.secondEvent -= OnSecond;
	}
}
