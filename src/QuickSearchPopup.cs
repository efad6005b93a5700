/*
 * A popup that lists nearby monsters and camps returned by the "map:findNearbyMonster" request,
 * split by category toggles: tab 0 shows Encounter tiles and tab 1 shows GveCamp tiles. OnShow
 * resets state, checks the first toggle and sends the request, and the reply fills
 * m_SearchedResults and draws the selected tab. Each redraw returns all rows to the pool, sorts by
 * level, builds rows for the current tab, counts both kinds and shows a tip when the tab is empty.
 * m_ItemDict keys the shown rows by tile location.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class QuickSearchPopup : Popup
{
	public UIScrollView m_ScrollView;

	public UIGrid m_Grid;

	public UIToggle[] m_Categories;

	public GameObject[] m_Tips;

	public GameObject m_ItemPrefab;

	public GameObject m_ItemRoot;

	/// <summary>
	/// -1 means no tab has been drawn, so the next checked toggle always counts as a change.
	/// </summary>
	private int m_SelectedIndex = -1;

	private Dictionary<Coordinate, QuickSearchItemRenderer> m_ItemDict = new Dictionary<Coordinate, QuickSearchItemRenderer>();

	private List<DB.QuickSearchResultDB> m_SearchedResults = new List<DB.QuickSearchResultDB>();

	private GameObjectPool m_ItemPool = new GameObjectPool();

	private int m_GveNum;

	private int m_MonsterNum;

	/// <summary>
	/// Stays false until the reply arrives, so the empty-tab tip is not shown before results exist.
	/// </summary>
	private bool isSearchedDataReady;

	public override void OnShow(UIControler.UIParameter orgParam = null)
	{
		base.OnShow(orgParam);
		// The pool is set up before any row is requested.
		m_ItemPool.Initialize(m_ItemPrefab, m_ItemRoot);
		m_SelectedIndex = -1;
		isSearchedDataReady = false;
		m_Categories[0].Set(true);
		ClearTabPageInfo();
		GetSearchedResults();
	}

	public override void OnHide(UIControler.UIParameter orgParam = null)
	{
		base.OnHide(orgParam);
		m_SearchedResults.Clear();
		ClearData();
	}

	public void OnToggleValueChanged()
	{
		int selectedIndex = GetSelectedIndex();
		// Redraws only when a different tab is checked. The -1 that GetSelectedIndex returns when
		// no toggle is checked is ignored.
		if (selectedIndex != m_SelectedIndex && selectedIndex >= 0)
		{
			m_SelectedIndex = selectedIndex;
			UpdateTabPageInfo(m_SelectedIndex);
		}
	}

	public void OnCloseButtonPressed()
	{
		UIManager.inst.ClosePopup(base.ID);
	}

	private int GetSelectedIndex()
	{
		// Returns the first checked toggle in array order.
		for (int i = 0; i < m_Categories.Length; i++)
		{
			if (m_Categories[i].value)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// m_SearchedResults is cleared before each response's results are added; OnHide also clears
	/// it. The list is built only on success, and the selected tab is drawn then.
	/// </summary>
	private void GetSearchedResults()
	{
		// A failed reply leaves the list and page unchanged. The payload is read as an ArrayList,
		// and each entry is decoded into a QuickSearchResultDB.
		MessageHub.inst.GetPortByAction("map:findNearbyMonster").SendRequest(null, delegate(bool ret, object data)
		{
			if (ret)
			{
				ArrayList results = data as ArrayList;
				m_SearchedResults.Clear();
				for (int i = 0; i < results.Count; i++)
				{
					DB.QuickSearchResultDB searchedResult = new DB.QuickSearchResultDB();
					searchedResult.Decode(results[i]);
					m_SearchedResults.Add(searchedResult);
				}
				isSearchedDataReady = true;
				// The tab is read again here because the user may have switched tabs while waiting
				// for the reply.
				m_SelectedIndex = GetSelectedIndex();
				UpdateTabPageInfo(m_SelectedIndex);
			}
		});
	}

	private void UpdateTabPageInfo(int selectedIndex)
	{
		ClearTabPageInfo();
		// Sorts in place by ascending resource_level, so rows appear lowest level first. List.Sort
		// is not stable, so results with equal levels may change order.
		m_SearchedResults.Sort((DB.QuickSearchResultDB a, DB.QuickSearchResultDB b) => a.resource_level.CompareTo(b.resource_level));
		for (int i = 0; i < m_SearchedResults.Count; i++)
		{
			ShowSearchedResultItems(selectedIndex, m_SearchedResults[i]);
			if (m_SearchedResults[i].resource_type == (int)TileType.Encounter)
			{
				// Both counts cover all results, not just the shown tab. ClearTabPageInfo resets
				// them to zero at the start of each redraw.
				m_MonsterNum++;
			}
			else if (m_SearchedResults[i].resource_type == (int)TileType.GveCamp)
			{
				m_GveNum++;
			}
		}
		// The tip appears only after the reply, when nothing was found or the current tab's kind
		// has no results. For example, 3 encounters and 0 camps on tab 1 show tip 1.
		if ((m_SearchedResults.Count == 0 || (m_MonsterNum <= 0 && selectedIndex == 0) || (m_GveNum <= 0 && selectedIndex == 1)) && isSearchedDataReady)
		{
			UpdateTipInfo(selectedIndex);
		}
		Reposition();
	}

	private void ClearTabPageInfo()
	{
		for (int i = 0; i < m_Tips.Length; i++)
		{
			m_Tips[i].gameObject.SetActive(false);
		}
		ClearData();
	}

	private void UpdateTipInfo(int selectedIndex)
	{
		// Indexes outside the range, including -1, show no tip.
		if (selectedIndex < m_Categories.Length && selectedIndex >= 0)
		{
			m_Tips[selectedIndex].gameObject.SetActive(true);
		}
	}

	private void ShowSearchedResultItems(int selectedIndex, DB.QuickSearchResultDB sr)
	{
		if (CanItemShow(selectedIndex, sr))
		{
			QuickSearchItemRenderer item = CreateItemRenderer(selectedIndex, sr);
			// Dictionary.Add throws ArgumentException if two shown results share a location.
			m_ItemDict.Add(sr.location, item);
		}
	}

	private QuickSearchItemRenderer CreateItemRenderer(int index, DB.QuickSearchResultDB sr)
	{
		// Rows come from the pool under the grid and are activated before SetData fills them.
		GameObject newItem = m_ItemPool.AddChild(m_Grid.gameObject);
		newItem.SetActive(value: true);
		QuickSearchItemRenderer render = newItem.GetComponent<QuickSearchItemRenderer>();
		render.SetData(index, sr);
		return render;
	}

	private bool CanItemShow(int selectedIndex, DB.QuickSearchResultDB searchedResult)
	{
		if ((selectedIndex == 0 && searchedResult.resource_type == (int)TileType.Encounter) || (selectedIndex == 1 && searchedResult.resource_type == (int)TileType.GveCamp))
		{
			return true;
		}
		return false;
	}

	private void Reposition()
	{
		// After the grid is laid out and the scroll view is reset, the scroll view object is
		// turned off and on again.
		m_Grid.repositionNow = true;
		m_Grid.Reposition();
		m_ScrollView.ResetPosition();
		m_ScrollView.gameObject.SetActive(value: false);
		m_ScrollView.gameObject.SetActive(value: true);
	}

	private void ClearData()
	{
		// Each row is deactivated and returned to the pool before the dictionary is emptied, and
		// both counters are reset for the next count.
		foreach (KeyValuePair<Coordinate, QuickSearchItemRenderer> pair in m_ItemDict)
		{
			GameObject item = pair.Value.gameObject;
			item.SetActive(value: false);
			m_ItemPool.Release(item);
		}
		m_ItemDict.Clear();
		m_ItemPool.Clear();
		m_MonsterNum = 0;
		m_GveNum = 0;
	}
}
