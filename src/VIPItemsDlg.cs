/*
 * Dialog that lists the VIP items on sale. OnOpen subscribes to job creation and builds the rows:
 * VIP items are taken from ItemBag, sorted by price, and each current shop entry gets one pooled
 * VIPListItem under the grid. The scroll view stays hidden during the build. The next Update,
 * triggered by the dirty flag, shows it and lays out the grid. OnClose releases the rows back to
 * the pool and unsubscribes. If a VIP job is created while the dialog is open, it goes back to the
 * previous dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using UI;

public class VIPItemsDlg : UI.Dialog {
	public VIPListItem itemPrefab;
	public UILabel title;
	public UIGrid grid;
	public UIScrollView scrollView;
	public GameObject itemRoot;

	public BetterList<VIPListItem> items = new BetterList<VIPListItem>();
	private GameObjectPool pools = new GameObjectPool();
	private bool _isDirty;
	
	private void Awake() {
		// itemRoot is replaced by the dialog's own object, so pooled copies are parented here
		// until they are placed in the grid.
		itemRoot = this.gameObject;
		pools.Initialize(itemPrefab.gameObject, itemRoot);
	}
	
	public void OnBackBtPress() {
		UIManager.inst.BackToPreDlg(null, null);
	}
	
	public void OnCloseBackBtPress() {
		UIManager.inst.CloseDlg(null);
	}
	
	public override void OnOpen (UIControler.UIParameter orgParam) {
		base.OnOpen (orgParam);
		JobManager.Instance.OnJobCreated += OnJobCreated;
		UpdateUI();
	}
	
	public override void OnShow (UIControler.UIParameter orgParam) {
		base.OnShow (orgParam);
	}

	public override void OnClose (UIControler.UIParameter orgParam) {
		base.OnClose (orgParam);
		Clear();
	}
	
	private void UpdateUI() {
		// The list stays hidden while rows are added, and Update reveals it after layout.
		scrollView.gameObject.SetActive(false);

		List<ItemStaticInfo> vipItems = ItemBag.Instance.GetVIPItems();
		vipItems.Sort(CompareItem);
		
		for (int i = 0; i < vipItems.Count; i++) {
			ItemStaticInfo info = vipItems[i];
			List<ShopStaticInfo> shopInfos = ItemBag.Instance.GetCurrentSaleShopItemsByItem_InternalId(info.internalId);
			// An item with several current shop entries gets one row per entry, and an item with
			// none gets no row.
			CreateBoostListItem(shopInfos);
		}
		
		title.text = ScriptLocalization.Get("VIP", true);
		// Layout is deferred to the next Update through this flag.
		_isDirty = true;
	}

	void Update() {
		if (_isDirty) {
			_isDirty = false;
			ResetTabel();
		}
	}
	
	/// <summary>
	/// The sort is ascending by the price of each item's first current shop entry, and an item with
	/// no entry counts as 0. Prices of 100 and 50 put b first, and an item with no entry sorts
	/// before both.
	/// </summary>
	private int CompareItem(ItemStaticInfo a, ItemStaticInfo b) {
		List<ShopStaticInfo> shopInfoA = ItemBag.Instance.GetCurrentSaleShopItemsByItem_InternalId(a.internalId);
		List<ShopStaticInfo> shopInfoB = ItemBag.Instance.GetCurrentSaleShopItemsByItem_InternalId(b.internalId);
		int priceA = 0, priceB = 0;
		if (shopInfoA.Count > 0) {
			priceA = ItemBag.Instance.GetShopItemPrice(shopInfoA[0].ID);
		}
		if (shopInfoB.Count > 0) {
			priceB = ItemBag.Instance.GetShopItemPrice(shopInfoB[0].ID);
		}
		return priceA.CompareTo(priceB);
	}
	
	void OnJobCreated (long jobId)
	{
		JobHandle job = JobManager.Instance.GetJob(jobId);
		if(job) {
			JobEvent evt = job.GetJobEvent();
			if (evt == JobEvent.JOB_VIP) {
				UIManager.inst.BackToPreDlg(null, null);
			}
		}
	}
	
	void ResetTabel()
	{
		scrollView.gameObject.SetActive(true);
		grid.Reposition();
		scrollView.ResetPosition();
	}
	
	void OnRepositionHandler ()
	{
		grid.onReposition -= OnRepositionHandler;
		scrollView.ResetPosition();
	}

	void CreateBoostListItem(List<ShopStaticInfo> shopInfo)
	{
		foreach(ShopStaticInfo info in shopInfo) {
			CreateBoostListItem(null, info);
		}
	}
	
	void CreateBoostListItem(ItemStaticInfo info, ShopStaticInfo shopInfo = null)
	{
		// The prefab is active only while a row is taken from the pool, so a newly created copy
		// starts active. The prefab is hidden again afterwards.
		itemPrefab.gameObject.SetActive(true);
		GameObject go = pools.AddChild(grid.gameObject);
		VIPListItem itemRender = NGUITools.AddMissingComponent<VIPListItem>(go);
		// The shop info must be set before SetItem. With a null item, SetItem's refresh derives
		// the item from the shop entry.
		itemRender.SetShopItem(shopInfo);
		itemRender.SetItem(info, null);
		itemPrefab.gameObject.SetActive(false);
		items.Add(itemRender);
	}
	
	private void Clear()
	{
		foreach(VIPListItem itemRender in items)
		{
			itemRender.gameObject.SetActive(false);
			// Clear detaches the row's event handlers before the row goes back to the pool.
			itemRender.Clear();
			pools.Release(itemRender.gameObject);
		}
		items.Clear();
		// This removes the subscription added in OnOpen.
		JobManager.Instance.OnJobCreated -= OnJobCreated;
	}
}
