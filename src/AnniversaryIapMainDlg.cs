/*
 * Shows the anniversary purchase screen. It has a left column of category tabs built from the
 * anniversary IAP config, a right column of purchasable package slots for the chosen tab, and a
 * header with the player's token count and a free-token marker. OnShow subscribes to payload, item
 * and per-second events and builds the tabs; OnHide unsubscribes and returns every spawned tab and
 * slot to the pool. A tab click rebuilds the right column, and payload or token updates refresh
 * the header and the empty-state art. Both columns share one GameObjectPool, so it is
 * re-initialized with the matching prefab and root before each spawn.
 */
using System;
using System.Collections.Generic;
using DB;
using UnityEngine;

public class AnniversaryIapMainDlg : UI.Dialog
{
	[SerializeField]
	private UITexture _textureNoPackage;

	[SerializeField]
	private UITexture _textureProps;

	[SerializeField]
	private UILabel _labelPropsCount;

	[SerializeField]
	private GameObject _objHasFreeProps;

	[SerializeField]
	private UIScrollView _catalogScrollView;

	[SerializeField]
	private UITable _catalogTable;

	[SerializeField]
	private GameObject _catalogItemPrefab;

	[SerializeField]
	private GameObject _catalogItemRoot;

	[SerializeField]
	private UIScrollView _iapPackageScrollView;

	[SerializeField]
	private UITable _iapPackageTable;

	[SerializeField]
	private GameObject _iapPackageItemPrefab;

	[SerializeField]
	private GameObject _iapPackageItemRoot;

	/// <summary>
	/// Tabs keyed by their config type number, which is also the index passed back when the tab is
	/// clicked.
	/// </summary>
	private Dictionary<int, AnniversaryCatalog> _catalogItemDict = new Dictionary<int, AnniversaryCatalog>();

	/// <summary>
	/// Visible package slots keyed by their position in the sorted list for the current tab; keys
	/// skip positions whose package has nothing left.
	/// </summary>
	private Dictionary<int, AnniversaryIapSlot> _iapPackageItemDict = new Dictionary<int, AnniversaryIapSlot>();

	private GameObjectPool _itemPool = new GameObjectPool();

	public override void OnShow(UI.UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		AnniversaryIapMainDlg.Parameter parameter = orgParam as AnniversaryIapMainDlg.Parameter;
		// The close button is hidden only when a Parameter is passed with showCloseButton false; a
		// null or other parameter type keeps it.
		if (parameter != null && !parameter.showCloseButton && uiManagerPanel.BT_Close)
		{
			NGUITools.SetActive(uiManagerPanel.BT_Close.gameObject, false);
		}
		// Every handler subscribed here is removed in OnHide; removal with a new delegate works
		// because delegates compare equal by target and method.
		AnniversaryIapPayload.Instance.OnAnnvIapDataUpdated += new Action(this.OnAnnvIapDataUpdated);
		DBManager.inst.DB_Item.onDataUpdated += new Action<long>(this.OnItemDataUpdated);
		Oscillator.Instance.secondEvent += new Action<int>(this.OnSecondEvent);
		this.UpdateUI();
		this.UpdateCatalog();
	}

	public override void OnHide(UI.UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		AnniversaryIapPayload.Instance.OnAnnvIapDataUpdated -= new Action(this.OnAnnvIapDataUpdated);
		DBManager.inst.DB_Item.onDataUpdated -= new Action<long>(this.OnItemDataUpdated);
		Oscillator.Instance.secondEvent -= new Action<int>(this.OnSecondEvent);
		// Marks the first announcement popup as closed once this dialog hides.
		AnnouncementPopupController.Instance.isFirstAnnPopupClosed = true;
		this.ClearCatalogData();
		this.ClearRightData();
	}

	public void OnMorePropsClicked()
	{
		// Fetches package data before opening the props popup. The payload decodes the response
		// before calling back, so the popup reads fresh counts, and nothing opens on failure.
		AnniversaryIapPayload.Instance.RequestServerData(delegate(bool ret, object data)
		{
			if (ret)
			{
				UI.UIManager.inst.OpenPopup("Anniversary/AnniversaryIapPropsPopup", null);
			}
		});
	}

