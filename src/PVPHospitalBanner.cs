/*
 * Labels an alliance hospital tile with the alliance acronym, its name, its state and the player's
 * healing troop count, and shows a progress bar for the player's healing job. UpdateUI records the
 * job id from the hospital data. Update then reads that job from JobManager every frame to drive
 * the bar and the timer.
 */
using DB;
using UnityEngine;

public class PVPHospitalBanner : SpriteBanner
{
	public TextMesh m_Status;

	public TextMesh m_Timer;

	public TextMesh m_Healing;

	public UISpriteMeshProgressBar m_Progress;

	private long m_JobID;

	public override void UpdateUI(TileData tile)
	{
		base.UpdateUI(tile);
		string bannerName = string.Empty;
		string status = string.Empty;
		AllianceData allianceData = DBManager.inst.DB_Alliance.Get(tile.AllianceID);
		if (allianceData != null)
		{
			bannerName += string.Format("({0})", allianceData.allianceAcronym);
		}
		AllianceHospitalData hospitalData = tile.HospitalData;
		if (hospitalData != null)
		{
			AllianceBuildingStaticInfo allianceBuildingStaticInfo = ConfigManager.inst.DB_AllianceBuildings.Get(hospitalData.ConfigId);
			bannerName += ((!string.IsNullOrEmpty(hospitalData.Name)) ? hospitalData.Name : allianceBuildingStaticInfo.LocalName);
			status = string.Format("({0})", PVPHospitalBanner.GetStateString(hospitalData));
			this.m_JobID = hospitalData.MyJobId;
			this.m_Healing.text = string.Format("{0} {1}", Utils.XLAT("alliance_hospital_status_healing"), hospitalData.GetMyHealingTroopCount());
		}
		// The bar is shown only when a job id is stored, and Update hides it again if the job
		// handle cannot be found.
		this.m_Progress.gameObject.SetActive(this.m_JobID != 0L);
		this.Name = bannerName;
		this.m_Status.text = status;
	}

	private void Update()
	{
		if (this.m_JobID == 0L)
		{
			this.m_Progress.gameObject.SetActive(false);
			return;
		}
		JobHandle job = JobManager.Instance.GetJob(this.m_JobID);
		if (!job)
		{
			this.m_Progress.gameObject.SetActive(false);
			return;
		}
		if (!job.IsFinished())
		{
			long duration = job.Duration();
			long leftTime = job.LeftTime();
			long elapsed = duration - leftTime;
			// Progress is the elapsed share of the job: a duration of 100 with 25 left gives
			// 75/100 = 0.75.
			float progress = elapsed / (float)duration;
			this.m_Progress.SetProgress(progress);
			this.m_Timer.text = Utils.FormatTime(leftTime, false, false, true);
		}
		else
		{
			// A finished job keeps a full bar and a zero timer until the job id changes.
			this.m_Progress.SetProgress(1f);
			this.m_Timer.text = Utils.FormatTime(0L, false, false, true);
		}
	}

	private static string GetStateString(AllianceHospitalData hospitalData)
	{
		switch (hospitalData.CurrentState)
		{
		case AllianceHospitalData.State.UNCOMPLETE:
			return Utils.XLAT("alliance_fort_status_unfinished");
		case AllianceHospitalData.State.BUILDING:
			return Utils.XLAT("alliance_fort_status_under_construction");
		case AllianceHospitalData.State.COMPLETE:
			// A complete hospital reads as active only while it has injured members; a frozen one
			// is always inactive.
			if (hospitalData.GetInjuredMemberCount() > 0L)
			{
				return Utils.XLAT("alliance_hospital_active_status");
			}
			return Utils.XLAT("alliance_hospital_inactive_status");
		case AllianceHospitalData.State.FREEZE:
			return Utils.XLAT("alliance_hospital_inactive_status");
		default:
			return string.Empty;
		}
	}
}
