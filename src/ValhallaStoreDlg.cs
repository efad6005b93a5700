/*
 * Valhalla store dialog with two tabs picked by the button bar: index 0 lists the alliance's
 * "hallvalor" store entries bought with valor coins, any other index lists the shop config entries
 * in the pick view and shows sacrifice crystals as currency. Category tabs filter both lists, with
 * "all" showing everything, and the current category is kept across tab switches and data change
 * events. Category tabs and item slots all come from one shared GameObjectPool that is
 * re-initialized with a different prefab for each kind. While shown, the dialog rebuilds the
 * visible list and currency on user, alliance store and alliance data changes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Logger = DP.Logger;
using DG.Tweening;
using Zaldania;
using UI;
using DB;
using I2.Loc;

public class ValhallaStoreDlg : Dialog
{
    [SerializeField]
    private GameObject _objNoShopItem;
    [SerializeField]
    private UILabel _labelItemCount;
    [SerializeField]
    private UITexture _textureCurrencyItem;
    [SerializeField]
    private GameObject _objShopView;
    [SerializeField]
    private GameObject _objItemPickView;
    [SerializeField]
    private UIButtonBar _buttonBar;
    [SerializeField]
    private UIScrollView _scrollView;
    [SerializeField]
    private UIGrid _grid;
    [SerializeField]
    private GameObject _itemShopPickPrefab;
    [SerializeField]
    private GameObject _itemShopBuyPrefab;
    [SerializeField]
    private UIScrollView _categoryScrollView;
    [SerializeField]
    private UITable _categoryTable;
    [SerializeField]
    private GameObject _categoryPrefab;

    /// <summary>
    /// Slots are keyed by their position in the current list; both dictionaries are emptied before
    /// either list is rebuilt.
    /// </summary>
    private Dictionary<int, ValhallaStoreBuySlot> _itemShopBuyDict = new Dictionary<int, ValhallaStoreBuySlot>();
    private Dictionary<int, ValhallaStorePickSlot> _itemShopPickDict = new Dictionary<int, ValhallaStorePickSlot>();
    /// <summary>
    /// The "all" tab is stored under -1 and the other tabs under their index in the category id
    /// list, so ids skipped for missing config leave gaps.
    /// </summary>
    private Dictionary<int, Category> _categoryDict = new Dictionary<int, Category>();
    private GameObjectPool _itemPool = new GameObjectPool();
    /// <summary>
    /// Holds either the string "all" or a boxed long category id; the filters unbox it with (long),
    /// so only those two kinds may be stored here.
    /// </summary>
    private System.Object _currentCategoryId = "all";
    private long _currencyItemId;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        _buttonBar.SelectedIndex = 0;
        _buttonBar.OnSelectedHandler = OnSelectedHandler;
        _currencyItemId = ConfigManager.inst.DB_AllianceHeroHallShop.GetShopCurrencyItemId();
        UpdateCategory();
        UpdateCurrency();
        // The cached store table is cleared before the fetch; the list is built only in the
        // callback, on success, and only while the dialog still exists (Unity's overloaded this !=
        // null check).
        DBManager.inst.DB_AllianceStore.Clear();
        RefreshStoreData((bool ret, object data) =>
        {
            if (ret && this != null)
            {
                // The dialog always opens on "all", matching the category tab that UpdateCategory
                // marks as selected.
                UpdateShopUI("all");
            }
        });

        AddEventHandler();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        // Handler and data events are detached and all pooled objects released, so a hidden dialog
        // does not rebuild on data changes.
        _buttonBar.OnSelectedHandler = null;
        ClearCategory();
        ClearShopPickData();
        ClearShopBuyData();
        RemoveEventHandler();
    }

    public void OnItemGetClick()
    {
        // On the buy tab this button opens the smelter; on the pick tab it first requires
        // CanOpenValhalla and then offers the ceremony screen.
        if (_buttonBar.SelectedIndex == 0)
        {
            UIManager.inst.OpenDlg("Valhalla/ValhallaStoreSmelterDlg", null, true, true, true);
        }
        else
        {
            if (!ValhallaPayload.Instance.CanOpenValhalla())
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_hero_hall_not_there"), null, 3f, true);
                return;
            }
            var paramDict = new Dictionary<string, string>();
            paramDict.Add("0", ValhallaPayload.Instance.SacrificeCrystalName);
            var messageParam = new MessageBoxWith1Button.Parameter();
            messageParam.Title = Utils.XLAT("id_uppercase_confirm");
            messageParam.Content = ScriptLocalization.GetWithPara("alliance_hero_hall_store_ceremony_needed_description", paramDict, true);
            messageParam.Okay = Utils.XLAT("id_uppercase_okay");
            messageParam.OkayCallback = () =>
            {
                // Goes through OpenValhallaFunction, so the sacrifice switch can still show the
                // closed toast.
                ValhallaPayload.Instance.OpenValhallaFunction("Valhalla/ValhallaCeremonyDlg", null);
            };
            UIManager.inst.OpenPopup("MessageBoxWith1Button", messageParam);
        }
    }

    public void OnBuyHistryClick()
    {
        ShowRecordByType(ValhallaStoreType.ValorCoin);
    }

    public void OnPickHistryClick()
    {
        ShowRecordByType(ValhallaStoreType.SacrificeCrystal);
    }

    private void ShowRecordByType(ValhallaStoreType type)
    {
        Hashtable param = new Hashtable();
        param["uid"] = PlayerData.inst.uid;
        // History type is 0 for valor coin purchases and 1 for everything else.
        param["type"] = type == ValhallaStoreType.ValorCoin ? 0 : 1;
        param["store_type"] = "hallvalor";
        MessageHub.inst.GetPortByAction("allianceStore:getStoreHistory").SendRequest(param, (bool ret, object data) =>
        {
            if (ret)
            {
                ValhallaStoreRecordPopup.Parameter parameter = new ValhallaStoreRecordPopup.Parameter();
                parameter.data = data;
                parameter.type = type;
                UIManager.inst.OpenPopup("Valhalla/ValhallaStoreRecordPopup", parameter);
            }
        }, true);
    }

    private void OnUserDataChanged(long userId)
    {
        if (PlayerData.inst.uid == userId)
        {
            // The store handler ignores its key, so a default key is enough to rebuild the visible
            // list.
            OnAllianceStoreDataChanged(default(AllianceStoreDataKey));
            UpdateCurrency();
        }
    }

    private void AddEventHandler()
    {
        DBManager.inst.DB_User.onDataChanged += OnUserDataChanged;
        DBManager.inst.DB_AllianceStore.onDataChanged += OnAllianceStoreDataChanged;
        DBManager.inst.DB_Alliance.onDataChanged += OnAllianceDataChanged;
    }

    private void RemoveEventHandler()
    {
        DBManager.inst.DB_User.onDataChanged -= OnUserDataChanged;
        DBManager.inst.DB_AllianceStore.onDataChanged -= OnAllianceStoreDataChanged;
        DBManager.inst.DB_Alliance.onDataChanged -= OnAllianceDataChanged;
    }

    /// <summary>
    /// Whichever tab is selected is rebuilt in full with the current category.
    /// </summary>
    private void OnAllianceStoreDataChanged(DB.AllianceStoreDataKey dataKey)
    {
        if (_buttonBar.SelectedIndex == 0)
        {
            UpdateShopUI(_currentCategoryId);
        }
        else
        {
            UpdateShopPickUI(_currentCategoryId);
        }
    }

    private void OnAllianceDataChanged(long allianceId)
    {
        if (PlayerData.inst.allianceId == allianceId)
        {
            OnAllianceStoreDataChanged(default(DB.AllianceStoreDataKey));
            UpdateCurrency();
        }
    }

    private void OnSelectedHandler(int pickedIndex)
    {
        if (pickedIndex == 0)
        {
            // Returning to the buy tab refetches store data; the pick tab is built from config
            // only, so it needs no request.
            DBManager.inst.DB_AllianceStore.Clear();
            RefreshStoreData((bool ret, object data) =>
            {
                if (ret && this != null)
                {
                    UpdateShopUI(_currentCategoryId);
                }
            });
        }
        else
        {
            UpdateShopPickUI(_currentCategoryId);
        }
        UpdateCurrency();
    }

    private void UpdateCurrency()
    {
        if (_buttonBar.SelectedIndex == 0)
        {
            BuilderFactory.Instance.HandyBuild(_textureCurrencyItem, ValhallaPayload.Instance.ValorCoinImagePath, null);
            _labelItemCount.text = Utils.FormatThousands(PlayerData.inst.userData.ValorCoin.ToString());
        }
        else
        {
            BuilderFactory.Instance.HandyBuild(_textureCurrencyItem, ValhallaPayload.Instance.SacrificeCrystalImagePath, null);
            // Without an alliance the crystal count shows "0".
            if (PlayerData.inst.allianceData != null)
            {
                _labelItemCount.text = Utils.FormatThousands(PlayerData.inst.allianceData.SacrificeCrystal.ToString());
            }
            else
            {
                _labelItemCount.text = "0";
            }
        }
    }

    private void RefreshStoreData(Action<bool, System.Object> callback)
    {
        Hashtable postData = new Hashtable();
        postData.Add("store_type", "hallvalor");
        MessageHub.inst.GetPortByAction("AllianceStore:getAllianceStoreItems").SendRequest(postData, callback, true);
    }

    private void UpdateShopUI(System.Object categoryId)
    {
        _currentCategoryId = categoryId;
        NGUITools.SetActive(_objShopView, true);
        NGUITools.SetActive(_objItemPickView, false);

        List<AllianceStoreData> dataList = new List<AllianceStoreData>();
        List<AllianceStoreData> itemList = DBManager.inst.DB_AllianceStore.GetMyAllianceStoreDataListByType("hallvalor");
        // "all" is detected through ToString so both the string and long forms of the id can be
        // compared; any other id is unboxed to long.
        if (categoryId.ToString() == "all")
        {
            dataList = itemList;
        }
        else
        {
            for (int i = 0; i < itemList.Count; ++i)
            {
                AllianceHeroHallShopInfo shopInfo = ConfigManager.inst.DB_AllianceHeroHallShop.Get(itemList[i]);
                // Store entries without a shop config are dropped from filtered views but kept in
                // "all".
                if (shopInfo != null && shopInfo.categoryId == (long)categoryId)
                    dataList.Add(itemList[i]);
            }
        }

        // Both slot kinds share _grid, so both are cleared before the buy slots are added.
        ClearShopPickData();
        ClearShopBuyData();
        for (int i = 0; i < dataList.Count; ++i)
        {
            var slot = GenerateShopBuySlot();
            slot.SetData(dataList[i]);
            _itemShopBuyDict.Add(i, slot);
        }
        // Only the buy view toggles the empty-state object.
        NGUITools.SetActive(_objNoShopItem, _itemShopBuyDict.Count <= 0);
        Reposition();
    }

    private void UpdateShopPickUI(System.Object categoryId)
    {
        _currentCategoryId = categoryId;
        NGUITools.SetActive(_objShopView, false);
        NGUITools.SetActive(_objItemPickView, true);

        List<AllianceHeroHallShopInfo> infoList = null;
        if (categoryId.ToString() == "all")
        {
            infoList = ConfigManager.inst.DB_AllianceHeroHallShop.GetInfoList();
        }
        else
        {
            infoList = ConfigManager.inst.DB_AllianceHeroHallShop.GetInfoListByCategoryId((long)categoryId);
        }
        ClearShopPickData();
        ClearShopBuyData();
        if (infoList != null)
        {
            for (int i = 0; i < infoList.Count; ++i)
            {
                var slot = GenerateShopPickSlot();
                slot.SetData(infoList[i]);
                _itemShopPickDict.Add(i, slot);
            }
        }
        Reposition();
    }

    private void UpdateCategory()
    {
        ClearCategory();
        var allC = GenerateCategory();
        // The "all" tab's id is the string "all", and Category.SetData marks it selected on
        // creation.
        allC.SetData("all", "item_uppercase_all_title", false);
        _categoryDict.Add(-1, allC);

        List<long> categoryIds = ConfigManager.inst.DB_AllianceHeroHallShop.GetShopCategoryIdList();
        for (int i = 0; i < categoryIds.Count; ++i)
        {
            AllianceHeroHallCategoryInfo categoryInfo = ConfigManager.inst.DB_AllianceHeroHallCategory.Get(categoryIds[i]);
            if (categoryInfo != null)
            {
                var category = GenerateCategory();
                category.SetData(categoryIds[i], categoryInfo.name, false);
                // Category ids with no category config get no tab.
                _categoryDict.Add(i, category);
            }
        }

        RepositionCategory();
    }

    private void ClearShopPickData()
    {
        // Slots are hidden and returned to the shared pool before the dictionary is emptied.
        foreach (var iter in _itemShopPickDict)
        {
            var item = iter.Value.gameObject;
            item.SetActive(false);
            _itemPool.Release(item);
        }

        _itemShopPickDict.Clear();
        _itemPool.Clear();
    }

    private void ClearShopBuyData()
    {
        foreach (var iter in _itemShopBuyDict)
        {
            var item = iter.Value.gameObject;
            item.SetActive(false);
            _itemPool.Release(item);
        }

        _itemShopBuyDict.Clear();
        _itemPool.Clear();
    }

    /// <summary>
    /// Forces the grid to lay out the new slots at once and scrolls back to the top.
    /// </summary>
    private void Reposition()
    {
        _grid.repositionNow = true;
        _grid.Reposition();
        _scrollView.ResetPosition();
    }

    private ValhallaStorePickSlot GenerateShopPickSlot()
    {
        // The shared pool is re-initialized with this prefab on every call, so the object it hands
        // out depends on the most recent Initialize.
        _itemPool.Initialize(_itemShopPickPrefab, _grid.gameObject);
        var itemObj = _itemPool.AddChild(_grid.gameObject);
        itemObj.SetActive(true);
        ValhallaStorePickSlot slot = itemObj.GetComponent<ValhallaStorePickSlot>();
        return slot;
    }

    private ValhallaStoreBuySlot GenerateShopBuySlot()
    {
        _itemPool.Initialize(_itemShopBuyPrefab, _grid.gameObject);
        var itemObj = _itemPool.AddChild(_grid.gameObject);
        itemObj.SetActive(true);
        ValhallaStoreBuySlot slot = itemObj.GetComponent<ValhallaStoreBuySlot>();
        return slot;
    }

    private void ClearCategory()
    {
        foreach (var iter in _categoryDict)
        {
            // GenerateCategory subscribes on every creation, so removing the handler here keeps a
            // reused Category from calling OnCategoryClicked more than once.
            iter.Value.OnCategoryClicked -= OnCategoryClicked;
            var item = iter.Value.gameObject;
            item.SetActive(false);
            _itemPool.Release(item);
        }

        _categoryDict.Clear();
        _itemPool.Clear();
    }

    private void RepositionCategory()
    {
        _categoryTable.repositionNow = true;
        _categoryTable.Reposition();
        _categoryScrollView.ResetPosition();
    }

    private Category GenerateCategory()
    {
        _itemPool.Initialize(_categoryPrefab, _categoryTable.gameObject);
        var itemObj = _itemPool.AddChild(_categoryTable.gameObject);
        itemObj.SetActive(true);
        Category item = itemObj.GetComponent<Category>();
        item.OnCategoryClicked += OnCategoryClicked;
        return item;
    }

    /// <summary>
    /// Called from Category after it has already updated the tab highlights; this only rebuilds the
    /// list for the selected store tab.
    /// </summary>
    private void OnCategoryClicked(System.Object categoryId)
    {
        _currentCategoryId = categoryId;
        if (_buttonBar.SelectedIndex == 0)
        {
            UpdateShopUI(categoryId);
        }
        else
        {
            UpdateShopPickUI(categoryId);
        }
    }
}
