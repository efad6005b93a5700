/*
 * Lists one day's quests as pooled rows in a scrolling grid. SetData rebuilds only when the day
 * changes: it returns the old rows to the pool, takes one row per configured quest, then
 * repositions the grid and scroll view. Dispose also empties the pool, and GetItem sets it up
 * again on next use.
 */
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

public class SevenDaysQuestDetail:MonoBehaviour
{
	public UIScrollView scrollView;
	public UIGrid grid;
	public SevenDaysQuestRenderer itemPrefab;
    private long  _day;
    private bool _init;
    List<SevenDaysQuestRenderer> _items = new List<SevenDaysQuestRenderer>();
    private GameObjectPool _pool = new GameObjectPool();

	public void SetData(long day)
	{
        if (_day == day)
        {
            return;
        }
        _day = day;
        List<SevenDayQuestInfo> questList = ConfigManager.inst.SevenDayQuests.GetDataByDay(day);
        Clear();
        for (int i = 0; i < questList.Count; i++)
        {
            SevenDaysQuestRenderer onQuest = GetItem();
            onQuest.SetData(questList[i].internalId);
            // Switching the row off and on again reruns its OnDisable and OnEnable, which drop and
            // re-add its data-change handler.
            NGUITools.SetActive(onQuest.gameObject, false);
            NGUITools.SetActive(onQuest.gameObject, true);
        }

        grid.Reposition();
        scrollView.ResetPosition();
	}

    private SevenDaysQuestRenderer GetItem()
    {
        // The pool is set up on first use, and again after Dispose clears _init.
        if (!_init)
        {
            _init = true;
            _pool.Initialize(itemPrefab.gameObject,gameObject);
        }
        GameObject obj = _pool.AddChild(grid.gameObject);
        SevenDaysQuestRenderer item = obj.GetComponent<SevenDaysQuestRenderer>();
        NGUITools.SetActive(obj, true);
        _items.Add(item);
        return item;
    }

    private void Clear()
    {
        for (int i = 0; i < _items.Count; i++)
        {
            _pool.Release(_items[i].gameObject);
        }
        _items.Clear();
    }

    public void Dispose()
    {
        Clear();
        _pool.Clear();
        // SetData compares against _day, so Dispose resets it; reopening on the same day
        // rebuilds the rows.
        _day = 0;
        _init = false;
    }

    public void Hide()
    {
        
    }
}
