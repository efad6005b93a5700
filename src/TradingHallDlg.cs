/*
 * Runs a two-tab trading hall dialog. Tab 0 shows a tree of level-1 catalogs next to a buy list,
 * and tab 1 hands off to the sell and shelf views. The buy list is built in stages: ResetBuyData
 * filters the exchange config entries by the selected catalog ids and by two checkbox filters,
 * then sorts them. GenerateBuyContent then creates up to MAX_BUY_COUNT_SHOW slots from a pool that
 * it shares with the catalog. Longer lists add a wrap-content component that recycles those slots.
 * Server data comes through TradingHallPayload callbacks, and per-open flags make the first-show
 * setup of each tab run once until OnClose resets them.
 */
using UI;
using UnityEngine;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class TradingHallDlg : Dialog
{
    /// <summary>
    /// Optional show parameter; OnShow copies openTabIndex into _curPickedTab, so a negative value
    /// selects the first toggle and a value past the toggle count switches no toggle on.
    /// </summary>
    public class Parameter : Dialog.DialogParameter
    {
        public int openTabIndex = 0;
    }

    /// <summary>
    /// Cap on slots created directly by GenerateBuyContent; when the filtered list is longer,
    /// UpdateBuyContent attaches the wrap content to recycle these slots across all entries.
    /// </summary>
    private const int MAX_BUY_COUNT_SHOW = 10;

    [SerializeField]
    private UIToggle[] _tabCategories = null;
    [SerializeField]
    private UILabel _labelCurrency = null;
    [SerializeField]
    private UILabel _labelOverdueGoodsCount = null;
    [SerializeField]
    private GameObject _leftTabContent = null;
    [SerializeField]
    private GameObject _rightTabContent = null;

    [SerializeField]
    private UISprite _hasGoodsSprite = null;
    [SerializeField]
    private UISprite _hasAvaliableGoodsSprite = null;

    [SerializeField]
    private GameObject _pickedGoodContent = null;
    [SerializeField]
    private GameObject _buyGoodsContent = null;
    [SerializeField]
    private TradingHallBuyGoodView _buyGoodView = null;
    [SerializeField]
    private TradingHallSellGoodView _sellGoodView = null;
    [SerializeField]
    private TradingHallShelfGoodView _shelfGoodView = null;

    [SerializeField]
    private UIScrollView _catalogScrollView = null;
    [SerializeField]
    private UITable _catalogTable = null;
    [SerializeField]
    private GameObject _catalogItemPrefab = null;
    [SerializeField]
    private GameObject _catalogItemRoot = null;

    [SerializeField]
    private UIScrollView _buyScrollView = null;
    [SerializeField]
    private UITable _buyTable = null;
    [SerializeField]
    private GameObject _buyItemPrefab = null;
    [SerializeField]
    private GameObject _buyItemRoot = null;
    [SerializeField]
    private GameObject _noGood2Show = null;

    /// <summary>
    /// Starts at -1 and is not reset by OnClose, so reopening without a Parameter returns to the
    /// tab picked last time.
    /// </summary>
    private int _curPickedTab = -1;
    /// <summary>
    /// Set on the first ShowTab0Content of an open so the catalog is built only once; RepositionBuy
    /// also reads it to decide whether to reset the buy scroll position.
    /// </summary>
    private bool _tab0Showed = false;
    private bool _tab1Showed = false;

    // catalog part
    private TradingHallCatalog _curCatalog = null;
    /// <summary>
    /// Keyed by position in the level-1 catalog config list, not by catalog id; non-positive ids
    /// are skipped, so keys can have gaps and key 0 may be missing.
    /// </summary>
    private Dictionary<int, TradingHallCatalog> _catalogItemDict = new Dictionary<int, TradingHallCatalog>();

    // buy part
    private TradingHallData.BuyGoodData _curPickedBuyGoodData = null;
    /// <summary>
    /// Both filter flags are restored per user in OnCreate, default to checked (stored value 1),
    /// and pick which TradingData predicate filters and shows buy entries.
    /// </summary>
    private bool _curHasGoodsChecked = true;
    private bool _curAvaliableGoodsChecked = true;
    /// <summary>
    /// Only attached once the list exceeds MAX_BUY_COUNT_SHOW; RemoveWC destroys the component when
    /// the list is short again.
    /// </summary>
    private UIWrapContentEx _wc = null;
    /// <summary>
    /// Filtered and sorted config entries for the current catalog; a slot's RealIndex is an index
    /// into this list.
    /// </summary>
    private List<ExchangeHallInfo> _curBuyInfoList = null;
    /// <summary>
    /// Keyed by list index; holds only the directly generated slots so ClearBuyData can unsubscribe
    /// and release them.
    /// </summary>
    private Dictionary<int, TradingHallBuySlot> _buyItemDict = new Dictionary<int, TradingHallBuySlot>();

    // share
    private GameObjectPool _itemPool = new GameObjectPool();

    // init.
    public override void OnCreate(UIControler.UIParameter orgParam)
    {
        // The unsubscribe before each subscribe keeps a handler from being registered twice if the
        // dialog is created again while still subscribed.
        base.OnCreate(orgParam);

        _curHasGoodsChecked = PlayerPrefsEx.GetIntByUid("exchange_hall_has_goods", 1) == 1;
        _curAvaliableGoodsChecked = PlayerPrefsEx.GetIntByUid("exchange_hall_has_avaliable_goods", 1) == 1;

        TradingHallPayload.Instance.OnSellDataUpdated -= OnSellDataUpdated;
        TradingHallPayload.Instance.OnSellDataUpdated += OnSellDataUpdated;

        TradingHallPayload.Instance.OnBuyDataUpdated -= OnBuyDataUpdated;
        TradingHallPayload.Instance.OnBuyDataUpdated += OnBuyDataUpdated;

        Oscillator.Instance.secondEvent -= OnSecondEvent;
        Oscillator.Instance.secondEvent += OnSecondEvent;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // A parameter of another type leaves _curPickedTab as it was.
        Parameter tdup = orgParam as Parameter;
        if (tdup != null)
        {
            _curPickedTab = tdup.openTabIndex;
        }

        // Turning a toggle on is expected to fire OnTabToggleUpdate, but UpdateUI below still
        // draws the current tab in case the toggle was already on.
        if (_curPickedTab < 0)
        {
            _tabCategories[0].value = true;
        }
        else if (_curPickedTab >= 0 && _curPickedTab < _tabCategories.Length)
        {
            _tabCategories[_curPickedTab].value = true;
        }

        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    /// <summary>
    /// Releases pooled slots, empties the child views and resets both first-show flags so the next
    /// open rebuilds the catalog and the sell/shelf views; all event subscriptions made by this
    /// dialog end here.
    /// </summary>
    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);

        ClearCatalogData();
        ClearBuyData();
        if (_buyGoodView != null)
        {
            _buyGoodView.ClearBuyGoodData();
        }
        if (_sellGoodView != null)
        {
            _sellGoodView.ClearSellGoodData();
        }
        if (_shelfGoodView != null)
        {
            _shelfGoodView.ClearShelfGoodData();
            _shelfGoodView.OnShelfGoodSuccessed -= OnShelfGoodSuccessed;
        }

        _tab0Showed = false;
        _tab1Showed = false;

        TradingHallPayload.Instance.OnSellDataUpdated -= OnSellDataUpdated;
        TradingHallPayload.Instance.OnBuyDataUpdated -= OnBuyDataUpdated;

        Oscillator.Instance.secondEvent -= OnSecondEvent;
    }

    // event handle.
    public void OnBuyGoldPressed()
    {
        OperationTrace.TraceClickGetMoreButton(name);
        Utils.ShowIAPStore(null);
    }

    /// <summary>
    /// With the has-goods filter on, the list is fully re-requested and rebuilt; otherwise it only
    /// refreshes data without a blocking screen and re-binds the existing slots.
    /// </summary>
    public void OnBackBuyGoodsPressed()
    {
        _curPickedBuyGoodData = null;

        if (_curHasGoodsChecked)
        {
            ShowBuyContent(true, true);
        }
        else
        {
            RequestBuyContent(false, (ret, data) =>
            {
                if (ret)
                {
                    ResetBuyContent();
                }
            });
        }
    }

    /// <summary>
    /// Redraws from the payload data already held (no request), then stores the new flag for this
    /// user.
    /// </summary>
    public void OnHasGoodsPressed()
    {
        _curHasGoodsChecked = !_curHasGoodsChecked;
        ShowCheckbox();
        ShowBuyContent(false, false);

        PlayerPrefsEx.SetIntByUid("exchange_hall_has_goods", _curHasGoodsChecked ? 1 : 0);
        PlayerPrefsEx.Save();
    }

    public void OnHasAvaliableGoodsPressed()
    {
        _curAvaliableGoodsChecked = !_curAvaliableGoodsChecked;
        ShowCheckbox();
        ShowBuyContent(false, false);

        PlayerPrefsEx.SetIntByUid("exchange_hall_has_avaliable_goods", _curAvaliableGoodsChecked ? 1 : 0);
        PlayerPrefsEx.Save();
    }

    /// <summary>
    /// Reacts only when a different tab becomes active; -1, when no toggle is on, is ignored. Index
    /// 0 shows tab 0 and any higher index shows tab 1.
    /// </summary>
    public void OnTabToggleUpdate()
    {
        int curTab = GetPickedTabIndex();
        if (curTab != _curPickedTab && curTab >= 0)
        {
            _curPickedTab = curTab;
            if (_curPickedTab <= 0)
            {
                ShowTab0Content();
            }
            else
            {
                ShowTab1Content();
            }
        }
    }

    public void OnRefreshGoodsPressed()
    {
        ShowBuyContent(true, true);
    }

    /// <summary>
    /// Does nothing visible when no good is picked. Otherwise it re-requests the current catalog
    /// behind a blocking screen and redraws the detail view only if the good is still found with a
    /// positive id.
    /// </summary>
    public void OnRefreshPickedPressed()
    {
        long catalog1Id = -1;
        long catalog2Id = -1;
        long catalog3Id = -1;
        TradingHallPayload.Instance.GetCatalogId(_curCatalog, ref catalog1Id, ref catalog2Id, ref catalog3Id);

        if (_curPickedBuyGoodData != null)
        {
            TradingHallPayload.Instance.GetBuyGoods(catalog1Id, catalog2Id, catalog3Id, true, (ret, data) =>
            {
                if (ret)
                {
                    var buyGoodData = TradingHallPayload.Instance.GetBuyGoodDataById(_curPickedBuyGoodData.ExchangeId);
                    if (buyGoodData != null && buyGoodData.ExchangeId > 0 && _buyGoodView != null)
                    {
                        _buyGoodView.UpdateUI(buyGoodData, _curCatalog);
                    }
                }
            });
        }
    }

    // update ui.
    private void UpdateUI()
    {
        ShowCheckbox();
        ShowMainContent();

        if (_curPickedTab <= 0)
        {
            ShowTab0Content();
        }
        else
        {
            ShowTab1Content();
        }
    }

    /// <summary>
    /// The first show builds the catalog and simulates a click on the entry at key 0, which reaches
    /// OnCatalogClicked and loads its buy list. Later shows reuse the catalog and only refresh the
    /// list, the same way the back button does.
    /// </summary>
    private void ShowTab0Content()
    {
        NGUITools.SetActive(_leftTabContent, true);
        NGUITools.SetActive(_rightTabContent, false);

        if (!_tab0Showed)
        {
            _tab0Showed = true;

            GenerateCatalog();
            if (_catalogItemDict.ContainsKey(0))
            {
                _curCatalog = _catalogItemDict[0];
                if (_curCatalog != null)
                {
                    _curCatalog.OnCatalogClicked();
                }
            }
        }
        else
        {
            if (_curHasGoodsChecked)
            {
                ShowBuyContent(true, true);
            }
            else
            {
                RequestBuyContent(true, (ret, data) =>
                {
                    if (ret)
                    {
                        ResetBuyContent();
                    }
                });
            }
        }
    }

    private void ShowTab1Content()
    {
        // Switching panels and refreshing the sell view are deferred by 0.05 seconds; the first
        // show also refreshes the shelf view and hooks its success event once.
        Utils.ExecuteInSecs(0.05f, () =>
        {
            NGUITools.SetActive(_leftTabContent, false);
            NGUITools.SetActive(_rightTabContent, true);

            if (!_tab1Showed)
            {
                _tab1Showed = true;

                _sellGoodView.UpdateUI(true, true);
                _shelfGoodView.UpdateUI(true);
                _shelfGoodView.OnShelfGoodSuccessed -= OnShelfGoodSuccessed;
                _shelfGoodView.OnShelfGoodSuccessed += OnShelfGoodSuccessed;
            }
            else
            {
                _sellGoodView.UpdateUI(true, true);
            }
        });
    }

    /// <summary>
    /// After a successful shelf action both views redraw with false arguments, unlike the true
    /// arguments used when the tab opens.
    /// </summary>
    private void OnShelfGoodSuccessed()
    {
        _sellGoodView.UpdateUI(false, false);
        _shelfGoodView.UpdateUI(false);
    }

    private void ShowMainContent()
    {
        _labelCurrency.text = Utils.FormatThousands(PlayerData.inst.userData.currency.gold.ToString());

        // The overdue badge is hidden when the count is zero or less.
        _labelOverdueGoodsCount.text = TradingHallPayload.Instance.GoodOverdueCount.ToString();
        NGUITools.SetActive(_labelOverdueGoodsCount.gameObject, (TradingHallPayload.Instance.GoodOverdueCount > 0));
    }

    private void ShowCheckbox()
    {
        if (_hasGoodsSprite != null)
        {
            NGUITools.SetActive(_hasGoodsSprite.gameObject, _curHasGoodsChecked);
        }

        if (_hasAvaliableGoodsSprite != null)
        {
            NGUITools.SetActive(_hasAvaliableGoodsSprite.gameObject, _curAvaliableGoodsChecked);
        }
    }

    /// <summary>
    /// Re-binds what already exists instead of creating slots: it swaps between the detail view and
    /// the list, then recomputes _curBuyInfoList. Each wrap-content child whose RealIndex still
    /// falls inside the list is shown and re-bound; the rest are hidden.
    /// </summary>
    private void ResetBuyContent()
    {
        if (_buyGoodView != null)
        {
            _buyGoodView.ClearBuyGoodData();
        }

        NGUITools.SetActive(_pickedGoodContent, (_curPickedBuyGoodData != null));
        NGUITools.SetActive(_buyGoodsContent, (_curPickedBuyGoodData == null));
        if (_curPickedBuyGoodData != null)
        {
            var buyGoodData = TradingHallPayload.Instance.TradingData.BuyGoodDataList.Find(x => { return (x.ExchangeId == _curPickedBuyGoodData.ExchangeId); });
            // When the picked good has left the payload list, a BuyGoodData built from its id
            // alone is used so the detail view still gets data.
            if (buyGoodData == null || buyGoodData.ExchangeId <= 0)
            {
                buyGoodData = new TradingHallData.BuyGoodData(_curPickedBuyGoodData.ExchangeId);
            }

            _buyGoodView.UpdateUI(buyGoodData, _curCatalog);
        }

        ResetBuyData();

        if (_wc != null)
        {
            for (int realIndex = 0; realIndex < _wc.transform.childCount; realIndex++)
            {
                Transform child = _wc.transform.GetChild(realIndex);
                if (child != null)
                {
                    TradingHallBuySlot buySlot = child.GetComponent<TradingHallBuySlot>();
                    if (buySlot != null)
                    {
                        if (_curBuyInfoList != null && buySlot.RealIndex < _curBuyInfoList.Count)
                        {
                            NGUITools.SetActive(buySlot.gameObject, true);
                            UpdateSpecialBuyContent(buySlot, buySlot.RealIndex);
                        }
                        else
                        {
                            NGUITools.SetActive(buySlot.gameObject, false);
                        }
                    }
                }
            }
        }

        ResetNoBuyHint();
    }

    /// <summary>
    /// Catalog matching depends on how many ids are positive: all three must match when all are
    /// set, the first two when only those are set, otherwise only the first. For example, ids (5,
    /// -1, -1) keep every entry whose catalog1stId is 5. The checkbox filters then narrow the
    /// result, and with neither box checked every catalog match stays.
    /// </summary>
    private void ResetBuyData()
    {
        long catalog1Id = -1;
        long catalog2Id = -1;
        long catalog3Id = -1;
        TradingHallPayload.Instance.GetCatalogId(_curCatalog, ref catalog1Id, ref catalog2Id, ref catalog3Id);

        _curBuyInfoList = ConfigManager.inst.DB_ExchangeHall.GetExchangeHallInfoList().FindAll(x =>
            {
                if (catalog1Id > 0 && catalog2Id > 0 && catalog3Id > 0)
                {
                    return (x.catalog1stId == catalog1Id && x.catalog2ndId == catalog2Id && x.catalog3rdId == catalog3Id);
                }
                else if (catalog1Id > 0 && catalog2Id > 0)
                {
                    return (x.catalog1stId == catalog1Id && x.catalog2ndId == catalog2Id);
                }
                else
                {
                    return (x.catalog1stId == catalog1Id);
                }
            });

        if (_curBuyInfoList == null)
        {
            return;
        }

        if (_curHasGoodsChecked && _curAvaliableGoodsChecked)
        {
            _curBuyInfoList = _curBuyInfoList.FindAll(x =>
                {
                    return TradingHallPayload.Instance.TradingData.HasThisGoodInBuyAvailable(x.internalId);
                });
        }
        else if (_curHasGoodsChecked)
        {
            _curBuyInfoList = _curBuyInfoList.FindAll(x =>
                {
                    return TradingHallPayload.Instance.TradingData.HasThisGood2Buy(x.internalId);
                });
        }
        else if (_curAvaliableGoodsChecked)
        {
            _curBuyInfoList = _curBuyInfoList.FindAll(x =>
                {
                    return TradingHallPayload.Instance.TradingData.HasThisGoodAvailable(x.internalId);
                });
        }
        SortBuyContent();
    }

    private void ClearCatalogData()
    {
        // Each handler is removed before the object goes back to the pool, so a reused object
        // cannot call into this dialog twice.
        foreach (var item in _catalogItemDict)
        {
            item.Value.OnCurrentCatalogClicked -= OnCatalogClicked;
            var obj = item.Value.gameObject;
            obj.SetActive(false);
            _itemPool.Release(obj);
        }

        _catalogItemDict.Clear();
        _itemPool.Clear();
    }

    /// <summary>
    /// resetScrollView false keeps the scroll position, which OnCatalogClicked uses when a click
    /// only re-lays out the tree.
    /// </summary>
    private void RepositionCatalog(bool resetScrollView = true)
    {
        _catalogTable.repositionNow = true;
        _catalogTable.Reposition();

        if (resetScrollView)
        {
            _catalogScrollView.ResetPosition();
            _catalogScrollView.gameObject.SetActive(false); // refresh panel's cllipping.
            _catalogScrollView.gameObject.SetActive(true);
        }
    }

    private TradingHallCatalog GenerateCatalogSlot(int catalogLevel, long catalogId)
    {
        // The shared pool is re-pointed at the catalog prefab here, because buy slot creation
        // points it at a different prefab.
        _itemPool.Initialize(_catalogItemPrefab, _catalogItemRoot);

        GameObject itemInstance = _itemPool.AddChild(_catalogTable.gameObject);
        NGUITools.SetActive(itemInstance, true);

        TradingHallCatalog item = itemInstance.GetComponent<TradingHallCatalog>();
        item.SetData(catalogLevel, catalogId);
        item.OnCurrentCatalogClicked += OnCatalogClicked;

        return item;
    }

    /// <summary>
    /// Only level-1 catalogs are created here; an entry whose id is not positive takes no slot,
    /// although its index is still used as the dictionary key.
    /// </summary>
    private void GenerateCatalog()
    {
        ClearCatalogData();

        var cat1 = ConfigManager.inst.DB_ExchangeHall.GetCatalog1List();
        if (cat1 != null)
        {
            for (int realIndex = 0; realIndex < cat1.Count; realIndex++)
            {
                if (cat1[realIndex] > 0)
                {
                    var obj = GenerateCatalogSlot(1, cat1[realIndex]);
                    _catalogItemDict.Add(realIndex, obj);
                }
            }
        }

        RepositionCatalog();
    }

    private void ClearBuyData()
    {
        // Detaches the wrap content's item callback before releasing slots so that recycling
        // cannot re-bind released objects.
        if (_wc != null)
        {
            _wc.SortBasedOnScrollMovement();
            _wc.onInitializeItem -= OnInitItem;
        }

        foreach (var item in _buyItemDict)
        {
            item.Value.OnCurrentBuySlotClicked -= OnBuySlotClicked;
            var obj = item.Value.gameObject;
            obj.SetActive(false);
            _itemPool.Release(obj);
        }

        _buyItemDict.Clear();
        _itemPool.Clear();
    }

    /// <summary>
    /// Scroll state is reset only before tab 0 has been shown or when forceUpdate is set; rebuilds
    /// while browsing keep the current scroll position.
    /// </summary>
    private void RepositionBuy(bool forceUpdate = false)
    {
        _buyTable.repositionNow = true;
        _buyTable.Reposition();

        if (!_tab0Showed || forceUpdate)
        {
            _buyScrollView.enabled = true;
            _buyScrollView.ResetPosition();
            _buyScrollView.restrictWithinPanel = true;
            _buyScrollView.InvalidateBounds();
        }
    }

    /// <summary>
    /// The slot is bound through the three-argument UpdateSpecialBuyContent, which binds only when
    /// the good has a positive ExchangeId.
    /// </summary>
    private TradingHallBuySlot GenerateBuySlot(TradingHallData.BuyGoodData buyGoodData, int realIndex)
    {
        _itemPool.Initialize(_buyItemPrefab, _buyItemRoot);

        GameObject itemInstance = _itemPool.AddChild(_buyTable.gameObject);
        TradingHallBuySlot item = itemInstance.GetComponent<TradingHallBuySlot>();
        item.OnCurrentBuySlotClicked += OnBuySlotClicked;

        UpdateSpecialBuyContent(item, buyGoodData, realIndex);

        return item;
    }

    /// <summary>
    /// The layout is refreshed without a scroll reset, and the previous highlight is cleared before
    /// the new catalog is stored. The list reloads for an unfolded catalog or any level 1 or 2
    /// catalog, so a folded catalog of another level keeps the current list.
    /// </summary>
    private void OnCatalogClicked(TradingHallCatalog catalog)
    {
        RepositionCatalog(false);
        ResetCatalogColor();

        _curCatalog = catalog;
        _curPickedBuyGoodData = null;

        if (catalog != null)
        {
            if (!catalog.Folded || catalog.CatalogLevel == 1 || catalog.CatalogLevel == 2)
            {
                ShowBuyContent(true, true);
                catalog.SetNameColor();
            }
        }
    }

    private void ResetCatalogColor()
    {
        var catalog = _catalogTable.GetComponentsInChildren<TradingHallCatalog>(true);
        if (catalog != null)
        {
            for (int i = 0; i < catalog.Length; i++)
            {
                catalog[i].ResetNameColor();
            }
        }
    }

    /// <summary>
    /// Fetches current stock before opening the detail view. If the good is missing or its
    /// ItemTotalCount is zero, a sold-out toast is shown and the list is re-bound instead; on
    /// request failure nothing changes.
    /// </summary>
    private void OnBuySlotClicked(TradingHallData.BuyGoodData buyGoodData)
    {
        if (buyGoodData == null)
        {
            return;
        }

        RequestBuyContent(true, (ret, data) =>
            {
                if (ret)
                {
                    buyGoodData = TradingHallPayload.Instance.TradingData.BuyGoodDataList.Find(x => { return (x.ExchangeId == buyGoodData.ExchangeId); });
                    if (buyGoodData != null && buyGoodData.ItemTotalCount > 0)
                    {
                        _curPickedBuyGoodData = buyGoodData;
                        NGUITools.SetActive(_pickedGoodContent, true);
                        NGUITools.SetActive(_buyGoodsContent, false);
                        if (_buyGoodView != null)
                        {
                            _buyGoodView.UpdateUI(buyGoodData, _curCatalog);
                        }
                    }
                    else
                    {
                        UIManager.inst.toast.Show(Utils.XLAT("toast_exchange_hall_item_sold_out"), null, 3.0f, true);
                        ResetBuyContent();
                    }
                }
            });
    }

    /// <summary>
    /// Re-binds the existing slots first, so the screen shows filtered data at once, then clears
    /// and rebuilds with an optional request.
    /// </summary>
    private void ShowBuyContent(bool catalogClicked = false, bool blockScreen = false)
    {
        ResetBuyContent();
        UpdateBuyContent(catalogClicked, blockScreen);
    }

    /// <summary>
    /// Requires _curBuyInfoList to be non-null, as ResetBuyData leaves it. At most
    /// MAX_BUY_COUNT_SHOW slots are made; each is first bound to a BuyGoodData built from
    /// internalId, then re-bound to the payload entry for that index.
    /// </summary>
    private void GenerateBuyContent()
    {
        ClearBuyData();

        for (int realIndex = 0; realIndex < MAX_BUY_COUNT_SHOW; realIndex++)
        {
            if (realIndex < _curBuyInfoList.Count && _curBuyInfoList[realIndex].internalId > 0)
            {
                var item = GenerateBuySlot(new TradingHallData.BuyGoodData(_curBuyInfoList[realIndex].internalId), realIndex);
                UpdateSpecialBuyContent(item, realIndex);
                _buyItemDict.Add(realIndex, item);
            }
        }

        RepositionBuy();
    }

    /// <summary>
    /// The three catalog ids start at -1 before GetCatalogId fills them; the callback may be null,
    /// in which case the result is dropped.
    /// </summary>
    private void RequestBuyContent(bool blockScreen, System.Action<bool, object> callback)
    {
        long catalog1Id = -1;
        long catalog2Id = -1;
        long catalog3Id = -1;
        TradingHallPayload.Instance.GetCatalogId(_curCatalog, ref catalog1Id, ref catalog2Id, ref catalog3Id);

        TradingHallPayload.Instance.GetBuyGoods(catalog1Id, catalog2Id, catalog3Id, blockScreen, (ret, data) =>
            {
                if (callback != null)
                {
                    callback(ret, data);
                }
            });
    }

    /// <summary>
    /// The list is always cleared first; when catalogClicked is set the rebuild waits for a
    /// successful request, so a failed request leaves the list empty.
    /// </summary>
    private void UpdateBuyContent(bool catalogClicked, bool blockScreen)
    {
        ClearBuyData();
        if (catalogClicked)
        {
            RequestBuyContent(blockScreen, (ret, data) =>
                {
                    if (ret)
                    {
                        UpdateBuyContent();
                    }
                });
        }
        else
        {
            UpdateBuyContent();
        }
    }

    /// <summary>
    /// Past the cap, the wrap content covers every entry with minIndex 1 - Count and maxIndex 0.
    /// With 25 entries that gives minIndex -24, so indices 0 through 24 are valid. Shorter lists
    /// drop the wrap content and force a scroll reset.
    /// </summary>
    private void UpdateBuyContent()
    {
        ResetBuyData();
        GenerateBuyContent();
        if (_curBuyInfoList != null && _curBuyInfoList.Count > MAX_BUY_COUNT_SHOW)
        {
            UpdateWC(_curBuyInfoList != null ? (-_curBuyInfoList.Count + 1) : 0, 0);
        }
        else
        {
            RemoveWC();
            RepositionBuy(true);
        }

        ResetNoBuyHint();
    }

    private void ResetNoBuyHint()
    {
        // The no-goods hint shows for a null or empty list.
        NGUITools.SetActive(_noGood2Show, (_curBuyInfoList == null || !(_curBuyInfoList.Count > 0)));
    }

    /// <summary>
    /// Orders descending by IsEquipment, then Quality, then Enhanced, then RequireLevel; only the
    /// final Prority tiebreak is ascending.
    /// </summary>
    private void SortBuyContent()
    {
        if (_curBuyInfoList != null)
        {
            _curBuyInfoList.Sort((x, y) =>
                {
                    if (x.IsEquipment != y.IsEquipment)
                    {
                        return y.IsEquipment.CompareTo(x.IsEquipment);
                    }
                    else
                    {
                        if (x.Quality != y.Quality)
                        {
                            return y.Quality.CompareTo(x.Quality);
                        }
                        else
                        {
                            if (x.Enhanced != y.Enhanced)
                            {
                                return y.Enhanced.CompareTo(x.Enhanced);
                            }
                            else
                            {
                                if (x.RequireLevel != y.RequireLevel)
                                {
                                    return y.RequireLevel.CompareTo(x.RequireLevel);
                                }
                                else
                                {
                                    return x.Prority.CompareTo(y.Prority);
                                }
                            }
                        }
                    }
                });
        }
    }

    /// <summary>
    /// Sets the slot's data, then its visibility through the same filter pairing as ResetBuyData.
    /// Both flags use HasThisGoodInBuyAvailable, has-goods alone uses HasThisGood2Buy, available
    /// alone uses the good's own ThisGoodAvailable, and no flags shows it. Without a positive
    /// ExchangeId nothing is changed.
    /// </summary>
    private void UpdateSpecialBuyContent(TradingHallBuySlot buySlot, TradingHallData.BuyGoodData buyGoodData, int realIndex)
    {
        if (buySlot != null && buyGoodData != null && buyGoodData.ExchangeId > 0)
        {
            buySlot.SetData(buyGoodData, realIndex);

            var obj = buySlot.transform.gameObject;
            if (_curHasGoodsChecked && _curAvaliableGoodsChecked)
            {
                NGUITools.SetActive(obj, TradingHallPayload.Instance.TradingData.HasThisGoodInBuyAvailable(buyGoodData.ExchangeId));
            }
            else if (_curHasGoodsChecked)
            {
                NGUITools.SetActive(obj, TradingHallPayload.Instance.TradingData.HasThisGood2Buy(buyGoodData.ExchangeId));
            }
            else if (_curAvaliableGoodsChecked)
            {
                NGUITools.SetActive(obj, buyGoodData.ThisGoodAvailable);
            }
            else
            {
                NGUITools.SetActive(obj, true);
            }
        }
    }

    private void UpdateSpecialBuyContent(TradingHallBuySlot buySlot, int realIndex)
    {
        if (buySlot == null)
        {
            return;
        }

        // Binds a BuyGoodData built from the list entry's internalId, then looks up the payload
        // entry with that id. If none exists, the three-argument overload gets null and leaves the
        // slot with the id-only data and its current active state.
        if (_curBuyInfoList != null && realIndex < _curBuyInfoList.Count && _curBuyInfoList[realIndex].internalId > 0)
        {
            buySlot.SetData(new TradingHallData.BuyGoodData(_curBuyInfoList[realIndex].internalId), realIndex);

            var buyGoodData = TradingHallPayload.Instance.TradingData.BuyGoodDataList.Find(x => { return (x.ExchangeId == _curBuyInfoList[realIndex].internalId); });
            UpdateSpecialBuyContent(buySlot, buyGoodData, realIndex);
        }
    }

    // wrap content.
    private void RemoveWC()
    {
        // Runs only when both the table and the wrap content are present.
        if (_buyTable && _wc)
        {
            _wc.RemoveScrollView();
            Object.Destroy(_wc);
        }
    }

    private void UpdateWC(int minIndex, int maxIndex)
    {
        if (_buyScrollView)
        {
            _buyScrollView.restrictWithinPanel = true;
            _buyScrollView.InvalidateBounds();
        }

        // Reuses a wrap content already on the root or adds one; the layout below uses 2 rows, 850
        // by 340 items and no culling.
        _wc = _buyItemRoot.GetComponent<UIWrapContentEx>();
        if (_wc == null)
        {
            _wc = _buyItemRoot.AddComponent<UIWrapContentEx>();
        }

        if (_wc != null)
        {
            _wc.rowNum = 2;
            _wc.minIndex = minIndex;
            _wc.maxIndex = maxIndex;
            _wc.itemWidth = 850;
            _wc.itemHeight = 340;
            _wc.cullContent = false;

            _wc.onInitializeItem -= OnInitItem;
            _wc.onInitializeItem += OnInitItem;

            _wc.SortBasedOnScrollMovement();
            _wc.WrapContent();
        }
    }

    /// <summary>
    /// Shows and binds only realIndex 0 through -minIndex, which is Count - 1 as set by
    /// UpdateBuyContent; with minIndex -24 that is 0 to 24, and any other index is hidden.
    /// </summary>
    private void OnInitItem(GameObject obj, int wrapIndex, int realIndex)
    {
        if (realIndex <= -_wc.minIndex && realIndex > -1)
        {
            NGUITools.SetActive(obj, true);
            TradingHallBuySlot buySlot = obj.GetComponent<TradingHallBuySlot>();
            UpdateSpecialBuyContent(buySlot, realIndex);
        }
        else
        {
            NGUITools.SetActive(obj, false);
        }
    }

    // data event.
    private void OnSellDataUpdated()
    {
        ShowMainContent();
    }

    private void OnBuyDataUpdated()
    {
        ShowMainContent();
    }

    private void OnSecondEvent(int time)
    {
        ShowMainContent();
    }

    /// <summary>
    /// Returns the first toggle that is on, or -1 when none is.
    /// </summary>
    private int GetPickedTabIndex()
    {
        for (int i = 0; i < _tabCategories.Length; i++)
        {
            if (_tabCategories[i].value)
            {
                return i;
            }
        }
        return -1;
    }
}
