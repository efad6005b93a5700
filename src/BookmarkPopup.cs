/*
 * Lists the player's bookmarks filtered by category tab, with select-all and batch delete. OnShow
 * subscribes to the bookmark store's remove and update events and checks the first tab.
 * OnToggleValueChanged then rebuilds the rows from the store, keeping them in m_ItemDict by
 * coordinate and taking their objects from a pool. Row checkboxes report back through
 * OnItemSelectChanged, which updates the selected count and the select-all toggle. A delete sends
 * the checked coordinates to the server, and rows go away only when the store raises its remove
 * event; OnHide unsubscribes and returns every row to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Logic;
using UI;
using UnityEngine;

/// <summary>
/// 书签界面
/// </summary>
public class BookmarkPopup : Popup
{
	public const string TOAST = "toast_bookmark_success";

	public UIScrollView m_ScrollView;
	public UIGrid m_Grid;
	/// <summary>
	/// Tab order sets the filter in CanShow: 0 shows all, then location, fav and camp.
	/// </summary>
	public UIToggle[] m_Categories;
	public GameObject m_ItemPrefab;
	public GameObject m_ItemRoot;
	public GameObject m_Tip;
	public UIToggle m_All;
	/// <summary>
	/// Shows how many rows are currently checked.
	/// </summary>
	public UILabel m_Count;

	/// <summary>
	/// 单元格缓存
	/// </summary>
	private Dictionary<Coordinate, BookmarkItemRenderer> m_ItemDict = new Dictionary<Coordinate, BookmarkItemRenderer>();

	/// <summary>
	/// 单元格对象池
	/// </summary>
	private GameObjectPool m_ItemPool = new GameObjectPool();

	/// <summary>
	/// 当前选择分类下标
	/// </summary>
	private int m_SelectedIndex = -1;

	/// <summary>
	/// 全选设置中
	/// </summary>
	private bool m_SettingAll = false;

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);

		DB.DBManager.inst.DB_Bookmark.onDataReomve += OnBookmarkDataRemove;
		DB.DBManager.inst.DB_Bookmark.onDataUpdated += OnBookmarkDataUpdated;

		m_ItemPool.Initialize(m_ItemPrefab, m_ItemRoot);

		// Reset to -1 so the first tab, once checked, differs from the stored index and
		// OnToggleValueChanged rebuilds the list.
		m_SelectedIndex = -1;
		m_Categories[0].Set(true);
		m_All.Set(false);
		m_Count.text = "0";
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);

		// Unsubscribing here stops store events from reaching a hidden popup whose rows have gone
		// back to the pool.
		DB.DBManager.inst.DB_Bookmark.onDataReomve -= OnBookmarkDataRemove;
		DB.DBManager.inst.DB_Bookmark.onDataUpdated -= OnBookmarkDataUpdated;

		ClearData();
		m_ItemPool.Clear();
	}

	/// <summary>
	/// 点击关闭
	/// </summary>
	public void OnCloseButtonPressed()
	{
		UIManager.inst.ClosePopup(ID);
	}

	/// <summary>
	/// 当分类标签改变时
	/// </summary>
	public void OnToggleValueChanged()
	{
		int index = GetSelectedIndex();

		// Reporting the same tab again does not rebuild the list, so the current checks stay.
		if (index != m_SelectedIndex)
		{
			m_SelectedIndex = index;
			// Switching tabs clears the checks, so select-all and the count are reset to match.
			m_All.Set(false);
			m_Count.text = "0";
			UpdateData(m_SelectedIndex);
		}
	}

	/// <summary>
	/// 点击全选
	/// </summary>
	public void OnAllChanged()
	{
		var itor = m_ItemDict.GetEnumerator();
		m_SettingAll = true;
		while (itor.MoveNext())
		{
			// Setting Selected fires each row's callback, which skips UpdateSelection while
			// select-all is being applied; the count below is then written once.
			itor.Current.Value.Selected = m_All.value;
		}
		m_SettingAll = false;

		int count = SelectCount;
		m_Count.text = count.ToString();
	}

	/// <summary>
	/// 点击删除按钮
	/// </summary>
	public void OnDeleteClick()
	{
		int count = SelectCount;

		// Nothing is sent when no row is checked.
		if (count > 0)
		{
			Hashtable data = new Hashtable();
			data["uid"] = PlayerData.inst.uid;

			ArrayList coordinates = new ArrayList();
			var itor = m_ItemDict.GetEnumerator();
			while (itor.MoveNext())
			{
				if (itor.Current.Value.Selected)
				{
					DB.Bookmark bookmark = itor.Current.Value.Bookmark;
					ArrayList coordinate = new ArrayList();
					coordinate.Add(bookmark.coordinate.K);
					coordinate.Add(bookmark.coordinate.X);
					coordinate.Add(bookmark.coordinate.Y);
					coordinates.Add(coordinate);
				}
			}
			// Each checked row adds a three-element list of K, X and Y in that order. Two checked
			// rows, for example, give a list of two such lists, which is serialised to JSON.
			data["coords"] = Utils.Object2Json(coordinates);

			// No reply callback is given: rows are removed one by one through OnBookmarkDataRemove
			// when the store drops the data.
			MessageHub.inst.GetPortByAction("Player:deleteMultiBookmarks").SendRequest(data, null);
		}
	}

	/// <summary>
	/// 获取选中个数
	/// </summary>
	private int SelectCount
	{
		get
		{
			int count = 0;
			var itor = m_ItemDict.GetEnumerator();
			while (itor.MoveNext())
			{
				if (itor.Current.Value.Selected)
				{
					++count;
				}
			}
			return count;
		}
	}

	/// <summary>
	/// 获取选择的下标
	/// </summary>
	/// <returns></returns>
	private int GetSelectedIndex()
	{
		for (int i = 0; i < m_Categories.Length; ++i)
		{
			if (m_Categories[i].value)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// 清除数据
	/// </summary>
	private void ClearData()
	{
		foreach (var tmp in m_ItemDict)
		{
			GameObject cachedObj = tmp.Value.gameObject;
			cachedObj.SetActive(false);
			m_ItemPool.Release(cachedObj);
		}
		m_ItemDict.Clear();
	}

	/// <summary>
	/// 刷新Tip
	/// </summary>
	private void UpdateTip()
	{
		// The empty-list tip is shown only when no rows are shown.
		m_Tip.SetActive(m_ItemDict.Count == 0);
	}

	/// <summary>
	/// 刷新界面
	/// </summary>
	private void UpdateData(int index)
	{
		// Every rebuild first returns all current rows to the pool, so checks are lost.
		ClearData();

		foreach (var bookmark in DB.DBManager.inst.DB_Bookmark.data.Values)
		{
			// Filters on m_SelectedIndex, which the only caller passes in as index as well.
			if (CanShow(m_SelectedIndex, bookmark))
			{
				BookmarkItemRenderer itemRenderer = CreateItemRenderer(index, bookmark);
				// Coordinates are the keys, so Dictionary.Add throws if two stored bookmarks share
				// one.
				m_ItemDict.Add(bookmark.coordinate, itemRenderer);
			}
		}

		UpdateTip();
		Reposition();
	}

	/// <summary>
	/// 数据被删除时
	/// </summary>
	/// <param name="bookmark"></param>
	private void OnBookmarkDataRemove(DB.Bookmark bookmark)
	{
		BookmarkItemRenderer itemRenderer = null;
		// Finds the row by coordinate, the same key used when rows were added.
		m_ItemDict.TryGetValue(bookmark.coordinate, out itemRenderer);
		m_ItemDict.Remove(bookmark.coordinate);

		GameObject cachedObj = itemRenderer.gameObject;
		cachedObj.SetActive(false);
		m_ItemPool.Release(cachedObj);

		// Recounts after the removal, so select-all and the count reflect only the remaining rows.
		UpdateSelection();
		UpdateTip();
		Reposition();
	}

	/// <summary>
	/// 数据被修改时
	/// </summary>
	/// <param name="bookmark"></param>
	private void OnBookmarkDataUpdated(DB.Bookmark bookmark)
	{
		BookmarkItemRenderer itemRenderer;
		m_ItemDict.TryGetValue(bookmark.coordinate, out itemRenderer);
		// Only the row's display is refreshed; the row is not filtered again or re-sorted, even if
		// its type or name changed.
		itemRenderer.UpdateUI();

		UpdateTip();
	}

	/// <summary>
	/// 创建单元格
	/// </summary>
	/// <param name="index"></param>
	/// <param name="bookmark"></param>
	/// <returns></returns>
	private BookmarkItemRenderer CreateItemRenderer(int index, DB.Bookmark bookmark)
	{
		// The pooled object is placed under the grid so the grid lays it out.
		GameObject cachedObj = m_ItemPool.AddChild(m_Grid.gameObject);
		cachedObj.SetActive(true);

		BookmarkItemRenderer itemRenderer = cachedObj.GetComponent<BookmarkItemRenderer>();
		itemRenderer.SetData(bookmark, OnItemSelectChanged);

		return itemRenderer;
	}

	/// <summary>
	/// 更新选择
	/// </summary>
	private void UpdateSelection()
	{
		int count = SelectCount;
		// Select-all is checked only if at least one row exists and every row is checked; an empty
		// list gives 0 > 0, which is false.
		m_All.Set(count > 0 && count == m_ItemDict.Count);
		m_Count.text = count.ToString();
	}

	/// <summary>
	/// 当单元格选中改变时
	/// </summary>
	private void OnItemSelectChanged()
	{
		// While OnAllChanged is setting every row, per-row recounts are skipped.
		if (m_SettingAll)
		{
			return;
		}
		UpdateSelection();
	}

	/// <summary>
	/// 定位
	/// </summary>
	private void Reposition()
	{
		// The grid is told to sort with Compare before it lays out the rows.
		m_Grid.sorting = UIGrid.Sorting.Custom;
		m_Grid.onCustomSort = Compare;
		m_Grid.Reposition();

		m_ScrollView.ResetPosition();

		m_ScrollView.gameObject.SetActive(false);
		m_ScrollView.gameObject.SetActive(true);
	}

	/// <summary>
	/// 自定义排序
	/// </summary>
	/// <param name="x"></param>
	/// <param name="y"></param>
	/// <returns></returns>
	private static int Compare(Transform x, Transform y)
	{
		BookmarkItemRenderer itemRendererX = x.GetComponent<BookmarkItemRenderer>();
		BookmarkItemRenderer itemRendererY = y.GetComponent<BookmarkItemRenderer>();

		// Newest first by ctime: x at 100 and y at 200 gives 200 - 100 = 100, a positive value, so
		// y comes before x. The long difference is cast to int.
		return (int)(itemRendererY.Bookmark.ctime - itemRendererX.Bookmark.ctime);
	}

	/// <summary>
	/// 判断是否可以被显示
	/// </summary>
	/// <param name="index"></param>
	/// <param name="bookmark"></param>
	/// <returns></returns>
	private bool CanShow(int index, DB.Bookmark bookmark)
	{
		// Tab 0 shows everything, tabs 1 to 3 each show a single type, and any other index (such
		// as -1) shows nothing.
		if (index == 0)
		{
			return true;
		}
		else if (index == 1)
		{
			if (bookmark.type == (long)BookmarkType.location) return true;
		}
		else if (index == 2)
		{
			if (bookmark.type == (long)BookmarkType.fav) return true;
		}
		else if (index == 3)
		{
			if (bookmark.type == (long)BookmarkType.camp) return true;
		}

		return false;
	}
}
