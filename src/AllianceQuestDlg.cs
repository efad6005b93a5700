/*
 * Lists the alliance timer quests in a scrollable table and shows a countdown to the next refresh.
 * StartLoadAllainceQuest requests the quests from the server, stores the reply in the local
 * timer-quest store and rebuilds the rows. Rows come from a pool that is set up on the first
 * UpdateUI. While the list is shown, any quest created in or removed from the store rebuilds it,
 * and the countdown is updated every second. Clear returns the rows to the pool and drops those
 * subscriptions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using DB;
using UI;

public class AllianceQuestDlg : MonoBehaviour
{

	public UILabel refreshTimeLabel;

	public UIButton refresh;

	public UIScrollView scroll;

	public UITable container;

	public AllianceQuestItemRenderer itemPrefab;

	public GameObject itemRoot;

	bool init = false;
	GameObjectPool pool = new GameObjectPool();
	List<AllianceQuestItemRenderer> items = new List<AllianceQuestItemRenderer>();
	/// <summary>
	/// Each row's own Clear runs before the row goes back to the pool, so the row drops its reward
	/// slots and event handlers first.
	/// </summary>
	public void Clear()
	{
		foreach(var item in items)
		{
            item.Clear();
			pool.Release(item.gameObject);
		}
		items.Clear();
		RemoveEventHandler();
	}

    //--------------button event-----------------------------
    public void OnClickRefresh()
    {
        string titleText = "????";
        string itemNeed = "????";
        titleText = "Alliance";
        itemNeed = "shopitem_alliance_quest_refresh";
        UIManager.inst.OpenPopup("QuestRefreshPopup", new QuestRefreshDlg.Parameter
        {
            titleText = titleText,
            itemNeed = itemNeed,
        });
    }

    public void StartLoadAllainceQuest()
    {
        MessageHub.inst.GetPortByAction("Quest:loadAllianceQuest").SendRequest(null, OnReceivedAllianceQuests, true);
    }

    private void OnReceivedAllianceQuests(bool success, object result)
    {
        // On failure nothing is stored and the current rows stay as they are.
        if (success)
        {
            DBManager.inst.DB_Local_TimerQuest.UpdateDatas(result, NetServerTime.inst.ServerTimestamp);
            UpdateUI();
        }
    }


    public void UpdateUI()
    {
        if (!init)
        {
            init = true;
            pool.Initialize(itemPrefab.gameObject, itemRoot);
        }
        // Clear also removes the handlers, so the AddEventHandler that follows keeps a single
        // subscription per event however often UpdateUI runs.
        Clear();
        AddEventHandler();
        long updateStartID = -1;
        // One row is made per key, in the order GetTotalQuests returns them.
        var keys = DBManager.inst.DB_Local_TimerQuest.GetTotalQuests();
        for (int i = 0; i < keys.Count; i++)
        {
            long key = keys[i];
            var orderTimerQuest = DBManager.inst.DB_Local_TimerQuest.Get(key);
            if (orderTimerQuest.jobId > 0)
                updateStartID = key;
            GameObject child = pool.AddChild(container.gameObject);
            child.SetActive(true);
            AllianceQuestItemRenderer item = child.GetComponent<AllianceQuestItemRenderer>();
            item.SetData(key);
            
            items.Add(item);
        }
        container.repositionNow = true;
        container.Reposition();
        this.scroll.ResetPosition();
        // Turning the scroll view's object off and on again runs its disable and enable handling
        // after the repositioning.
        NGUITools.SetActive(scroll.gameObject,false);
        NGUITools.SetActive(scroll.gameObject,true);
        // Fills the countdown right away instead of waiting for the first second tick.
        Refresh();
    }

    private void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += new System.Action<int>(RefreshTime);
        DBManager.inst.DB_Local_TimerQuest.onDataRemoved += new Action(RefreshQuestDataOnRemove);
        DBManager.inst.DB_Local_TimerQuest.onDataCreated += new Action<long>(RefreshQuestData);
    }

    private void RefreshQuestDataOnRemove()
    {
        this.UpdateUI();
    }

    private void RefreshQuestData(long id)
    {
        this.UpdateUI();
    }

    private void RefreshTime(int time)
    {
        Refresh();
    }

    /// <summary>
    /// The countdown runs to an 8-hour boundary shifted back by 4 hours. For example, at timestamp
    /// 36000 the next boundary is 57600, which gives 21600, minus 14400 = 7200 seconds shown.
    /// More than 4 hours after a boundary the result would be negative, so it wraps by 8 hours.
    /// </summary>
    private void Refresh()
    {
        int timeMax = 8 * 60 * 60;
        int currentTime = NetServerTime.inst.ServerTimestamp;
        int nextRefrshTime1 = currentTime / timeMax;
        int nextRefrshTime2 = (nextRefrshTime1 + 1) * timeMax - NetServerTime.inst.ServerTimestamp;
        int nextRefrshTime3 = nextRefrshTime2-4*60*60;
        if (nextRefrshTime3 < 0)
            nextRefrshTime3 += timeMax;
        refreshTimeLabel.text = Utils.FormatTime(nextRefrshTime3, false, false, true);
    }

    private void RemoveEventHandler()
    {
        // The oscillator may no longer exist when this runs, so it is checked first; the store
        // events are removed either way. A new delegate built from the same method compares equal,
        // so -= removes the earlier subscription.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= new System.Action<int>(RefreshTime);
        }
        DBManager.inst.DB_Local_TimerQuest.onDataRemoved -= new Action(RefreshQuestDataOnRemove);
        DBManager.inst.DB_Local_TimerQuest.onDataCreated -= new Action<long>(RefreshQuestData);
    }
}
