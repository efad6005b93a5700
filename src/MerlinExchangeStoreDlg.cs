/*
 * Builds a shop dialog that lists Merlin trial exchange items by category and shows the player's
 * Merlin coin balance. On creation it reads the category names, subscribes to user data updates,
 * draws the coin label, builds one category button per name and fills the item table with every
 * entry. Clicking a category button rebuilds the item table with only that category's entries. One
 * GameObjectPool serves both tables and is reinitialized with the matching prefab before each slot
 * is made. OnClose releases the item slots and unsubscribes from user data updates.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UI;
using DB;

public class MerlinExchangeStoreDlg : Dialog
{
    [SerializeField]
    private UILabel _labelMerlinCoinCount;
    [SerializeField]
    private UITexture _textureMerlinCoin;

    [SerializeField]
    private UIScrollView _scrollView;
    [SerializeField]
    private UITable _table;
    [SerializeField]
    private UnityEngine.GameObject _itemPrefab;

    [SerializeField]
    private UIScrollView _categoryScrollView;
    [SerializeField]
    private UITable _categoryTable;
    [SerializeField]
    private UnityEngine.GameObject _categoryPrefab;

    /// <summary>
    /// Item slots keyed by their display index 0 to n-1 in the sorted list, so each filter change
    /// rebuilds the table from scratch instead of updating it.
    /// </summary>
    private Dictionary<int, MerlinExchangeSlot> _itemDict = new Dictionary<int, MerlinExchangeSlot>();
    /// <summary>
    /// Category buttons keyed by their index in _merlinShopItemCategories.
    /// </summary>
    private Dictionary<int, MerlinTrialsExchangeCatalog> _categoryDict = new Dictionary<int, MerlinTrialsExchangeCatalog>();
    private GameObjectPool _itemPool = new GameObjectPool();
    private List<string> _merlinShopItemCategories;

    public override void OnCreate(UIControler.UIParameter orgParam)
    {
        base.OnCreate(orgParam);

        _merlinShopItemCategories = ConfigManager.inst.DB_MerlinTrialsShop.GetCategoryList();

        AddEventHandler();
        ShowMainContent();
        UpdateCategory();
        // Start with the unfiltered list, since "all" is the case in UpdateUI that skips category
        // filtering.
        UpdateUI("all");
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        ClearData();
        RemoveEventHandler();
    }

    private void ShowMainContent()
    {
        // The balance is formatted with thousands separators before display.
        _labelMerlinCoinCount.text = Utils.FormatThousands(PlayerData.inst.userData.MerlinCoin.ToString());
        BuilderFactory.Instance.HandyBuild(_textureMerlinCoin, MerlinTrialsPayload.Instance.MerlinCoinImagePath, null, true, true, string.Empty);
    }

    private void UpdateCategory()
    {
        ClearCategory();
        for (int i = 0; i < _merlinShopItemCategories.Count; i++)
        {
            var catalog = GenerateCategory(_merlinShopItemCategories[i]);
            _categoryDict.Add(i, catalog);
        }
        RepositionCategory();
    }

    private void UpdateUI(string category = "all")
    {
        // Previous slots are released first, so each call, whether from OnCreate or a category
        // click, shows only the new selection.
        ClearData();
        var shopInfoList = ConfigManager.inst.DB_MerlinTrialsShop.GetInfoList();

        List<MerlinTrialsShopInfo> targetInfo = new List<MerlinTrialsShopInfo>();
        // Any value other than "all" filters by exact, case-sensitive match on category; a name
        // with no entries leaves the table empty.
        switch (category)
        {
            case "all":
                targetInfo = shopInfoList;
                break;
            default:
            {
                for (int i = 0; i < shopInfoList.Count; i++)
                {
                    if (shopInfoList[i].category == category)
                    {
                        targetInfo.Add(shopInfoList[i]);
                    }
                }
            }
                break;
        }

        // Ascending priority, so entries with priorities 3, 1, 2 show as 1, 2, 3; List.Sort is not
        // stable, so entries with equal priority may appear in any order.
        targetInfo.Sort((MerlinTrialsShopInfo a, MerlinTrialsShopInfo b) => { return a.priority.CompareTo(b.priority); });
        for (int i = 0; i < targetInfo.Count; i++)
        {
            var item = GenerateSlot(targetInfo[i]);
            _itemDict.Add(i, item);
        }
        Reposition();
    }

    private void AddEventHandler()
    {
        DBManager.inst.DB_User.onDataUpdate += OnUserDataUpdate;
    }

    private void RemoveEventHandler()
    {
        DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdate;
    }

    private void OnUserDataUpdate(long userId)
    {
        // The coin label is redrawn only for the local player's update, but every slot is
        // refreshed on any user update.
        if (userId == PlayerData.inst.uid)
        {
            ShowMainContent();
        }

        foreach (var item in _itemDict)
        {
            item.Value.RefreshUI();
        }
    }

    private void ClearData()
    {
        foreach (var item in _itemDict)
        {
            UnityEngine.GameObject go = item.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    private void Reposition()
    {
        _table.repositionNow = true;
        _table.Reposition();
        _scrollView.ResetPosition();
    }

    private MerlinExchangeSlot GenerateSlot(MerlinTrialsShopInfo shopInfo)
    {
        // The pool is shared with the category buttons, so it is pointed back at the item prefab
        // and table before every slot is made.
        _itemPool.Initialize(_itemPrefab, _table.gameObject);
        var item = _itemPool.AddChild(_table.gameObject);
        item.SetActive(true);
        var slot = item.GetComponent<MerlinExchangeSlot>();
        slot.SetData(shopInfo);
        return slot;
    }

    private void ClearCategory()
    {
        foreach (var item in _categoryDict)
        {
            // Unsubscribing before release keeps a pooled button from calling OnCategoryClicked
            // twice if it is handed out again.
            item.Value.OnCategoryClicked -= OnCategoryClicked;
            UnityEngine.GameObject go = item.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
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

    private MerlinTrialsExchangeCatalog GenerateCategory(string category)
    {
        _itemPool.Initialize(_categoryPrefab, _categoryTable.gameObject);
        var item = _itemPool.AddChild(_categoryTable.gameObject);
        item.SetActive(true);
        var catalog = item.GetComponent<MerlinTrialsExchangeCatalog>();
        catalog.SetData(category);
        catalog.OnCategoryClicked += OnCategoryClicked;
        return catalog;
    }

    private void OnCategoryClicked(string category)
    {
        // Rebuilds only the item table with the clicked category; the category buttons stay as
        // they are.
        UpdateUI(category);
    }
}