	private void OnAnnvIapDataUpdated()
	{
		this.UpdateUI();
	}

	private void OnItemDataUpdated(long itemId)
	{
		// Only changes to the anniversary token item refresh the header; other item updates are
		// ignored.
		if (itemId == AnniversaryIapPayload.Instance.NeedPropsId)
		{
			this.UpdateUI();
		}
	}

	private void OnSecondEvent(int time)
	{
	}

	/// <summary>
	/// Rebuilds the header from payload state: fixed placeholder art, the token icon with its
	/// localized count, and the free-token marker, shown only while CanReceivePropsNum is above
	/// zero.
	/// </summary>
	private void UpdateUI()
	{
		BuilderFactory.Instance.HandyBuild(this._textureNoPackage, "Texture/STATIC_TEXTURE/tutorial_npc", null, true, true, string.Empty);
		BuilderFactory.Instance.HandyBuild(this._textureProps, AnniversaryIapPayload.Instance.PropsImagePath, null, true, true, string.Empty);
		this._labelPropsCount.text = string.Format("{0}{1}", Utils.XLAT("iap_package_1_year_celebration_tokens_description"), AnniversaryIapPayload.Instance.PropsAmount);
		NGUITools.SetActive(this._objHasFreeProps, AnniversaryIapPayload.Instance.AnnvIapData.CanReceivePropsNum > 0L);
		this.RefreshNoPackage();
	}

	/// <summary>
	/// Shows the empty-state art's parent when no visible slot has a LeftCount other than zero. An
	/// empty dictionary counts as no packages, so the art stays up from OnShow until a tab with
	/// stock is clicked.
	/// </summary>
	private void RefreshNoPackage()
	{
		bool noPackageLeft = true;
		foreach (KeyValuePair<int, AnniversaryIapSlot> pair in this._iapPackageItemDict)
		{
			if (pair.Value.LeftCount != 0L)
			{
				noPackageLeft = false;
			}
		}
		NGUITools.SetActive(this._textureNoPackage.transform.parent.gameObject, noPackageLeft);
	}

	private void UpdateCatalog()
	{
		// Drops existing tabs first so repeated calls don't add duplicate keys to the dictionary.
		this.ClearCatalogData();
		List<AnniversaryIapMainInfo> anniversaryIapMainInfoList = ConfigManager.inst.DB_AnniversaryIapMain.GetAnniversaryIapMainInfoList();
		if (anniversaryIapMainInfoList != null && anniversaryIapMainInfoList.Count > 0)
		{
			// The last config entry's type serves as the highest tab number. For example, if it is
			// 3, types 1, 2 and 3 are each looked up, and a type with no entry or an empty
			// CatalogName gets no tab.
			int type = anniversaryIapMainInfoList[anniversaryIapMainInfoList.Count - 1].type;
			for (int i = 1; i <= type; i++)
			{
				AnniversaryIapMainInfo anniversaryIapMainInfo = anniversaryIapMainInfoList.Find((AnniversaryIapMainInfo x) => x.type == i);
				if (anniversaryIapMainInfo != null && !string.IsNullOrEmpty(anniversaryIapMainInfo.CatalogName))
				{
					AnniversaryCatalog catalog = this.GenerateCatalogSlot(anniversaryIapMainInfo.CatalogName, AnniversaryCatalog.CatalogType.OTHER, i);
					this._catalogItemDict.Add(i, catalog);
				}
			}
		}
		this.RepositionCatalog();
	}

	private AnniversaryCatalog GenerateCatalogSlot(string catalogName, AnniversaryCatalog.CatalogType catalogType, int catalogIndex)
	{
		this._itemPool.Initialize(this._catalogItemPrefab, this._catalogItemRoot);
		GameObject catalogObject = this._itemPool.AddChild(this._catalogTable.gameObject);
		NGUITools.SetActive(catalogObject, true);
		AnniversaryCatalog catalog = catalogObject.GetComponent<AnniversaryCatalog>();
		catalog.OnCurrentCatalogClicked += new Action<AnniversaryCatalog.CatalogType, int>(this.OnCatalogClicked);
		// Only tab index 1 is passed as initially selected.
		catalog.SetData(catalogName, catalogType, catalogIndex, catalogIndex == 1,  false);
		return catalog;
	}

