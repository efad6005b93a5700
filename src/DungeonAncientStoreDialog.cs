/*
 * A shop window that shows one shop group at a time: a strip of top tabs with one per configured
 * group, a column of category toggles for the current group, and a grid of item entries. OnOpen
 * subscribes to item, user, shop-status and per-second events, resolves the group named in the
 * parameter, then builds the tabs, currency display and category toggles, and asks the shop
 * payload to update item status. Picking a category loads that group's shop rows, sorts them and
 * spawns one renderer per row. Picking another top tab tears down the items and category toggles
 * and rebuilds them for the new group, while the tabs stay. OnClose removes every subscription and
 * destroys all spawned objects.
 */
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

public class DungeonAncientStoreDialog : Dialog
{
    public UITexture _currencyIcon;
    public UILabel _currencyCount;
    public UILabel _title;
    public GameObject _normalCurrencyNode;
    public GameObject _tripleCurrencyNode;
    public UIButton _buttonMagicSelter;
    public UIScrollView _itemScrollView;
    public UIGrid _itemGrid;
    public GameObject _itemPrefab;
    public UIScrollView _categoryScrollView;
    public UITable _categoryTable;
    public GameObject _categoryPrefab;
    public UIScrollView _topCategoryScrollView;
    public UITable _topCategoryTable;
    public GameObject _topCategoryPrefab;
    /// <summary>
    /// Cost-item slots for the magic_shop group, filled by index from the magic store's cost items
    /// in UpdateCurrency.
    /// </summary>
    public List<MagicStoreCostItem> _magicStoreCostItemList;
    private Parameter _param;
    private ShopCommonGroup _group;

    /// <summary>
    /// Spawned item GameObjects; Clear destroys them and empties the list before each rebuild.
    /// </summary>
    private List<GameObject> _items = new List<GameObject>();
    /// <summary>
    /// Spawned top tabs; ClearTopCategory also unhooks their click events.
    /// </summary>
    private List<DungeonStoreTopCategory> _topCategoryList = new List<DungeonStoreTopCategory>();
    private List<DungeonStoreCategoryToggle> _rightCategoryList = new List<DungeonStoreCategoryToggle>();
    /// <summary>
    /// Categories of the current group; UpdateCategory puts a null entry at index 0 to stand for
    /// the whole group.
    /// </summary>
    private List<ShopCommonCategory> _categories;
    /// <summary>
    /// group is the id string of the shop group to open; UpdateCurrency overwrites both fields with
    /// the current group's id and cost item name, so they follow tab switches.
    /// </summary>
    public class Parameter : DialogParameter
    {
        public string group;

        public string currency;
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // Each subscription here is removed in OnClose; the handlers only refresh the currency
        // display and the existing renderers.
        DBManager.inst.DB_Item.onDataChanged += OnItemChanged;
        DBManager.inst.DB_Item.onDataRemoved += OnItemChanged;
        DBManager.inst.DB_User.onDataUpdate += OnUserDataUpdate;
        ShopCommonPayload.Instance.OnShopItemStatusChanged += OnShopItemStatusChanged;
        Oscillator.Instance.secondEvent += OnSecond;
        _param = orgParam as Parameter;
        // If no group matches the id, _group is null and the category lookup falls back to group
        // id 0.
        _group = ConfigManager.inst.DB_ShopCommonGroup.Get(_param.group);
        _categories = ConfigManager.inst.DB_ConfigShopCommonCategory.GetByGroupID(_group != null ? _group.internalId : 0);
        // Order matters: the tabs read _param.group to mark the current tab, and UpdateUI then
        // builds the currency display and category toggles.
        UpdateTitle(_param.group);
        UpdateTopCategory();
        UpdateUI();

        UpdateItemStatus();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        DBManager.inst.DB_Item.onDataChanged -= OnItemChanged;
        DBManager.inst.DB_Item.onDataRemoved -= OnItemChanged;
        DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdate;
        ShopCommonPayload.Instance.OnShopItemStatusChanged -= OnShopItemStatusChanged;
        Oscillator.Instance.secondEvent -= OnSecond;
        Clear();
        ClearTopCategory();
        ClearRightCategory();
    }

