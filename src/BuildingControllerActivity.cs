/*
 * Turns the event-centre building into a board that briefly shows the current time-limited
 * activity's countdown on a randomized schedule. A per-second server-time callback decides when to
 * show or hide the text and refreshes the new-activity flag. Selecting the building loads activity
 * data, then either opens the activity dialog or shows a toast. The extra sign button is appended
 * after the base touch-circle buttons.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using UI;

public class BuildingControllerActivity : BuildingControllerNew 
{
	public const int SHOW_TIME = 5;
	/// <summary>
	/// Seconds until the board next shows; OnSecond replaces it after each show with a random value
	/// from 120 up to 180.
	/// </summary>
	public int UPDATE_TIME_DELAY = 120;
	public Transform activityTextContainer;
	public UILabel activityText;
	public GameObject newFlag;
    public UILabel title; 
	
	private int _updateTime;
	private bool __isShow;
	
	/// <summary>
	/// Setting the flag also shows or hides the text container, so the two never disagree.
	/// </summary>
	private bool _isShow
	{
		get
		{
			return __isShow;
		}
		set
		{
			__isShow = value;
			activityTextContainer.gameObject.SetActive(value);
		}
	}
	
	void OnEnable()
	{
		// The HasSecondEvent guard stops OnEnable and InitBuilding from registering OnSecond
		// twice.
		if (!Oscillator.Instance.HasSecondEvent(OnSecond))
		{
			Oscillator.Instance.secondEvent += OnSecond;
		}
	}

	void OnDisable()
	{
		if (Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= OnSecond;
		}
	}

	public override void InitBuilding()
	{
		base.InitBuilding();
		onBuildingSelected += OnBuildingSelected;
		if ( !Oscillator.Instance.HasSecondEvent(OnSecond))
		{
			Oscillator.Instance.secondEvent += OnSecond;
		}
		activityText.text = string.Empty;
		_isShow = false;
        if (title != null)
        {
            title.text = ScriptLocalization.Get("event_center_name",true);
        }
	}

	public override void Dispose()
	{
		base.Dispose();
		onBuildingSelected -= OnBuildingSelected;
		if (Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= OnSecond;
		}
	}

    public override void AddActionButton(ref System.Collections.Generic.List<CityCircleBtnPara> ftl)
    {
        // The base call must run first because it assigns CCBPair, which the sign lookup reads.
        base.AddActionButton(ref ftl);

        ftl.Add(CCBPair["sign"]);
    }

	void OnBuildingSelected()
	{
		// The click analytics event is sent only outside the editor.
		if ( !Application.isEditor)
		{
			var c1 = new BIClick{ key = "Activity" , value = "click"};
			BIFormat f = new BIFormat(){ d_c1 = c1}; 
			string json = Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(f);
			Funplus.FunplusBi.Instance.TraceEvent("clickbuilding", json);
		}
		
		ActivityManager.Intance.LoadTimeLimitActivityData(LoadDataCallBack);
	}

	private void LoadDataCallBack()
	{
        AudioManager.Instance.PlaySound("sfx_city_click_event_center", false);
	    if (ActivityManager.Intance.isActivityExist)
	    {
	        UIManager.inst.OpenDlg("Activity/ActivityMainDlg", null, true, true, true);
	    }
	    else
	    {
            string text = ScriptLocalization.Get("event_not_started_description", true);
            UIManager.inst.toast.Show(text, null, 3f, false);
	    }
	}

	public void OnShowActivity()
	{
		ActivityManager.Intance.LoadTimeLimitActivityData(LoadDataCallBack);
	}

	public void OnSecond(int serverTime)
	{
		// With _updateTime starting at 0, the first tick past 120 resets the cycle. After a reset
		// at t = 1000 with a new delay of 150, the board shows until t = 1005 and next resets
		// after t = 1150.
		if (serverTime - _updateTime > UPDATE_TIME_DELAY)
		{
			_updateTime = serverTime;
			UPDATE_TIME_DELAY = (int)(Random.value * 60 + 120);
		}
		if (null != newFlag)
		{
			newFlag.SetActive(ActivityManager.Intance.HasNewActivty);
		}
		if (serverTime - _updateTime <= SHOW_TIME)
		{
			ShowBoard();
		}
		else
		{
			HideBoard();
		}
	}

	public void ShowBoard()
	{
		// Text is built only when the board goes from hidden to shown, so the countdown stays
		// fixed for the few seconds it is visible.
		if ( !_isShow)
		{
			RoundActivityData data = ActivityManager.Intance.CurrentTimeLimitActivity;
			if (null != data)
			{
				_isShow = true;
				var config = ConfigManager.inst.DB_ActivityMainSub.GetData(data.CurrentRound.ActivitySubConfigID);
				var mainConfig = ConfigManager.inst.DB_ActivityMain.GetData(config.ActivityMainID);
				// Before the start time the text counts down to the start; before the end time it
				// counts down to the end.
				if (NetServerTime.inst.ServerTimestamp < data.StartTime)
				{
					var paraDic = new Dictionary<string, string>();
					paraDic.Add("1", mainConfig.LocalName);
					paraDic.Add("2", Utils.FormatTime1(data.StartTime - NetServerTime.inst.ServerTimestamp));
					paraDic.Add("3", Utils.XLAT("event_scrolling_begin"));
					activityText.text = ScriptLocalization.GetWithPara("event_scrolling_event_time", paraDic, true);
				}
				else if (NetServerTime.inst.ServerTimestamp < data.EndTime)
				{
					var paraDic = new Dictionary<string, string>();
					paraDic.Add("1", mainConfig.LocalName);
					paraDic.Add("2", Utils.FormatTime1(data.EndTime - NetServerTime.inst.ServerTimestamp));
					paraDic.Add("3", Utils.XLAT("event_scrolling_finish"));
					activityText.text = ScriptLocalization.GetWithPara("event_scrolling_event_time", paraDic, true);
				}
			}
		}
	}

	public void HideBoard()
	{
		if (_isShow)
		{
			_isShow = false;
		}
	}
}
