/*
 * Drives a dialog that shows the player's city, alliance symbol, name and portrait, a catalog list
 * of lord titles built from the sort config, and the benefits of the title picked in that list.
 * OnOpen subscribes to user and lord-title update events and builds every section, and OnClose
 * unsubscribes and releases all catalog and benefit rows. Clicking a level-2 catalog entry sets
 * _pickedLordTitleId. That id then drives the avatar buttons, the name frame, the portrait and the
 * benefit grid. Catalog rows and benefit rows share one GameObjectPool, which is re-initialized
 * with the right prefab before each row is made.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;

public class LordTitleDlg : Dialog
{
	[SerializeField] private GameObject _cityRoot = null;
	[SerializeField] private AllianceSymbol _allianceSymbol = null;
	[SerializeField] private UILabel _labelCityName = null;
	[SerializeField] private UISprite _spriteCityNameFrame = null;
	[SerializeField] private UITexture _textureCityNameFrame = null;
	[SerializeField] private UILabel _avatorObtainText = null;
	[SerializeField] private UIButton _avatorActivateButton = null;
	[SerializeField] private UILabel _avatorActivateButtonText = null;
	[SerializeField] private UIButton _avatorUnlockButton = null;
	[SerializeField] private GameObject _avatorUnlockHintNode = null;
	[SerializeField] private UILabel _labelPlayerName = null;
	[SerializeField] private UILabel _labelPlayerWord = null;
	[SerializeField] private UITexture _texturePlayerIcon = null;
	[SerializeField] private UIScrollView _catalogScrollView = null;
	[SerializeField] private UITable _catalogTable = null;
	[SerializeField] private GameObject _catalogItemPrefab = null;
	[SerializeField] private UIScrollView _benefitScrollView = null;
	[SerializeField] private UIGrid _benefitGrid = null;
	[SerializeField] private GameObject _benefitItemPrefab = null;
	
	/// <summary>
	/// Keyed by each row's index in the sorted sort-info list, not by its catalog id. Skipped
	/// entries leave gaps, so key 0 exists only when the first sorted entry has an internalId above
	/// 0.
	/// </summary>
	private Dictionary<int, LordTitleCatalog> _catalogItemDict = new Dictionary<int, LordTitleCatalog>();
	/// <summary>
	/// Keyed by the benefit id parsed from the title's config.
	/// </summary>
	private Dictionary<int, LordTitleBenefitSolt> _benefitItemDict = new Dictionary<int, LordTitleBenefitSolt>();
	
	/// <summary>
	/// Stays 0 until a level-2 catalog entry is clicked. It is the id used by the obtain, activate
	/// and unlock actions.
	/// </summary>
	private long _pickedLordTitleId;
	/// <summary>
	/// Shared by both lists. Each clear method releases its own rows and then clears this pool.
	/// </summary>
	private GameObjectPool _itemPool = new GameObjectPool();

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);
		AddEventHandler();
		UpdateUI();
    }
	
	public override void OnClose(UIControler.UIParameter orgParam)
	{
		base.OnClose(orgParam);
		RemoveEventHandler();
		ClearCatalogData();
		ClearBenefitData();
	}

	public void OnTotalBenefitClick()
	{
		UIManager.inst.OpenPopup("LordTitle/LordTitleTotalBenefitPopup", null);
	}
	
	public void OnObtainTitleClick()
	{
		LordTitlePayload.Instance.Skip2Link(_pickedLordTitleId);
	}

	public void OnActivateAvatorClick()
	{
		// Passes 0 when the picked title is already activated, which matches the unactivate label
		// set in UpdateCustomUI. Otherwise it passes the picked id.
		LordTitlePayload.Instance.ActivateLordTitle(LordTitlePayload.Instance.IsAvatorActivated(_pickedLordTitleId)? 0: _pickedLordTitleId);
	}

	public void OnUnlockAvatorClick()
	{
		// Only a successful unlock refreshes the avatar controls and opens the detail popup for
		// the same title.
		LordTitlePayload.Instance.UnlockAvatorTitle(_pickedLordTitleId, (bool ret, object data) => {
			if (ret)
			{
				UpdateCustomUI();
				UIManager.inst.OpenPopup("LordTitle/LordTitleDetailPopup", new LordTitleDetailPopup.Parameter(){ lordTitleId = _pickedLordTitleId });
			}
		});
	}

//Catalog
	private void UpdateCatalogUI()
	{
		GenerateCatalog();

		// After 0.25 s, auto-selects a catalog entry. The this != null test uses Unity's object
		// equality, so nothing runs if the dialog was destroyed in the meantime.
		Utils.ExecuteInSecs(0.25f, () => {
			if(this != null)
			{
				// With no title equipped, it opens the first catalog row. Otherwise it finds the
				// row whose CatalogId equals the equipped title's sortId, opens it and selects
				// that title's internalId.
				if(PlayerData.inst.userData.LordTitle <= 0)
				{
					if(_catalogItemDict.ContainsKey(0))
						_catalogItemDict[0].OnCatalogClicked();
				}
				else
				{
					LordTitleMainInfo info = ConfigManager.inst.DB_LordTitleMain.Get(PlayerData.inst.userData.LordTitle);
					if(info != null)
					{
						foreach(KeyValuePair<int, LordTitleCatalog> fantasyCatalog in _catalogItemDict)
						{
							if(info.sortId == fantasyCatalog.Value.CatalogId)
							{
								fantasyCatalog.Value.OnCatalogClicked();
								fantasyCatalog.Value.SetSelected(info.internalId);
								break;
							}
						}
					}
				}
			}
		});
	}
	
	private void ClearCatalogData()
	{
		foreach(KeyValuePair<int, LordTitleCatalog> fantasyCatalog in _catalogItemDict)
		{
			// Unsubscribing first matters because GenerateCatalogSlot subscribes again each time a
			// pooled object is reused. Without this, one click would call OnCatalogClicked several
			// times.
			fantasyCatalog.Value.OnCurrentCatalogClicked -= OnCatalogClicked;
			fantasyCatalog.Value.ClearData();
			GameObject go = fantasyCatalog.Value.gameObject;
			go.SetActive(false);
			_itemPool.Release(go);
		}
		
		_catalogItemDict.Clear();
		_itemPool.Clear();
	}

	private void RepositionCatalog(bool resetScrollView = true)
    {
		// Lays the rows out immediately. Passing false keeps the current scroll offset, which is
		// how row clicks call it.
		_catalogTable.repositionNow = true;
		_catalogTable.Reposition();
		if(resetScrollView)
			_catalogScrollView.ResetPosition();
    }
	
	private LordTitleCatalog GenerateCatalogSlot(int catalogLevel, long catalogId)
	{
		// Points the shared pool at the catalog prefab and table. This is needed because benefit
		// slots re-initialize the same pool with their own prefab.
		_itemPool.Initialize(_catalogItemPrefab, _catalogTable.gameObject);
		GameObject obj = _itemPool.AddChild(_catalogTable.gameObject);
		NGUITools.SetActive(obj, true);
		
		LordTitleCatalog fantasyCatalog = obj.GetComponent<LordTitleCatalog>();
		fantasyCatalog.SetData(catalogLevel, catalogId);
        fantasyCatalog.OnCurrentCatalogClicked += OnCatalogClicked;
		return fantasyCatalog;
	}
	
	private void GenerateCatalog()
	{
		ClearCatalogData();

		List<LordTitleSortInfo> sortInfolist = ConfigManager.inst.DB_LordTitleSort.GetInfoList();
		if(sortInfolist != null)
		{
			// Sorts by ascending sortPriority. For example, priorities 3, 1, 2 become the order 1,
			// 2, 3 and the dictionary keys 0, 1, 2.
			sortInfolist.Sort(delegate(LordTitleSortInfo a, LordTitleSortInfo b) {
				return a.sortPriority.CompareTo(b.sortPriority);
			});
			for(int i = 0; i < sortInfolist.Count; i++)
			{
				// Entries with internalId of 0 or less are skipped, but i still advances.
				if(sortInfolist[i].internalId > 0)
				{
					LordTitleCatalog fantasyCatalog = GenerateCatalogSlot(1,  sortInfolist[i].internalId);
					_catalogItemDict.Add(i, fantasyCatalog);
				}
			}
		}

		RepositionCatalog();
	}
	
	/// <summary>
	/// Every click re-lays out the table without resetting the scroll, clears every row's name
	/// colour and highlights the clicked row. An unfolded level-2 row becomes the picked title and
	/// refreshes the avatar and benefit sections. An unfolded level-1 row calls
	/// SetDefaultSelected(0).
	/// </summary>
	private void OnCatalogClicked(LordTitleCatalog catalog)
	{
		Debug.Log("OnCatalogClicked = " + catalog.CatalogName);
        RepositionCatalog(false);
        ResetCatalogColor();
        catalog.SetNameColor();

		if(catalog.CatalogLevel == 2 && !catalog.Folded)
		{
			_pickedLordTitleId = catalog.CatalogId;
			UpdateCustomUI();
			UpdateBenefitUI();
		}
		else if(catalog.CatalogLevel == 1 && !catalog.Folded)
		{
			catalog.SetDefaultSelected(0);
		}
	}
	
	private void ResetCatalogColor()
	{
        // Passing true includes inactive rows, so rows hidden by folding are also reset.
        LordTitleCatalog[] catalogs = _catalogTable.GetComponentsInChildren<LordTitleCatalog>(true);
        if (catalogs != null)
        {
            for (int i = 0; i < catalogs.Length; i++)
            {
                catalogs[i].ResetNameColor();
            }
        }
	}
	
//Benefit
	private void UpdateBenefitUI()
	{
		ClearBenefitData();
		// If the picked id has no config or no benefit map, the grid is left empty but is still
		// repositioned.
		LordTitleMainInfo mainInfo = ConfigManager.inst.DB_LordTitleMain.Get(_pickedLordTitleId);
		if(mainInfo != null && mainInfo.benefits != null && mainInfo.benefits.benefits != null)
		{
			foreach(KeyValuePair<string, float> benefitData in mainInfo.benefits.benefits)
			{
				int benefitId = 0;
				// Config keys are strings. For example, "101" gives 101, while a non-numeric key
				// leaves 0 and is skipped.
				int.TryParse(benefitData.Key, out benefitId);
				if(benefitId > 0)
				{
					LordTitleBenefitSolt fantasyBenefit = GenerateBenefitSlot(benefitId, benefitData.Value);
					if(!_benefitItemDict.ContainsKey(benefitId))
						_benefitItemDict.Add(benefitId, fantasyBenefit);
				}
			}
		}
		
		RepositionBenefit();
	}
	
	private void ClearBenefitData()
	{
		foreach(KeyValuePair<int, LordTitleBenefitSolt> bs in _benefitItemDict)
		{
			GameObject go = bs.Value.gameObject;
			go.SetActive(false);
			_itemPool.Release(go);
		}
		
		_benefitItemDict.Clear();
		_itemPool.Clear();
	}
	
	private void RepositionBenefit(bool resetScrollView = true)
	{
		_benefitGrid.repositionNow = true;
		_benefitGrid.Reposition();
		if(resetScrollView)
			_benefitScrollView.ResetPosition();
	}
	
	private LordTitleBenefitSolt GenerateBenefitSlot(int benefitId, float benefitValue)
	{
		// Re-initializes the shared pool with the benefit prefab and grid before creating the
		// slot.
		_itemPool.Initialize(_benefitItemPrefab, _benefitGrid.gameObject);
		GameObject obj = _itemPool.AddChild(_benefitGrid.gameObject);
		NGUITools.SetActive(obj, true);
		
		LordTitleBenefitSolt fantasyBenefit = obj.GetComponent<LordTitleBenefitSolt>();
		fantasyBenefit.SetData(benefitId, benefitValue);
        return fantasyBenefit;
	}

//Home
	private void UpdateUI()
	{
		UpdateCityUI();
		UpdateCustomUI();
		UpdateCatalogUI();
	}

	private void UpdateCustomUI()
	{
		// The obtain text shows only when a title is picked. Visibility of the activate button is
		// decided again below.
		NGUITools.SetActive(_avatorObtainText.gameObject, (_pickedLordTitleId > 0));
		NGUITools.SetActive(_avatorActivateButton.gameObject, (_pickedLordTitleId > 0));
		// All three avatar controls are hidden first. Then the activate button is shown if the
		// title is unlocked, or the unlock button if it is locked.
		bool isLocked = LordTitlePayload.Instance.IsAvatorLocked(_pickedLordTitleId);
		NGUITools.SetActive(_avatorActivateButton.gameObject, false);
		NGUITools.SetActive(_avatorUnlockButton.gameObject, false);
		NGUITools.SetActive(_avatorUnlockHintNode, false);
		if(!isLocked)
		{
			if(LordTitlePayload.Instance.IsAvatorActivated(_pickedLordTitleId))
				_avatorActivateButtonText.text = Utils.XLAT("accolade_unactivate_frame_button");
			else
				_avatorActivateButtonText.text = Utils.XLAT("accolade_activate_frame_button");

			NGUITools.SetActive(_avatorActivateButton.gameObject, true);
		}
		else
		{
			// Unlocking needs at least one owned item for this avatar. Without one, the unlock
			// button is shown disabled and the hint stays hidden.
			bool canUnlockNow = LordTitlePayload.Instance.GetItemCountByAvator(_pickedLordTitleId) > 0;
			NGUITools.SetActive(_avatorUnlockButton.gameObject, true);
			NGUITools.SetActive(_avatorUnlockHintNode, canUnlockNow);
			_avatorUnlockButton.isEnabled = canUnlockNow;
		}

		string path = string.Empty;
		bool isInBundle = false;
		LordTitleMainInfo info = ConfigManager.inst.DB_LordTitleMain.Get(_pickedLordTitleId);
		if(info != null)
		{
			// Uses the texture frame only when this icon file is already cached. Otherwise,
			// including when there is no config for the id, it falls back to the sprite frame.
			isInBundle = BundleManager.Instance.IsFileCached("Texture/LordTitle/" + info.NameBoardIcon);
			path = info.BoardIconPath;
			
			_avatorObtainText.text = info.LocDescription;
		}

		if(isInBundle)
		{
			NGUITools.SetActive(_spriteCityNameFrame.gameObject, false);
			NGUITools.SetActive(_textureCityNameFrame.gameObject, true);
			MarksmanPayload.Instance.FeedMarksmanTexture(_textureCityNameFrame, path);
		}
		else
		{
			NGUITools.SetActive(_spriteCityNameFrame.gameObject, true);
			NGUITools.SetActive(_textureCityNameFrame.gameObject, false);
		}

		LordTitlePayload.Instance.ApplyUserAvator(_texturePlayerIcon, _pickedLordTitleId, 5);
	}

	private void UpdateCityUI()
	{
		// The callback copies the loaded city under _cityRoot, moves it to the NGUI layer 30 units
		// up at double scale, and gives every SpriteRenderer under _cityRoot a new unlit
		// transparent material. It then unloads the source asset.
		AssetManager.Instance.LoadAsync(LordTitlePayload.Instance.CityImagePath, (UnityEngine.Object objCity, bool retCity) => {
			GameObject city = Utils.DuplicateGOB(objCity as GameObject, _cityRoot.transform);
			NGUITools.SetLayer(city, LayerMask.NameToLayer("NGUI"));
			city.transform.parent = _cityRoot.transform;
			city.transform.localPosition = new Vector3(0f, 30f, 0f);
			city.transform.localScale = Vector3.one * 2f;
			SpriteRenderer[] buildings = _cityRoot.GetComponentsInChildren<SpriteRenderer>();
			for(int i = 0, iMax = buildings.Length; i < iMax; i++)
			{
				buildings[i].material = new Material(Shader.Find("Unlit/Transparent Colored"));
			}
			AssetManager.Instance.UnLoadAsset(LordTitlePayload.Instance.CityImagePath);
		});

		if(PlayerData.inst.allianceData != null)
		{
			_allianceSymbol.SetSymbols(PlayerData.inst.allianceData.allianceSymbolCode);
			_allianceSymbol.gameObject.SetActive(true);
		}
		else
			_allianceSymbol.gameObject.SetActive(false);
		
		// The city label and the player label both show the same alliance-tagged user name.
		_labelCityName.text = _labelPlayerName.text = PlayerData.inst.userData.userName_Alliance_Name;
		_labelPlayerWord.text = Utils.XLAT("accolade_chat_example");
		// Shows the user's own portrait. UpdateCustomUI, which UpdateUI calls next, then redraws
		// this texture through ApplyUserAvator.
		CustomIconLoader.Instance.requestCustomIcon(_texturePlayerIcon, PlayerData.inst.userData.PortraitIconPath, PlayerData.inst.userData.Icon, false);
	}
	
	/// <summary>
	/// Paired with RemoveEventHandler in OnClose. Both events lead only to UpdateCustomUI.
	/// </summary>
	private void AddEventHandler()
    {
		DBManager.inst.DB_User.onDataUpdate += OnUserDataUpdate;
		LordTitlePayload.Instance.OnLordTitleDataUpdate += OnLordTitleDataUpdate;
	}
	
	private void RemoveEventHandler()
	{
		DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdate;
		LordTitlePayload.Instance.OnLordTitleDataUpdate -= OnLordTitleDataUpdate;
	}

	private void OnLordTitleDataUpdate()
	{
		UpdateCustomUI();
	}

	private void OnUserDataUpdate(long uid)
	{
		// Refreshes only for the local player's updates.
		if(uid == PlayerData.inst.uid)
			UpdateCustomUI();
	}
}