    public void OnMagicSelterClick()
    {
        UIManager.inst.OpenDlg("MagicSelterDlg");
    }

    /// <summary>
    /// The item id is ignored; any item change or removal refreshes the currency count and every
    /// entry.
    /// </summary>
    private void OnItemChanged(long itemId)
    {
        UpdateCurrency();
        UpdateItems();
    }

    private void OnUserDataUpdate(long userId)
    {
        // Only updates for the local player refresh the view.
        if (userId == PlayerData.inst.uid)
        {
            UpdateCurrency();
            UpdateItems();
        }
    }

    /// <summary>
    /// Refreshes the existing entries in place without rebuilding the grid or re-sorting them.
    /// </summary>
    private void UpdateItems()
    {
        foreach (var item in _items)
        {
            var renderer = item.GetComponent<DungeonStoreRenderer>();
            renderer.UpdateUI();
        }
    }

    private void OnSecond(int time)
    {
        // The payload checks item status each second; status changes come back through
        // OnShopItemStatusChanged.
        ShopCommonPayload.Instance.SecondCheckShopStatus();
    }

    private void OnShopItemStatusChanged()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so a
        // callback arriving after the dialog is gone does nothing.
        if (null == this) { return; }
        UpdateItems();
    }

    private void UpdateItemStatus()
    {
        ShopCommonPayload.Instance.UpdateShopItemStatus(null);
    }

    private void UpdateTitle(string group)
    {
        _title.text = Utils.XLAT(ShopCommonPayload.Instance.ShopTitleKeyDict[group]);
    }

    private void UpdateCurrency()
    {
        // Starts from the single-currency layout; only magic_shop swaps in the three-slot layout.
        NGUITools.SetActive(_normalCurrencyNode, true);
        NGUITools.SetActive(_tripleCurrencyNode, false);
        // Writing the group id back keeps _param.group equal to the current tab, which
        // CheckTopCategory2Show and later tab rebuilds compare against.
        _param.currency = ShopCommonPayload.Instance.GetCostItemName(_group.internalId);
        _param.group = _group.id;
        if (_param.group == "magic_shop")
        {
            NGUITools.SetActive(_normalCurrencyNode, false);
            NGUITools.SetActive(_tripleCurrencyNode, true);
            if (_magicStoreCostItemList != null)
            {
                var itemIDList = ConfigManager.inst.DB_MagicStore.GetAllCostItems();
                if (itemIDList != null)
                {
                    // Slots and cost items are paired by index: with 3 slots and 2 cost items,
                    // slots 0 and 1 are filled and slot 2 keeps whatever it showed before.
                    for (var i = 0; i < _magicStoreCostItemList.Count; i++)
                    {
                        if (i < itemIDList.Count)
                        {
                            _magicStoreCostItemList[i].SetData(itemIDList[i]);
                            _magicStoreCostItemList[i].Refresh();
                        }
                    }
                }
            }
        }
        else
        {
            // The previous icon is released before a new one is built into the same texture.
            BuilderFactory.Instance.Release(_currencyIcon);
            // A group with a named cost item takes its icon from that item's config; otherwise the
            // group's own cost image path is used.
            if (!string.IsNullOrEmpty(ShopCommonPayload.Instance.GetCostItemName(_group.internalId)))
            {
                var item = ConfigManager.inst.DB_Items.GetItem(_param.currency);
                BuilderFactory.Instance.HandyBuild(_currencyIcon, item.ImagePath);
            }
            else
            {
                BuilderFactory.Instance.HandyBuild(_currencyIcon, ShopCommonPayload.Instance.GetCostPropImagePath(_param.group));
            }
            var count = ShopCommonPayload.Instance.GetCostCount(_group.internalId);
            _currencyCount.text = Utils.FormatThousands((count).ToString());
            // A count of zero or less shows in red.
            _currencyCount.color = count > 0 ? Color.white : Color.red;
        }
    }

    private void UpdateTopUI()
    {
        // The shop button is shown only when the current group is magic_shop.
        NGUITools.SetActive(_buttonMagicSelter.gameObject, _group != null && _group.id == "magic_shop"); // magic_shop
    }

    private void UpdateTopCategory()
    {
        // Clearing first lets this run again without doubling the tabs.
        ClearTopCategory();
        List<ShopCommonGroup> shopGroupInfoList = ConfigManager.inst.DB_ShopCommonGroup.GetInfoList();
        for (int i = 0; i < shopGroupInfoList.Count; i++)
        {
            GameObject obj = Utils.DuplicateGOB(_topCategoryPrefab, _topCategoryTable.transform);
            obj.SetActive(true);
            DungeonStoreTopCategory renderer = obj.GetComponent<DungeonStoreTopCategory>();
            // Only the tab whose group id equals _param.group is marked current.
            renderer.SetData(shopGroupInfoList[i], shopGroupInfoList[i].id == _param.group);
            renderer.OnStoreTopCategoryClick += OnStoreTopCategoryClick;
            _topCategoryList.Add(renderer);
        }
        RepositionTopCategory();

        // Tab positions are read after a 0.1 second delay; the null check skips the scroll if the
        // dialog was destroyed in the meantime.
        Utils.ExecuteInSecs(0.1f, () =>
        {
            if (null != this)
            {
                CheckTopCategory2Show();
            }
        });
    }

    /// <summary>
    /// Scrolls the tab strip when the current tab lies past the first four. Reaching the scroll
    /// needs index &gt; 4, so at least five tabs exist and elements 0 and 1 are safe to read.
    /// Example: tabs 150 units apart and the current tab at index 6 gives x = 150 * (6 - 4) + 100 =
    /// 400, so the strip springs to -400.
    /// </summary>
    private void CheckTopCategory2Show()
    {
        int index = 0;
        int showCount = 4;
        foreach (var category in _topCategoryList)
        {
            index++;
            if (category.ShopCommonGroupInfo != null && category.ShopCommonGroupInfo.id == _param.group && index > showCount)
            {
                float distance = _topCategoryList[1].transform.localPosition.x - _topCategoryList[0].transform.localPosition.x;
                float x = distance * (index - showCount) + 100;
                SpringPanel.Begin(_topCategoryScrollView.gameObject, new UnityEngine.Vector3(-x, _topCategoryScrollView.transform.localPosition.y), 13f);
                break;
            }
        }
    }

    private void UpdateUI()
    {
        UpdateCurrency();
        UpdateCategory();
        UpdateTopUI();
    }

    private void UpdateCategory()
    {
        // The null entry is shown as the first toggle; OnCategorySelected treats a null category
        // as a query for every row in the group.
        _categories.Insert(0, null);
        for (int i = 0; i < _categories.Count; i++)
        {
            GameObject obj = Utils.DuplicateGOB(_categoryPrefab, _categoryTable.transform);
            obj.SetActive(true);
            DungeonStoreCategoryToggle toggle = obj.GetComponent<DungeonStoreCategoryToggle>();
            toggle.SetData(_categories[i], OnCategorySelected);
            if (i == 0)
            {
                // Only the null "whole group" toggle is marked selected when the list is built.
                toggle.Selected = true;
            }
            _rightCategoryList.Add(toggle);
        }
        _categoryTable.Reposition();
        _categoryScrollView.ResetPosition();
    }

    /// <summary>
    /// Rebuilds the grid from the selected category's rows, or from all of the group's rows when
    /// the toggle's category is null.
    /// </summary>
    private void OnCategorySelected(DungeonStoreCategoryToggle toggle)
    {
        if (_group == null)
        {
            return;
        }

        List<ShopCommonMain> store = null;
        ShopCommonCategory category = toggle.ShopCategory;
        if (category == null)
        {
            store = ConfigManager.inst.DB_ShopCommonMain.GetShopData(_group.internalId);
        }
        else
        {
            store = ConfigManager.inst.DB_ShopCommonMain.GetShopData(_group.internalId, category.internalId);
        }
        UpdateList(store);
    }

    private void OnStoreTopCategoryClick(ShopCommonGroup shopCommonGroup)
    {
        // Clicking the tab that is already current does nothing.
        if (_group != null && shopCommonGroup.internalId == _group.internalId)
        {
            return;
        }
        // Items and category toggles are destroyed; the top tabs are kept.
        Clear();
        ClearRightCategory();
        _group = ConfigManager.inst.DB_ShopCommonGroup.Get(shopCommonGroup.id);
        _categories = ConfigManager.inst.DB_ConfigShopCommonCategory.GetByGroupID(_group.internalId);
        UpdateTitle(_group.id);
        UpdateUI();
        UpdateItemStatus();
        UpdateCurrency();
    }

    /// <summary>
    /// Each entry's renderer is cleared before its object is destroyed. The object is detached
    /// first because Unity defers Destroy to the end of the frame, so it would otherwise still be a
    /// child when the grid next repositions.
    /// </summary>
    private void Clear()
    {
        for (int i = 0; i < _items.Count; i++)
        {
            DungeonStoreRenderer renderer = _items[i].GetComponent<DungeonStoreRenderer>();
            if (renderer)
            {
                renderer.ClearData();
            }
            _items[i].transform.parent = null;
            UnityEngine.Object.Destroy(_items[i]);
        }
        _items.Clear();
    }

    private void ClearRightCategory()
    {
        for (int i = 0; i < _rightCategoryList.Count; i++)
        {
            _rightCategoryList[i].transform.parent = null;
            UnityEngine.Object.Destroy(_rightCategoryList[i].gameObject);
        }
        _rightCategoryList.Clear();
    }

    private void ClearTopCategory()
    {
        for (int i = 0; i < _topCategoryList.Count; i++)
        {
            _topCategoryList[i].OnStoreTopCategoryClick -= OnStoreTopCategoryClick;
            _topCategoryList[i].transform.parent = null;
            UnityEngine.Object.Destroy(_topCategoryList[i].gameObject);
        }
        _topCategoryList.Clear();
    }

    private void RepositionTopCategory()
    {
        // Setting repositionNow as well as calling Reposition directly lays the tabs out now, and
        // ResetPosition then scrolls back to the start.
        _topCategoryTable.repositionNow = true;
        _topCategoryTable.Reposition();
        _topCategoryScrollView.ResetPosition();
    }

    private void UpdateList(List<ShopCommonMain> store)
    {
        Clear();

        // The list from config is sorted in place. Rows that meet their condition come first, then
        // rows are ordered by conditionKey, then conditionValue, then ascending priority. Example:
        // a met row with priority 5 goes before an unmet row with priority 1.
        store.Sort((x, y) => {
            int xOrder = x.MeetCondition ? 0 : 1;
            int yOrder = y.MeetCondition ? 0 : 1;
            int diff = xOrder - yOrder;
            if (diff != 0)
            {
                return diff;
            }
            diff = x.conditionKey.CompareTo(y.conditionKey);
            if (diff != 0)
            {
                return diff;
            }
            diff = x.conditionValue.CompareTo(y.conditionValue);
            if (diff != 0)
            {
                return diff;
            }
            return x.priority - y.priority;
        });

        // One entry is spawned per sorted row, in sorted order, before the grid is laid out once.
        for (int i = 0; i < store.Count; i++)
        {
            GameObject obj = Utils.DuplicateGOB(_itemPrefab, _itemGrid.transform);
            obj.SetActive(true);
            DungeonStoreRenderer renderer = obj.GetComponent<DungeonStoreRenderer>();
            renderer.SetData(store[i]);
            _items.Add(obj);
        }
        _itemGrid.Reposition();
        _itemScrollView.ResetPosition();
    }
}
