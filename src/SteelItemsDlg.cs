/*
 * Lists steel items in a scrollable grid of pooled ShortCutItemRenderer rows. OnOpen subscribes to
 * item database change and removal events, and OnShow builds the list. Each of those events
 * rebuilds the list without moving the scroll position, and OnClose clears the rows and
 * unsubscribes. Items on sale are shown through their shop entries, and other items appear only
 * while owned. Rows are keyed by item internal id, so each item appears once.
 */
using DB;
using GameEvent;
using System.Collections.Generic;
using UI;
using UnityEngine;

//燒煉
public class SteelItemsDlg : Dialog
{
	public ShortCutItemRenderer itemPrefab;

	public UILabel title;

	public UIGrid grid;
	public UIScrollView scrollView;
	GameObject m_ItemRoot = null;
	Dictionary<long, ShortCutItemRenderer> m_ItemList = new Dictionary<long, ShortCutItemRenderer>();
	GameObjectPool m_Pool = new GameObjectPool();


	void Awake()
	{
		m_ItemRoot = this.gameObject;

		// The pool clones itemPrefab under this dialog's object, and Clear returns rows to it.
		m_Pool.Initialize(itemPrefab.gameObject, m_ItemRoot);
		
	}

	public void OnBackBtPress()
	{
		UIManager.inst.BackToPreDlg();
	}

	public void OnCloseBackBtPress()
	{
		UIManager.inst.CloseDlg();
	}

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);
		DBManager.inst.DB_Item.onDataChanged += OnItemDataChanged;
		DBManager.inst.DB_Item.onDataRemoved += OnItemDataChanged;
	}

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		UpdateUI();
	}

	public override void OnClose(UIControler.UIParameter orgParam)
	{
		base.OnClose(orgParam);
		Clear();
		DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;
		DBManager.inst.DB_Item.onDataRemoved -= OnItemDataChanged;
	}

	private void UpdateUI(bool needResetposition = true)
	{
		// Rows from the last build go back to the pool first, because the duplicate checks in the
		// Create methods only look at m_ItemList.
		Clear();
		// The scroll view is hidden while rows are rebuilt; ResetTable shows it again before
		// repositioning the grid.
		scrollView.gameObject.SetActive(false);
		List<ItemStaticInfo> steelItemList = ItemBag.Instance.GetSteelItems();
		steelItemList.Sort(CompareItem);

		for (int i = 0; i < steelItemList.Count; i++)
		{
			ItemStaticInfo info = steelItemList[i];
			List<ShopStaticInfo> shopItems = ItemBag.Instance.GetCurrentSaleShopItemsByItem_InternalId(info.internalId);
			if (shopItems.Count > 0)
			{
				CreateItemByShopInfoList(shopItems);

			}
			else
			{
				long value = ItemBag.Instance.GetItemCount(info.internalId);
				if (value > 0)
				{
					CreateItemByItemInfo(info);
				}
			}
		}

		title.text = I2.Loc.ScriptLocalization.Get("id_uppercase_steel");
		ResetTable(needResetposition);

	}

	/// <summary>
	/// Owned items sort before unowned ones, then by ascending Value. An owned item of value 5
	/// comes before an unowned item of value 1, and two owned items of values 5 and 2 are ordered
	/// 2, then 5.
	/// </summary>
	int CompareItem(ItemStaticInfo a, ItemStaticInfo b)
	{
		float valueA = a.Value;
		float valueB = b.Value;
		long countA = ItemBag.Instance.GetItemCount(a.internalId);
		long countB = ItemBag.Instance.GetItemCount(b.internalId);
		if (countA > 0 && countB == 0)
		{
			return -1;
		}
		else if (countA == 0 && countB > 0)
		{
			return 1;
		}
		return valueA.CompareTo(valueB);
	}

	void ResetTable(bool needResetposition)
	{
		scrollView.gameObject.SetActive(true);
		grid.Reposition();
		if (needResetposition)
		{
			scrollView.ResetPosition();
		}
	}

	void OnRepositionHandler()
	{
		grid.onReposition -= OnRepositionHandler;
		scrollView.ResetPosition();
	}

	void CreateItemByShopInfoList(List<ShopStaticInfo> shopList)
	{
		foreach (var shopInfo in shopList)
		{
			// Rows are keyed by the sold item's id, so a second shop entry for the same item adds
			// no row.
			if (!m_ItemList.ContainsKey(shopInfo.Item_InternalId))
			{
				// The prefab is active only while AddChild runs: the new row is cloned from an
				// active template, and the prefab itself is hidden again afterwards.
				itemPrefab.gameObject.SetActive(true);
				var child = m_Pool.AddChild(grid.gameObject);
				ShortCutItemRenderer render = child.AddMissingComponent<ShortCutItemRenderer>();
				render.SetShopItemData(shopInfo.internalId);
				itemPrefab.gameObject.SetActive(false);
				m_ItemList.Add(shopInfo.Item_InternalId, render);
			}
		}
	}

	void CreateItemByItemInfo(ItemStaticInfo itemInfo)
	{
		if (!m_ItemList.ContainsKey(itemInfo.internalId))
		{
			itemPrefab.gameObject.SetActive(true);
			var child = m_Pool.AddChild(grid.gameObject);
			ShortCutItemRenderer render = child.AddMissingComponent<ShortCutItemRenderer>();
			render.SetItemData(itemInfo.internalId);
			itemPrefab.gameObject.SetActive(false);
			m_ItemList.Add(itemInfo.internalId, render);
		}
	}

	private void OnItemDataChanged(long item_id)
	{
		// The changed id is ignored. Any change rebuilds the whole list and keeps the current
		// scroll position.
		UpdateUI(false);
	}

	void Clear()
	{
		// Each row is hidden and disposed before it goes back to the pool, and the dictionary is
		// emptied only after every row is released.
		foreach (var render in m_ItemList.Values)
		{
			render.gameObject.SetActive(false);
			render.Dispose();
			m_Pool.Release(render.gameObject);
		}
		m_ItemList.Clear();
	}
}
