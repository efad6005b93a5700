/*
 * Lists the player's parliament heroes or their fragments in one dialog, switched by a tab bar. A
 * selected index up to 8 shows the hero list, filtered by parliament position unless the index is
 * 0 or below. A higher index shows the fragment list with a detail panel for the selected
 * fragment. Both lists draw rows from one shared GameObjectPool, which each view re-initializes
 * with its own prefab and root, and each rebuild first releases all rows of both lists. The last
 * tab is remembered between shows, and tab changes and legend card updates rebuild the current
 * view while the dialog is open.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;

public class HeroInventoryDlg : Dialog
{
	/// <summary>
	/// When set, the next show scrolls the hero list to the first summonable hero.
	/// </summary>
	public class Parameter : Dialog.DialogParameter
	{
        public bool topShowSummonableHero;
	}
	
	/// <summary>
	/// Selected indices above this value open the fragment view; indices up to it are used as hero
	/// parliament positions.
	/// </summary>
	private const int HERO_TITLES_COUNT = 8;
	
	[SerializeField] private UIScrollView _heroScrollView;
	[SerializeField] private UITable _heroTable;
	[SerializeField] private GameObject _heroItemPrefab;
	[SerializeField] private GameObject _heroItemRoot;
	[SerializeField] private UILabel _noHeroHintText;
	
	[SerializeField] private UIScrollView _heroFragmentScrollView;
	[SerializeField] private UITable _heroFragmentTable;
	[SerializeField] private GameObject _heroFragmentPrefab;
	[SerializeField] private GameObject _heroFragmentRoot;
	[SerializeField] private UILabel _noHeroFragmentHintText;
	
	[SerializeField] private GameObject _leftHeroFragmentRoot;
	[SerializeField] private ParliamentHeroItem _leftHeroFragmentItem;
	[SerializeField] private UILabel _leftHeroFragmentName;
	[SerializeField] private UILabel _leftHeroFragmentDesc;
	
	[SerializeField] private GameObject _heroInfoRoot;
	[SerializeField] private GameObject _heroFragmentInfoRoot;
	
    [SerializeField] private EquipmentForgeTabBar _tabBar;
	
	private bool _topShowSummonableHero;
	/// <summary>
	/// Keyed by index in the filtered config list, so the keys skip heroes that produced no row.
	/// </summary>
	private Dictionary<int, HeroInventorySlot> _itemDict = new Dictionary<int, HeroInventorySlot>();
	private Dictionary<int, HeroInventoryFragmentSlot> _itemFragmentDict = new Dictionary<int, HeroInventoryFragmentSlot>();
	private GameObjectPool _itemPool = new GameObjectPool();
    /// <summary>
    /// Persists across hide and show; -1 means no tab has been picked yet, and Initialize then
    /// falls back to tab 0.
    /// </summary>
    private int _tabPickedIndex = -1;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
		var parameter = orgParam as Parameter;
		// A null parameter or one of another type keeps the previous flag.
		if (parameter != null)
		{
			_topShowSummonableHero = parameter.topShowSummonableHero;
		}
        Initialize();
    }
			
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
		// Unsubscribes before clearing rows, matching the single subscription added in Initialize.
		RemoveEventHandler();
		ClearAllData();
    }
			
	void Initialize()
    {
        _tabBar.SelectedIndex = _tabPickedIndex >= 0 ? _tabPickedIndex : 0;
        HandleTabSelected(_tabBar.SelectedIndex);
        // The view is built before the handlers are attached, and OnHide detaches them, so each
        // show holds one subscription to each event.
        AddEventHandler();
		if (_topShowSummonableHero)
		{
			// Reset so that only this show scrolls; it needs _itemDict, which HandleTabSelected
			// has just filled if a hero tab is selected.
			_topShowSummonableHero = false;
			CheckSummonableHero2TopShow();
		}
    }

	/// <summary>
	/// Scrolls so that the first summonable hero sits near the top. The distance is its y minus the
	/// y of the first enumerated row, plus 50. For example, a first row at y 0 and a summonable row
	/// at y -300 give -250, so the panel springs to y 250 with strength 13.
	/// </summary>
	void CheckSummonableHero2TopShow()
	{
		HeroInventorySlot firstItem = null;
		foreach (var item in _itemDict)
		{
			if (firstItem == null)
			{
				firstItem = item.Value;
			}
			if (item.Value.HeroSummonable)
			{
			    float offset = 50.0f;
			    float distance = item.Value.transform.localPosition.y - firstItem.transform.localPosition.y + offset;
			    SpringPanel.Begin(_heroScrollView.gameObject, new Vector3(_heroScrollView.transform.localPosition.x, -distance), 13f);
				break;
			}
		}
	}
		
    private void HandleTabSelected(int index)
    {
	    if (_tabBar.SelectedIndex > HERO_TITLES_COUNT)
	    {
		    ShowHeroFragment();
	    }
	    else
	    {
		    ShowHeroContent(_tabBar.SelectedIndex);
	    }
		// Remembered so that the next Initialize reopens this tab.
		_tabPickedIndex = index;
    }
			
    private void UpdateUI()
    {
        ShowHeroContent();
    }
	
	private void ShowHeroContent(int heroTitlePosition = 0)
    {
        // Points the shared pool at the hero prefab and root before rows are cleared and created.
        _itemPool.Initialize(_heroItemPrefab, _heroItemRoot);
	    NGUITools.SetActive(_heroInfoRoot, true);
	    NGUITools.SetActive(_heroFragmentInfoRoot, false);
		
		ClearAllData();
		List<ParliamentHeroInfo> parliamentHeroInfoList = ConfigManager.inst.DB_ParliamentHero.GetParliamentHeroInfoList();
		// A position of 0 or below means all heroes; otherwise only heroes whose
		// ParliamentPosition equals the tab index are kept.
		List<ParliamentHeroInfo> filteredList = heroTitlePosition <= 0 ? parliamentHeroInfoList : parliamentHeroInfoList.FindAll(x => x.ParliamentPosition == heroTitlePosition);
		List<DB.LegendCardData> legendCardDataList = DB.DBManager.inst.DB_LegendCard.GetLegendCardDataListByUid(PlayerData.inst.uid);
		if (filteredList != null)
		{
			for (int i = 0; i < filteredList.Count; ++i)
			{
				ParliamentHeroInfo heroInfo = filteredList[i];
				// A hero gets a row if the player owns its legend card, or failing that, if its
				// config ChipCount is above 0.
				DB.LegendCardData legendCardData = legendCardDataList == null ? null : legendCardDataList.Find(x => x.LegendId == heroInfo.internalId);
				if (legendCardData != null)
				{
					var item = CreateItemRenderer(legendCardData);
					_itemDict.Add(i, item);
				}				
				else if (heroInfo.ChipCount > 0)
				{
					var item = CreateItemRenderer(heroInfo);
					_itemDict.Add(i, item);
				}
			}
		}	
		// The hint text differs for the full list and the position-filtered list; its parent is
		// shown only when no row was created.
		_noHeroHintText.text = heroTitlePosition <= 0 ? Utils.XLAT("hero_no_heroes_description") : Utils.XLAT("hero_no_heroes_type_description");
	    var hintRoot = _noHeroHintText.transform.parent.gameObject;
	    NGUITools.SetActive(hintRoot, _itemDict.Count <= 0);
		
		Reposition();
    }
	
	private void ShowHeroFragment()
	{
		_itemPool.Initialize(_heroFragmentPrefab, _heroFragmentRoot);
	    NGUITools.SetActive(_heroInfoRoot, false);
	    NGUITools.SetActive(_heroFragmentInfoRoot, true);
	    // The left detail panel stays hidden unless a fragment row is selected below.
	    NGUITools.SetActive(_leftHeroFragmentRoot, false);
		
		ClearAllData();
		List<ParliamentHeroInfo> parliamentHeroInfoList = ConfigManager.inst.DB_ParliamentHero.GetParliamentHeroInfoList();
		if (parliamentHeroInfoList != null && parliamentHeroInfoList.Count > 0)
		{
			//排序，按照「傳奇卡品質」由高到低排序，再按照「傳奇卡編號」由低到高排序
			parliamentHeroInfoList.Sort((ParliamentHeroInfo a, ParliamentHeroInfo b) =>
			{
			    // For example, qualities 3, 5, 5 with ids 7, 2, 9 sort to (5,2), (5,9), (3,7).
			    if (b.quality.CompareTo(a.quality) != 0)
			    {
			        return b.quality.CompareTo(a.quality);
			    }
			    return a.internalId.CompareTo(b.internalId);
			});
			
			bool isFirstFragmentAlreadyShowed = false;
			for (int i = 0; i < parliamentHeroInfoList.Count; ++i)
			{
			    if (parliamentHeroInfoList[i].ChipCount > 0)
			    {
					var item = CreateFragmentItemRenderer(parliamentHeroInfoList[i]);
					_itemFragmentDict.Add(i, item);
					// The first row created is selected, which highlights it and fills the left
					// panel; rows created later start unhighlighted through their own SetData.
					if (isFirstFragmentAlreadyShowed == false)
					{
						ShowFirstFragment(parliamentHeroInfoList[i]);
					}
					isFirstFragmentAlreadyShowed = true;
			    }
			}
		}
	    var hintRoot = _noHeroFragmentHintText.transform.parent.gameObject;
	    NGUITools.SetActive(hintRoot, _itemFragmentDict.Count <= 0);
		
		Reposition(false);
	}
	
	private void ClearAllData()
	{
		ClearData(true);
		ClearData(false);
	}
	
	/// <summary>
	/// Fragment rows also lose the OnFragmentPressed subscription added in
	/// CreateFragmentItemRenderer, so the handler is not attached twice if the pool hands the same
	/// object out again.
	/// </summary>
	private void ClearData(bool isHeroCard = true)
	{
		if (isHeroCard)
		{
			foreach (var item in _itemDict)
			{
				var go = item.Value.gameObject;
				go.SetActive(false);
				_itemPool.Release(go);
			}
			_itemDict.Clear();
		}
		else
		{
			foreach (var item in _itemFragmentDict)
			{
				item.Value.OnFragmentPressed -= OnFragmentPressed;
				var go = item.Value.gameObject;
				go.SetActive(false);
				_itemPool.Release(go);
			}
			_itemFragmentDict.Clear();
		}
		_itemPool.Clear();
	}
	
	/// <summary>
	/// Repositions only the table of the view being shown, resets its scroll view, and then toggles
	/// that scroll view off and on.
	/// </summary>
	private void Reposition(bool isHeroCard = true)
	{
		if (isHeroCard)
		{
			_heroTable.repositionNow = true;
			_heroTable.Reposition();
			_heroScrollView.ResetPosition();
	
			_heroScrollView.gameObject.SetActive(false);
			_heroScrollView.gameObject.SetActive(true);
		}
		else
		{
			_heroFragmentTable.repositionNow = true;
			_heroFragmentTable.Reposition();
			_heroFragmentScrollView.ResetPosition();
	
			_heroFragmentScrollView.gameObject.SetActive(false);
			_heroFragmentScrollView.gameObject.SetActive(true);
		}
	}

    /// <summary>
    /// Both overloads take a row from the pool under the hero table; this one fills it from owned
    /// card data, the other from config only.
    /// </summary>
    private HeroInventorySlot CreateItemRenderer(DB.LegendCardData legendCardData)
    {
        GameObject itemGO = _itemPool.AddChild(_heroTable.gameObject);
		itemGO.SetActive(true);
        HeroInventorySlot item = itemGO.GetComponent<HeroInventorySlot>();
		item.SetData(legendCardData);
		return item;
	}
	
	private HeroInventorySlot CreateItemRenderer(ParliamentHeroInfo heroInfo)
	{
        GameObject itemGO = _itemPool.AddChild(_heroTable.gameObject);
		itemGO.SetActive(true);
        HeroInventorySlot item = itemGO.GetComponent<HeroInventorySlot>();
		item.SetData(heroInfo);
		return item;
	}
	
	private HeroInventoryFragmentSlot CreateFragmentItemRenderer(ParliamentHeroInfo heroInfo)
	{
        GameObject itemGO = _itemPool.AddChild(_heroFragmentTable.gameObject);
		itemGO.SetActive(true);
        HeroInventoryFragmentSlot item = itemGO.GetComponent<HeroInventoryFragmentSlot>();
		item.SetData(heroInfo);
		item.OnFragmentPressed += OnFragmentPressed;
		return item;
	}
	
	private void ShowFirstFragment(ParliamentHeroInfo heroInfo)
	{
		if (heroInfo != null)
		{
			OnFragmentPressed(heroInfo);
		}
	}
	
	/// <summary>
	/// Shared by row presses and ShowFirstFragment. Every fragment row re-checks whether it is the
	/// selected one, then the left panel shows the chip item's name in the hero's quality color,
	/// its description, and the fragment icon. If the chip item is missing, the labels keep their
	/// previous text.
	/// </summary>
	private void OnFragmentPressed(ParliamentHeroInfo heroInfo)
	{
		foreach (var item in _itemFragmentDict)
		{
			item.Value.RefreshUI(heroInfo);
		}
		
		if (heroInfo != null)
		{
			var itemInfo = ConfigManager.inst.DB_Items.GetItem(heroInfo.chipItem);
			if (itemInfo != null)
			{
				_leftHeroFragmentName.text = itemInfo.LocName;
				_leftHeroFragmentName.color = heroInfo.QualityColor;
				_leftHeroFragmentDesc.text = itemInfo.LocDescription;
			}
			_leftHeroFragmentItem.SetFragmentData(heroInfo, false);
			NGUITools.SetActive(_leftHeroFragmentRoot, true);
		}
	}

	/// <summary>
	/// Any legend card change rebuilds the current tab.
	/// </summary>
	private void OnLegendCardDataUpdated(DB.LegendCardData legendCardData)
    {
        HandleTabSelected(_tabBar.SelectedIndex);
    }

    private void AddEventHandler()
    {
        _tabBar.OnSelectedHandler += HandleTabSelected;
        DB.DBManager.inst.DB_LegendCard.onDataUpdate += OnLegendCardDataUpdated;
    }

    private void RemoveEventHandler()
    {
        _tabBar.OnSelectedHandler -= HandleTabSelected;
        DB.DBManager.inst.DB_LegendCard.onDataUpdate -= OnLegendCardDataUpdated;
    }
}
