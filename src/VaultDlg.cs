/*
 * Lists every vault slot from the treasury config as a pooled VaultSlotItemRenderer under a grid,
 * keyed by the slot's internalId. OnShow keeps the optional callback, readies the pool, loads the
 * banner texture and builds the rows. OnHide runs the callback and then returns the rows to the
 * pool. UpdateUI rebuilds by clearing and building again.
 */
using System.Collections.Generic;
using UnityEngine;
using DB;
using UI;

public class VaultDlg : Dialog
{
    public class Parameter : Dialog.DialogParameter
    {
        public System.Action func;
    }

	public UITexture bkgTexture;
    public UIScrollView scrollView;
    public UIGrid grid;
    public GameObject itemPrefab;
    public GameObject itemRoot;

	private System.Action func;

	private Dictionary<long, VaultSlotItemRenderer> itemDict = new Dictionary<long, VaultSlotItemRenderer>();

	private GameObjectPool itemPool = new GameObjectPool();

	public override void OnShow(UIControler.UIParameter orgParam = null)
	{
		base.OnShow(orgParam);
		Parameter param = orgParam as Parameter;
		if (param != null)
		{
			if (param.func != null)
			{
				func = param.func;
			}
		}

		itemPool.Initialize(itemPrefab, itemRoot);
		BuilderFactory.Instance.HandyBuild(this.bkgTexture, "Texture/GUI_Textures/vault_top_banner", null, true, true, string.Empty);

		ShowVaultContent();
	}

	public override void OnHide(UIControler.UIParameter orgParam = null)
	{
		base.OnHide(orgParam);

		// The callback runs on every hide, before the rows are cleared.
		if (func != null)
		{
			func();
		}

		ClearData();
	}

	private void UpdateUI()
	{
		ClearData();
		ShowVaultContent();
	}

	private void ShowVaultContent()
	{
		List<TreasuryInfo> treasuryInfoList = ConfigManager.inst.DB_Treasury.GetTreasuryInfoList();
		if (treasuryInfoList != null)
		{
			for (int i = 0; i < treasuryInfoList.Count; i++)
			{
				VaultSlotItemRenderer itemRenderer = CreateItemRenderer(treasuryInfoList[i]);
				// Dictionary.Add throws if two config entries share an internalId.
				itemDict.Add(treasuryInfoList[i].internalId, itemRenderer);
			}
		}

		Reposition();
	}

	private void ClearData()
	{
		foreach(var kvp in itemDict)
		{
			// Unsubscribes the row's per-second update before its object goes back to the pool.
			kvp.Value.ClearData();

			GameObject go = kvp.Value.gameObject;
			go.SetActive(false);
			itemPool.Release(go);
		}

		itemDict.Clear();
		itemPool.Clear();
	}

	private void Reposition()
	{
		// The grid is laid out before the scroll view resets, so the reset sees the final item
		// positions.
		grid.repositionNow = true;
        grid.Reposition();
        scrollView.ResetPosition();
        scrollView.gameObject.SetActive(false);
        scrollView.gameObject.SetActive(true);
	}

	private VaultSlotItemRenderer CreateItemRenderer(TreasuryInfo treasuryInfo)
	{
		GameObject obj = itemPool.AddChild(grid.gameObject);
		obj.SetActive(true);

		VaultSlotItemRenderer itemRenderer = obj.GetComponent<VaultSlotItemRenderer>();
		itemRenderer.SetData(treasuryInfo);

		return itemRenderer;
	}
}
