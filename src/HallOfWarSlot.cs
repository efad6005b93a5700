/*
 * Shows one rally in the hall of war list: owner and target names, city names with K, X and Y
 * coordinates, the troop total and a countdown bar for the waiting phase. Setup stores the rally
 * id and refreshes from DB_Rally, and while the slot is enabled it refreshes again whenever
 * DB_Rally reports a change. secondFlag guards a single subscription to the Oscillator second
 * event, which stays on while the rally waits and is dropped once another state is seen.
 */
using System;
using UI;
using UnityEngine;
using DB;

public class HallOfWarSlot : MonoBehaviour
{
	[Serializable]
	protected class Panel
	{
		public UILabel rallyOwnerName;

		public UILabel rallyCityName;

		public UILabel rallyOwnerCoordinateK;

		public UILabel rallyOwnerCoordinateX;

		public UILabel rallyOwnerCoordinateY;

		public UILabel rallyTargetName;

		public UILabel rallyTargetCityName;

		public UILabel rallyTargetCoordinateK;

		public UILabel rallyTargetCoordinateX;

		public UILabel rallyTargetCoordinateY;

		public UILabel troopCount;

		public UISlider marchLeftTimeSlider;

		public UILabel marchLeftTimeText;

		public UIButton BT_detail;
	}

	private long _rallyId;

	private long _rallyWaitStartTime;

	private long _rallyWaitEndTime;

	private DB.RallyData.RallyState state;

	[SerializeField]
	private Panel panel;

	/// <summary>
	/// True while OnSecond is subscribed to the second event; every add and remove checks it so the
	/// handler is never added twice.
	/// </summary>
	private bool secondFlag;

	public void Setup(long rallyId)
	{
		_rallyId = rallyId;
		RefreshData();
	}

	private void RefreshData()
	{
		// An id of -1 means no rally, and the refresh does nothing.
		if (_rallyId != -1)
		{
			DB.RallyData rallyData = DBManager.inst.DB_Rally.Get(_rallyId);
			// When the rally is gone and its detail dialog is the current one, that dialog is
			// closed.
			if (rallyData == null)
			{
				if (UIManager.inst.IsTheCurrentDialog("RallyDlg"))
				{
					UIManager.inst.CloseDlg(null);
				}
				return;
			}
			DB.UserData userData = DBManager.inst.DB_User.Get(rallyData.ownerUid);
			DB.CityData cityData;
			// Names need the user record and city labels also need the city record; anything
			// missing leaves the earlier text.
			if (userData != null)
			{
				panel.rallyOwnerName.text = userData.userName;
				cityData = DBManager.inst.DB_City.Get(rallyData.ownerCityId);
				if (cityData != null)
				{
					panel.rallyCityName.text = cityData.cityName;
					panel.rallyOwnerCoordinateK.text = cityData.cityLocation.K.ToString();
					panel.rallyOwnerCoordinateX.text = cityData.cityLocation.X.ToString();
					panel.rallyOwnerCoordinateY.text = cityData.cityLocation.Y.ToString();
				}
			}
			userData = DBManager.inst.DB_User.Get(rallyData.targetUid);
			if (userData != null)
			{
				panel.rallyTargetName.text = userData.userName;
				cityData = DBManager.inst.DB_City.Get(rallyData.targetCityId);
				if (cityData != null)
				{
					panel.rallyTargetCityName.text = cityData.cityName;
					panel.rallyTargetCoordinateK.text = cityData.cityLocation.K.ToString();
					panel.rallyTargetCoordinateX.text = cityData.cityLocation.X.ToString();
					panel.rallyTargetCoordinateY.text = cityData.cityLocation.Y.ToString();
				}
			}
			_rallyWaitStartTime = rallyData.waitTimeDuration.startTime;
			_rallyWaitEndTime = rallyData.waitTimeDuration.endTime;
			if (rallyData.state == DB.RallyData.RallyState.waitRallying && !secondFlag)
			{
				Oscillator.Instance.secondEvent += OnSecond;
				secondFlag = true;
			}
			panel.troopCount.text = rallyData.totalTroopsCount.ToString();
			state = rallyData.state;
			OnSecond(NetServerTime.inst.ServerTimestamp);
		}
	}

	public void ClickRallyDetailButton()
	{
		UIManager.inst.OpenDlg("RallyDlg", new PopupRallyDlg.Parameter
		{
			rallyId = _rallyId
		}, true, true, true);
	}

	public void ClickDefenseDetailButton()
	{
		UIManager.inst.OpenDlg("DefenseDlg", new PopupDefenseDlg.Parameter
		{
			rallyId = _rallyId
		}, true, true, true);
	}

	public void OnRallyStateChanged(long rallyId)
	{
		// The rally id passed with the change is ignored, and the slot always reloads its own
		// rally.
		RefreshData();
	}

	public void OnSecond(int serverTime)
	{
		if (state == DB.RallyData.RallyState.waitRallying)
		{
			// If the wait end time has passed while the state is still waiting, nothing is redrawn
			// until the state changes.
			if (_rallyWaitEndTime > serverTime)
			{
				panel.marchLeftTimeText.text = Utils.FormatTime(_rallyWaitEndTime - serverTime, false, false, true);
				// Skipping equal start and end avoids dividing by zero. The slider shows the
				// elapsed share: with start 100, end 160 and server time 130, 30 of 60 seconds
				// remain, so the value is 1 - 0.5 = 0.5.
				if (_rallyWaitEndTime != _rallyWaitStartTime)
				{
					panel.marchLeftTimeSlider.value = 1f - Mathf.Clamp01((_rallyWaitEndTime - serverTime) / (float)(_rallyWaitEndTime - _rallyWaitStartTime));
				}
				if (!secondFlag)
				{
					Oscillator.Instance.secondEvent += OnSecond;
					secondFlag = true;
				}
			}
		}
		else
		{
			// Any state other than waiting shows a full bar and drops the tick subscription.
			panel.marchLeftTimeText.text = "Time's up";
			panel.marchLeftTimeSlider.value = 1f;
			if (secondFlag)
			{
				if (Oscillator.IsAvailable)
				{
					Oscillator.Instance.secondEvent -= OnSecond;
				}
				secondFlag = false;
			}
		}
	}

	public void OnEnable()
	{
		DBManager.inst.DB_Rally.onRallyDataChanged += OnRallyStateChanged;
		// Ticks start on enable in any state; if the rally is not waiting, the next OnSecond
		// unsubscribes again.
		if (!secondFlag)
		{
			Oscillator.Instance.secondEvent += OnSecond;
			secondFlag = true;
		}
	}

	public void OnDisable()
	{
		DBManager.inst.DB_Rally.onRallyDataChanged -= OnRallyStateChanged;
		if (secondFlag)
		{
			if (Oscillator.IsAvailable)
			{
				Oscillator.Instance.secondEvent -= OnSecond;
			}
			secondFlag = false;
		}
	}
}
