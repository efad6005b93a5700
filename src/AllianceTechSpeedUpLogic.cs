/*
 * Singleton state behind the research speed-up popup: how many speed-up units of alliance fund to
 * spend on a tech's running job. The unit cost and unit time are read from game config when the
 * singleton is built. Init binds a popup and research id and subscribes to the per-second tick and
 * to alliance data changes. Release unsubscribes and unbinds. Each tick refreshes the popup's
 * timer, caps the selection at the recommended count and closes the popup when the job is gone.
 */
using UnityEngine;
using System.Collections;
using DB;

public class AllianceTechSpeedUpLogic
{
	private AllianceTechSpeedUpLogic()
	{
		InitDatas();
	}

	/// <summary>
	/// The instance is built by the static initializer, so config must already be loaded when
	/// Instance is first used.
	/// </summary>
	public static AllianceTechSpeedUpLogic _Instance = new AllianceTechSpeedUpLogic();
	public static AllianceTechSpeedUpLogic Instance
	{
		get
		{
			return _Instance;
		}
	}

	private AllianceTechSpeedUpPopup mPopup;

	private long mFundTotal;
	private long mSelectedCount;
	private long mResearchId;

	private long mFundUnit;
	private int mSpeedUpUnitTime;
	private bool mNeedReset = false;

	public long FundSelected
	{
		get
		{
			return mFundUnit * mSelectedCount;
		}
	}

	public long FundTotal
	{
		get
		{
			if (PlayerData.inst.allianceData != null)
			{
				mFundTotal = PlayerData.inst.allianceData.allianceFund;
			}
			else
			{
				mFundTotal = 0;
			}
			return mFundTotal;
		}
	}

	public long SelectedCount
	{
		get
		{
			return mSelectedCount;
		}
		set
		{
			mSelectedCount = value;
			// The setter updates the popup, so it needs a bound popup from Init.
			mPopup.UpdateViews();
		}
	}

	public long FundUnit
	{
		get
		{
			return mFundUnit;
		}
	}

	public int SpeedUpUnitTime
	{
		get
		{
			return mSpeedUpUnitTime;
		}
	}

	public long SpeedUpTime
	{
		get
		{
			return mSelectedCount * mSpeedUpUnitTime;
		}
	}

	public long MaxCanUseCount
	{
		get
		{
			// Integer division gives whole affordable units. For example, a fund of 250 with a
			// unit cost of 100 allows 2.
			long count = FundTotal / mFundUnit;
			return System.Math.Max(0, count);
		}
	}

	public long RecommendCount
	{
		get
		{
			if (JobId == 0)
				return 0;

			var job = JobManager.Instance.GetJob(JobId);
			if (job == null)
				return 0;
			// This is the number of units needed to finish the job, capped by what the fund can
			// pay. For example, 1500 s left with 600 s per unit rounds 2.5 up to 3, then it is
			// limited to MaxCanUseCount.
			long count = Mathf.CeilToInt(job.LeftTime() / (float)SpeedUpUnitTime);
			count = System.Math.Max(0, count);
			return System.Math.Min(count, MaxCanUseCount);
		}
	}

	public void Init(AllianceTechSpeedUpPopup popup, long researchId)
	{
		mPopup = popup;
		mResearchId = researchId;
		RegisterEvents();
	}

	public void Release()
	{
		UnRegisterEvents();
		mPopup = null;
	}

	private void RegisterEvents()
	{
		Oscillator.Instance.secondEvent += OnSecondTrigger;
		DBManager.inst.DB_Alliance.onDataChanged += OnAllianceDataChanged;
	}

	private void UnRegisterEvents()
	{
		Oscillator.Instance.secondEvent -= OnSecondTrigger;
		DBManager.inst.DB_Alliance.onDataChanged -= OnAllianceDataChanged;
	}

	private void InitDatas()
	{
		var data = ConfigManager.inst.DB_GameConfig.GetData("alliance_research_duration_speedup_credit_cost");
		if (data != null)
		{
			mFundUnit = data.ValueInt;
		}
		data = ConfigManager.inst.DB_GameConfig.GetData("alliance_research_duration_speedup_time");
		if (data != null)
		{
			// The config value is multiplied by 60 to get seconds.
			mSpeedUpUnitTime = data.ValueInt * 60;
		}
	}

	public void OnSecondTrigger(int serverTime)
	{
		if (mPopup == null)
			return;

		if (JobId == 0)
		{
			mPopup.ClosePopup();
			return;
		}

		mPopup.UpdateResearchSlider();

		var curCount = SelectedCount;
		// The selection is capped each tick, so it never stays above what is still needed or
		// affordable.
		curCount = System.Math.Min(curCount, RecommendCount);

		mPopup.FixProgressBar(curCount);

		// A reset requested by an alliance data change is applied on the next tick, after
		// FixProgressBar. This moves the bar back to the recommended count.
		if (mNeedReset)
		{
			mNeedReset = false;
			mPopup.ResetProgressBar();
		}
	}

	public void OnAllianceDataChanged(long allianceId)
	{
		if (mPopup == null)
			return;
		mPopup.UpdateViews();
		mNeedReset = true;
	}

	public long JobId
	{
		get
		{
			long jobId = 0;
			var techData = DBManager.inst.DB_AllianceTech.Get(mResearchId);
			if (techData != null)
			{
				jobId = techData.jobId;
			}
			return jobId;
		}
	}

	public void ReqeustSpeedup()
	{
		var port = MessageHub.inst.GetPortByAction("AllianceTech:speedUp");
		Hashtable postData = Utils.Hash(
			"uid", PlayerData.inst.uid,
			"research_id", mResearchId,
			"amount", SelectedCount
			);
		// On success the popup closes when no units are still recommended, and otherwise the bar
		// resets to the new recommendation. A failed request changes nothing.
		port.SendRequest(postData, (ret, args) => {
			if (ret)
			{
				if (mPopup == null)
					return;

				if (RecommendCount == 0)
				{
					mPopup.ClosePopup();
					return;
				}
				mPopup.ResetProgressBar();
			}
		}, true);
	}
}
