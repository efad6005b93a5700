/*
 * Popup for spending alliance fund to speed up a research job. It keeps no counts of its own and
 * reads every value from the AllianceTechSpeedUpLogic singleton. OnOpen binds the singleton with
 * the research id from Parameter, OnShow sets the bar to the recommended count, and OnClose
 * releases the binding. The logic calls back into UpdateViews, ResetProgressBar, FixProgressBar
 * and ClosePopup on ticks, data changes and request results.
 */
using UnityEngine;
using UI;

public class AllianceTechSpeedUpPopup : Popup
{
	[SerializeField]
	private UISlider _researchSlider;
	[SerializeField]
	private UILabel _reserchTime;
	[SerializeField]
	private UILabel _fundValue;
	[SerializeField]
	private UILabel _speedUpTime;
	[SerializeField]
	private UIButton _confirmButton;
	[SerializeField]
	private AllianceTechSpeedUpProgressBar _progressBar;

    AllianceTechSpeedUpLogic mLogic;

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);
		// orgParam is expected to be a Parameter, since researchId is read from it without a
		// check.
		var param = orgParam as Parameter;
		var researchId = param.researchId;

		mLogic = AllianceTechSpeedUpLogic.Instance;
		mLogic.Init(this, researchId);
	}

	public override void OnClose(UIControler.UIParameter orgParam)
	{
		base.OnClose(orgParam);
		mLogic.Release();
		mLogic = null;
	}

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		InitViews();
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
	}

	public void OnCloseButtonClicked()
	{
		ClosePopup();
	}

	public void OnSpeedUpConfirmClicked()
	{
		mLogic.ReqeustSpeedup();
	}

	private void InitViews()
	{
		// Moving the bar sets SelectedCount on the logic, and that setter calls UpdateViews.
		_progressBar.onValueChanged = OnSelectCountChanged;
		_progressBar.Init(mLogic.RecommendCount, mLogic.RecommendCount);
		UpdateViews();
	}

	public void ResetProgressBar()
	{
		_progressBar.Init(mLogic.RecommendCount, mLogic.RecommendCount);
	}

	/// <summary>
	/// The bar keeps the given selection while its maximum follows the current recommendation.
	/// </summary>
	public void FixProgressBar(long curCount)
	{
		_progressBar.Init(curCount, mLogic.RecommendCount);
	}

	private void OnSelectCountChanged(long count)
	{
		mLogic.SelectedCount = count;
	}

	public void UpdateViews()
	{
		UpdateResearchSlider();
		_fundValue.text = string.Format("{0}/{1}", mLogic.FundSelected, mLogic.FundTotal);
		_speedUpTime.text = Utils.FormatTime1(mLogic.SpeedUpTime);
		// The fund text turns red when no units can be recommended, either because no job is found
		// or because the fund is below one unit.
		if (mLogic.RecommendCount > 0)
		{
			_fundValue.color = Color.white;
		}
		else
		{
			_fundValue.color = Color.red;
		}
		// Confirm is enabled only for a nonzero selection.
		_confirmButton.isEnabled = mLogic.FundSelected > 0;
	}

	public void UpdateResearchSlider()
	{
		var job = JobManager.Instance.GetJob(mLogic.JobId);
		if (job == null)
			return;
		
		_reserchTime.text = Utils.FormatTime(job.LeftTime()>0? job.LeftTime() : 0, false, false, true);
		// The slider shows elapsed time as a fraction, clamped to 0 to 1.
		_researchSlider.value = Mathf.Clamp01(1.0f - job.LeftTime() / (float)job.Duration());
	}

    public void ClosePopup()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

	public class Parameter : Popup.PopupParameter
	{
		public long researchId;
	}
}
