/*
 * Dialog showing the player's own tower mine: a level title, gather rate per hour, troops with an
 * embedded march detail popup, the amount gathered so far and the time left. OnShow stores the
 * mine and refreshes everything. After that, a once-per-second event updates the gathered amount
 * and time left until OnHide unsubscribes. The dialog closes itself when the mine is missing or
 * not the player's, or when time runs out.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UI;

public class MerlinTowerResourceInfoDlg : UI.Dialog
{
    public class Parameter : UI.Dialog.DialogParameter
    {
		public MerlinMineData mineData;
    }

    protected class Data
    {
		public MerlinMineData mineData;
		public DB.MarchData marchData;
    }

    [System.Serializable]
    protected class Panel
    {
		public UILabel title;
		public UILabel gatherdCount;
		public UILabel gatherSpeed;
		public UILabel troopCount;
		public UILabel getherTime;
		public MerlinMarchDetailPopup marchDetail;
    }

    [SerializeField]
    Panel panel;

	Data _data = new Data();

	public override void OnShow (UIControler.UIParameter orgParam)
	{
		base.OnShow (orgParam);
		var param = orgParam as MerlinTowerResourceInfoDlg.Parameter;
		if (param != null)
		{
			_data.mineData = param.mineData;
			RefreshPanel();
		}

		// The subscription happens even without a parameter; OnSecond does nothing while mineData
		// is null.
		Oscillator.Instance.secondEvent += OnSecond;
	}

	public override void OnHide (UIControler.UIParameter orgParam)
	{
		base.OnHide (orgParam);
        
        // The Oscillator may already be gone during teardown, so the handler is removed only when
        // it is available.
        if (Oscillator.IsAvailable)
			Oscillator.Instance.secondEvent -= OnSecond;
	}

	public void RefreshPanel()
	{
		var mainInfo = MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo;

		int lv = 0;
		if (mainInfo != null)
			lv = mainInfo.MineLevel;

		Dictionary<string, string> para = new Dictionary<string, string>();
		para.Add("0", lv.ToString());
		panel.title.text = I2.Loc.ScriptLocalization.GetWithPara("tower_enter_mines_button", para, true);

		// The title is set before this check, but a missing mine or one owned by another player
		// closes the dialog.
		if(_data.mineData == null || _data.mineData.uid != PlayerData.inst.uid)
		{
			UIManager.inst.CloseDlg();
			return;
		}

		float gatherSpeed = GetGatherSpeed();
		// Speed is treated as per second; for example, a speed of 5 shows 18000/h.
		panel.gatherSpeed.text = string.Format("{0}/h", Utils.FormatThousands((gatherSpeed*3600).ToString()));

		int total = GetTotalTroopCount(_data.mineData.troops);
		panel.troopCount.text = total.ToString();
		panel.marchDetail.Open(new MerlinMarchDetailPopup.Parameter(){
			troops = _data.mineData.troops,
			withDragon = MerlinTowerPayload.Instance.IsGatherWithDragon
		});

		RefreshGathered();
		RefreshLeftTime();
	}

	void RefreshGathered()
	{
		var mainInfo = MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo;
		
		if(mainInfo != null)
		{
			// Elapsed time is the full gather time minus the time left. For example, with a
			// GratherTime of 3600, a speed of 5 (total 18000) and 900 s left, 2700 s have elapsed,
			// giving 13500 gathered.
			int leftTime = _data.mineData.end_time - NetServerTime.inst.ServerTimestamp;
			int gatherdTime = mainInfo.GratherTime - leftTime;
			int amount = GetTotalResAmount();
			// The 1f forces floating-point division, so the fraction isn't truncated to 0.
			int gatherd = (int)(gatherdTime * 1f / mainInfo.GratherTime * amount);

			panel.gatherdCount.text = Utils.FormatThousands(gatherd.ToString());
		}
		else
		{
			panel.gatherdCount.text = string.Empty;
		}
	}

	void RefreshLeftTime()
	{
		// Time left is clamped at zero, and the dialog closes when it reaches zero.
		int leftTime = Mathf.Max(0, _data.mineData.end_time - NetServerTime.inst.ServerTimestamp);
		panel.getherTime.text = Utils.FormatTime(leftTime, false, false, true);
		if (leftTime == 0) {
			UIManager.inst.CloseDlg();		
		}
	}

	public void OnSecond(int serverTime)
	{
		if (_data.mineData != null) 
		{
			RefreshGathered ();
			RefreshLeftTime ();
		}
	}

	public void OnBackButtonClick()
	{
		UIManager.inst.BackToPreDlg ();
	}

	public void OnCloseButtonClick()
	{
		UIManager.inst.CloseDlg ();
	}

	float GetGatherSpeed()
	{
		var mainInfo = MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo;
		if (mainInfo != null) 
		{
			return mainInfo.Speed;
		}

		return 0;
	}

	int GetTotalResAmount()
	{
		var mainInfo = MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo;
		if (mainInfo != null) 
		{
			return mainInfo.Speed * mainInfo.GratherTime;
		}
		
		return 0;
	}

	/// <summary>
	/// Sums every value of the troops table, whatever its key.
	/// </summary>
	int GetTotalTroopCount(Hashtable ht)
	{
		int total = 0;
		var iter = ht.Values.GetEnumerator ();
		while (iter.MoveNext()) 
		{
			total += Convert.ToInt32(iter.Current);
		}
		return total;
	}
}
