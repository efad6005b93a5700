/*
 * Dialog that lists the items granting VIP points, built the same way as VIPItemsDlg. OnOpen
 * subscribes to job creation and creates one pooled VIPListItem per current shop entry, with items
 * sorted by Priority. The scroll view is revealed and laid out on the next Update through the
 * dirty flag. OnClose releases the rows to the pool and unsubscribes. A VIP job created while the
 * dialog is open returns to the previous dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using UI;

public class VIPPointItemsDlg : UI.Dialog {
	public VIPListItem itemPrefab;
	public UILabel title;
	public UIGrid grid;
	public UIScrollView scrollView;
	public GameObject itemRoot;

	public BetterList<VIPListItem> items = new BetterList<VIPListItem>();
	private GameObjectPool pools = new GameObjectPool();
	private bool _isDirty;
	
	private void Awake() {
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

	void Update() {
		if (_isDirty) {
			_isDirty = false;
			ResetTabel();
		}
	}
	
	public override void OnClose (UIControler.UIParameter orgParam) {
		base.OnClose (orgParam);
		Clear();
	}
	
	private void UpdateUI() {
		// The list stays hidden while the rows are built, and Update shows it once the grid is
		// laid out.
		scrollView.gameObject.SetActive(false);

		List<ItemStaticInfo> vipItems = ItemBag.Instance.GetVIPPointItems();
		vipItems.Sort(CompareItem);

		for (int i = 0; i < vipItems.Count; i++) {
			ItemStaticInfo info = vipItems[i];
			List<ShopStaticInfo> shopInfos = ItemBag.Instance.GetCurrentSaleShopItemsByItem_InternalId(info.internalId);
			CreateBoostListItem(shopInfos);
		}
		// Layout is deferred to the next Update through this flag.
		_isDirty = true;
		title.text = ScriptLocalization.Get("vip_title", true);
	}

	private int CompareItem(ItemStaticInfo a, ItemStaticInfo b) {
		// The sort is ascending by Priority, so priority 1 is listed before priority 2.
		return a.Priority.CompareTo(b.Priority);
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
		// The prefab is active only while a row is taken from the pool, then hidden again.
		itemPrefab.gameObject.SetActive(true);
		GameObject go = pools.AddChild(grid.gameObject);
		VIPListItem itemRender = NGUITools.AddMissingComponent<VIPListItem>(go);
		// The shop entry is set before SetItem, because SetItem's refresh derives the item from
		// it.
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
			itemRender.Clear();
			pools.Release(itemRender.gameObject);
		}
		items.Clear();
		// This removes the subscription added in OnOpen.
		JobManager.Instance.OnJobCreated -= OnJobCreated;
	}
}