	private void RepositionCatalog()
	{
		// Forces the table to lay out the new children now, then scrolls the view back to its
		// start.
		this._catalogTable.repositionNow = true;
		this._catalogTable.Reposition();
		this._catalogScrollView.ResetPosition();
	}

	private void ClearCatalogData()
	{
		foreach (KeyValuePair<int, AnniversaryCatalog> pair in this._catalogItemDict)
		{
			// Unsubscribes before release so a pooled tab reused later doesn't call this dialog
			// twice.
			pair.Value.OnCurrentCatalogClicked -= new Action<AnniversaryCatalog.CatalogType, int>(this.OnCatalogClicked);
			pair.Value.ClearData();
			GameObject catalogObject = pair.Value.gameObject;
			catalogObject.SetActive(false);
			this._itemPool.Release(catalogObject);
		}
		this._catalogItemDict.Clear();
		this._itemPool.Clear();
	}

	private void OnCatalogClicked(AnniversaryCatalog.CatalogType catalogType, int catalogIndex)
	{
		this.ClearRightData();
		List<AnniversaryIapMainInfo> anniversaryIapMainInfoList = ConfigManager.inst.DB_AnniversaryIapMain.GetAnniversaryIapMainInfoList();
		// Keeps only the entries whose type matches the clicked tab, then orders them by their
		// order field.
		anniversaryIapMainInfoList = anniversaryIapMainInfoList.FindAll((AnniversaryIapMainInfo x) => x.type == catalogIndex);
		if (anniversaryIapMainInfoList != null && anniversaryIapMainInfoList.Count > 0)
		{
			anniversaryIapMainInfoList.Sort((AnniversaryIapMainInfo a, AnniversaryIapMainInfo b) => a.order.CompareTo(b.order));
			for (int i = 0; i < anniversaryIapMainInfoList.Count; i++)
			{
				// A package is shown only when the payload reports a nonzero remainder. That
				// remainder falls back to the config BuyMax when the server has sent no count.
				if (AnniversaryIapPayload.Instance.GetIapPackageRemained(anniversaryIapMainInfoList[i].internalId) != 0L)
				{
					AnniversaryIapSlot slot = this.GenerateRightSlot(anniversaryIapMainInfoList[i]);
					this._iapPackageItemDict.Add(i, slot);
				}
			}
		}
		this.RefreshNoPackage();
		this.RepositionRight();
	}

	private AnniversaryIapSlot GenerateRightSlot(AnniversaryIapMainInfo iapMainInfo)
	{
		this._itemPool.Initialize(this._iapPackageItemPrefab, this._iapPackageItemRoot);
		GameObject slotObject = this._itemPool.AddChild(this._iapPackageTable.gameObject);
		NGUITools.SetActive(slotObject, true);
		AnniversaryIapSlot slot = slotObject.GetComponent<AnniversaryIapSlot>();
		slot.SetData(iapMainInfo);
		return slot;
	}

	private void RepositionRight()
	{
		this._iapPackageTable.repositionNow = true;
		this._iapPackageTable.Reposition();
		this._iapPackageScrollView.ResetPosition();
	}

	private void ClearRightData()
	{
		foreach (KeyValuePair<int, AnniversaryIapSlot> pair in this._iapPackageItemDict)
		{
			pair.Value.ClearData();
			GameObject slotObject = pair.Value.gameObject;
			slotObject.SetActive(false);
			this._itemPool.Release(slotObject);
		}
		this._iapPackageItemDict.Clear();
		this._itemPool.Clear();
	}

	public class Parameter : UI.Dialog.DialogParameter
	{
		/// <summary>
		/// Defaults to true, so callers that create a Parameter without setting it keep the close
		/// button.
		/// </summary>
		public bool showCloseButton = true;
	}
}
