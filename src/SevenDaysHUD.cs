/*
 * Drives the seven-day event button on the HUD. It hides the button when fewer than seven days are
 * configured, lights a red point when any day has a finished store or quest flag, and shows a
 * countdown to the end of day seven. Data-change events rerun UpdateUI and the per-second event
 * reruns RefreshTime; OnEnable subscribes both and OnDisable drops them.
 */
using DB;
using I2.Loc;
using UI;
using UnityEngine;


public class SevenDaysHUD : MonoBehaviour
{
	public GameObject rootNode;
	public GameObject redPoint;
	public UILabel remainTime;

	void Start()
	{
		rootNode.SetActive(false);
		UpdateUI();
	}

	

	void UpdateUI()
	{
		// Day 7 is the last day, and the expiry of its record decides whether the whole event is
		// over.
		int sevenConfigId = 7;
		int totalDays = DBManager.inst.DB_SevenDays.TotalDays;
		if(totalDays<sevenConfigId)
		{
			NGUITools.SetActive(rootNode,false);
			return;
		}

		int day = 1;
		bool show = false;
		bool questStatus = false;
		// The loop stops at the first day with a finished flag. questStatus then holds that day's
		// quest flag, or the flag of the last day checked when no day is found.
		for (int i = 0; i < totalDays; i++)
		{			
			bool activeStatus = false;
			activeStatus = DBManager.inst.DB_SevenDays.IsFinih(day);
			questStatus = DBManager.inst.DB_SevenQuests.IsFinish(day);

			if (activeStatus || questStatus)
			{
				show = true;
				break;
			}
			day++;
		}

		NGUITools.SetActive(redPoint.gameObject,show);
		DB.SevenDaysData sevenData = DBManager.inst.DB_SevenDays.GetSevenDaysData(sevenConfigId);
		if(sevenData!=null && sevenData.IsExpired)
		{
			NGUITools.SetActive(rootNode,false);
			NGUITools.SetActive(rootNode,questStatus);
		}
		else
		{
			NGUITools.SetActive(rootNode,true);
		}
		RefreshTime();
	}

	void RefreshTime()
	{
		int sevenConfigId = 7;
		SevenDaysData sevenData = DBManager.inst.DB_SevenDays.GetSevenDaysData(sevenConfigId);
		if (sevenData == null)
		{
			return;
		}
		if (sevenData.IsExpired)
		{
			remainTime.text = ScriptLocalization.Get("id_finished", true);
			return;
		}

		// Remaining time is the current day's seconds plus whole days up to day seven: on day 3
		// with 3600 seconds left, that is 3600 + 4 * 86400 = 349200. When the current day has no
		// record, a full day is assumed.
		long currentDay = DBManager.inst.DB_SevenDays.GetCurrentDay();
		int totalDay = 7;
		long remainTimeNum = 24*3600;
		SevenDaysData currentSevenData = DBManager.inst.DB_SevenDays.GetSevenDaysData(currentDay);
		if (currentSevenData != null)
		{
			remainTimeNum = currentSevenData.RemainTime;
		}
		remainTimeNum += (totalDay-currentDay)*24*3600;
		// Once time runs out, the per-second updates are dropped; OnEnable adds them back.
		if (remainTimeNum <= 0)
		{
			remainTime.text = ScriptLocalization.Get("id_finished", true);
			if (Oscillator.IsAvailable)
			{
				Oscillator.Instance.secondEvent-=OnSecondEvent;
			}
			return;
		}
		remainTime.text = Utils.FormatTime(remainTimeNum);
	}


	/// <summary>
	/// 点击
	/// </summary>
	public void OnClickHandler()
	{
		UIManager.inst.OpenDlg("Activity/SevenDaysEventDlg");
	}

	void OnEnable()
	{
		AddEventHandler();
	}

	void OnDataChange(long configId)
	{
		UpdateUI();
	}

	void OnSecondEvent(int time)
	{
		RefreshTime();
	}

	void AddEventHandler()
	{
		DBManager.inst.DB_SevenDays.onDataChanged += OnDataChange;
		DBManager.inst.DB_SevenQuests.onDataChanged += OnDataChange;
		// HasSecondEvent keeps a repeated OnEnable from adding the handler twice.
		if (!Oscillator.Instance.HasSecondEvent(OnSecondEvent))
		{
			Oscillator.Instance.secondEvent += OnSecondEvent;
		}
	}

	void RemoveEventHandler()
	{
		DBManager.inst.DB_SevenDays.onDataChanged -= OnDataChange;
		DBManager.inst.DB_SevenQuests.onDataChanged -= OnDataChange;
		if (Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= OnSecondEvent;
		}
	}


	void OnDisable()
	{
		if (GameEngine.IsAvailable && GameEngine.IsReady() && !GameEngine.IsShuttingDown)
		{
			RemoveEventHandler();
		}
	}
}
