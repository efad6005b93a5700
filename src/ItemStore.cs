/*
 * Lists shop items for the selected category in a pooled NGUI grid, either every item on sale or,
 * with the first location toggle on, only items the player owns plus owned items the shop does not
 * sell. OnShow subscribes to item, user and sale-list events, starts the item bag sync, shows gold
 * and calls SetSelectIndex, which leads through SwitchCategory to UpdateUI. UpdateUI returns old
 * rows to the pool, builds new rows and indexes them by item internal id in m_ItemDict, so item
 * change and removal events can find the rows to refresh or drop. OnHide and the close button
 * release rows and unsubscribe, and OnClose resets the toggles and stops the sync.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;

public class ItemStore : Dialog
{
    /// <summary>
    /// The index is used as the category toggle index in SetSelectIndex; with no parameter,
    /// category 0 is shown.
    /// </summary>
    public new class Parameter : Dialog.DialogParameter
    {
        public int index;
    }

    /// <summary>
    /// Location toggle index meaning the inventory view: rows are limited to owned items, removed
    /// items drop their rows, clicks open nothing, and the close button closes the dialog instead
    /// of going back.
    /// </summary>
    const int INVENTORY = 0;
    /// <summary>
    /// Indexed by category toggle position, so its order must match categoryToggles; picking
    /// "treasure" shows a coming-soon popup instead of rows.
    /// </summary>
    private string[] SHOPITEM_CATEGORIES = new string[] { "general", "resources", "speed up","combat","treasure"};

    public UIGrid grid;
    public UIScrollView scroll;
    public GameObject itemTemplate;
    public UILabel goldVal;
    public UIToggle[] locationToggles;
    public UIToggle[] categoryToggles;
    public GameObject itemRoot;

    /// <summary>
    /// Keyed by item internal id, not shop id; a list is kept because more than one row can show
    /// the same item, and all of them must be refreshed or released together.
    /// </summary>
    Dictionary<long, List<ShopItemUI>> m_ItemDict = new Dictionary<long, List<ShopItemUI>>();
    GameObjectPool m_ItemPool = new GameObjectPool();
    bool m_Initialized = false;
    /// <summary>
    /// Category index last shown; -1 until a category has been built, so SetSelectedTroggle then
    /// selects nothing.
    /// </summary>
    private int selectedIndex = -1;

    public static Color ZeroColor = new Color(1f, 1f, 1f, 1f);
    public static Color NonZeroColor = new Color(237f / 255f, 195f / 255f, 3 / 255f, 1);
    /// <summary>
    /// Guards the pool so it is initialized once per dialog instance; OnCreate calls this.
    /// </summary>
    void Init()
    {
        if (!m_Initialized)
        {
            m_ItemPool.Initialize(itemTemplate, itemRoot);
            m_Initialized = true;
        }
    }

    /// <summary>
    /// Must mirror AddEventHandler; it runs from both the close button and OnHide, and removing a
    /// delegate that is not subscribed is a no-op in C#.
    /// </summary>
    void RemoveEventHandler()
    {
        DBManager.inst.DB_Item.onDataChanged -= OnItemDataUpdated;
        DBManager.inst.DB_Item.onDataRemoved -= OnItemDataRemoved;
        DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdate;
        ItemBag.Instance.OnCurrentSaleShopItemUpdate -= Refresh;
    }

    public void BuyMoreGold()
    {
        Utils.PopUpCommingSoon();
    }

    void AddEventHandler()
    {
        DBManager.inst.DB_Item.onDataChanged += OnItemDataUpdated;
        DBManager.inst.DB_Item.onDataRemoved += OnItemDataRemoved;
        DBManager.inst.DB_User.onDataUpdate += OnUserDataUpdate;
        ItemBag.Instance.OnCurrentSaleShopItemUpdate += Refresh;
    }

    /// <summary>
    /// Runs when the sale list changes and rebuilds the current category from scratch.
    /// </summary>
    private void Refresh()
    {
        
        SwitchCategory();
    }

    /// <summary>
    /// Item ids with no rows are ignored. Rows built from a shop entry reload that entry by its
    /// shop ID, while rows with no shop entry reload the player's consumable data for the item.
    /// </summary>
    void OnItemDataUpdated(long itemId)
    {

        List<ShopItemUI> ui_list = null;
        m_ItemDict.TryGetValue(itemId, out ui_list);
        if(ui_list != null)
        {
            foreach(ShopItemUI i in ui_list)
            {
                if (i.ShopStaticInfo != null)
                {
                    ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData(i.ShopStaticInfo.ID);
                    i.SetShopStaticInfo(info);
                }
                else
                {
                    DB.ConsumableItemData info = DBManager.inst.DB_Item.Get(itemId);
                    i.SetItemData(info);
                }
            }
        }
    }

    /// <summary>
    /// In the inventory view a removed item is no longer owned, so its rows go back to the pool and
    /// the grid closes the gap; in the store view the rows stay and are refreshed instead.
    /// </summary>
    void OnItemDataRemoved(long itemId) {
        int location_index = GetLocationIndex();
        if (location_index == INVENTORY)
        {
            List<ShopItemUI> ui_list = null;
            m_ItemDict.TryGetValue(itemId, out ui_list);
            if (ui_list != null)
            {
                foreach (ShopItemUI i in ui_list)
                {
                    i.gameObject.SetActive(false);
                    i.Clear();
                    // Rows are released here and their dictionary key is removed after the loop.
                    m_ItemPool.Release(i.gameObject);
                }
                m_ItemDict.Remove(itemId);
            }
            grid.Reposition();
        }
        else
        {
            OnItemDataUpdated(itemId);
        }
    }
    
    public void OnCloseButtonClick()
    {
        // Reading the location also recolours the location toggle labels.
        int index = GetLocationIndex();
        if (index == INVENTORY)
        {
            UIManager.inst.CloseDlg();
        }
        else
        {
            UIManager.inst.BackToPreDlg();
        }

        // Rows are released and events dropped after navigation, so no handler can touch rows of a
        // closed dialog.
        ClearData();
        RemoveEventHandler();
    }

    /// <summary>
    /// For "treasure" no rows are rebuilt: the toggles are reset to selectedIndex, so with category
    /// 2 shown, clicking index 4 leaves category 2 highlighted.
    /// </summary>
    private void SwitchCategory()
    {
        int index = GetLocationIndex();
        int category_index = GetCategoryIndex();
        string category = SHOPITEM_CATEGORIES[category_index];
        if (category == "treasure")
        {
            Utils.PopUpCommingSoon();
            SetSelectedTroggle();
        }
        else
        {
            selectedIndex = category_index;
            UpdateUI(category, index == INVENTORY);
        }

    }

    /// <summary>
    /// Only the first UILabel found under the object is recoloured; objects without one are left as
    /// they are.
    /// </summary>
    void SetButtonLabelColor(GameObject go, Color color) { 
        UILabel  label = go.GetComponentInChildren<UILabel>();
        if (label != null) {
            label.color = color;
        }
    }

    void SetSelectedTroggle(){
        Color NormalColor = new Color(207f / 255, 207f / 255, 207f / 255, 1);
        Color GrayColor = new Color(158 / 255f, 158 / 255f, 158 / 255f, 1);
        for (int i = 0; i < categoryToggles.Length; i++)
        {
            categoryToggles[i].Set(false);
            SetButtonLabelColor(categoryToggles[i].gameObject, GrayColor);
        }

        // Keeps the index inside the toggle array; the initial -1 leaves every category toggle
        // off.
        if (categoryToggles.Length > selectedIndex && selectedIndex > -1)
        {
            categoryToggles[selectedIndex].Set(true);
            SetButtonLabelColor(categoryToggles[selectedIndex].gameObject, NormalColor);
        }
    }

    /// <summary>
    /// owned chooses the inventory view. The order is: release old rows, hide the scroll view, add
    /// sale rows sorted by priority, add owned non-shop rows, then show and lay out after a delay.
    /// </summary>
    private void UpdateUI(string category,bool owned)
    {
        ClearData();

        scroll.gameObject.SetActive(false);

        CityData cityData = DBManager.inst.DB_City.GetByUid(PlayerData.inst.uid);

        List<ShopStaticInfo> shopItems = ItemBag.Instance.GetCurrentSaleShopItems("shop", category);
        shopItems.Sort(this.CompareShopItem);
        foreach (ShopStaticInfo info in shopItems)
        {
            long ownedCount = ItemBag.Instance.GetShopStaticQuanlity(info.ID);
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(info.Item_InternalId);
            // In the inventory view a sale item with a quantity of zero or less gets no row.
            if (owned && ownedCount<=0)
            {
                continue;
            }
            GameObject go = m_ItemPool.AddChild(grid.gameObject);
            go.SetActive(true);
            ShopItemUI ui = go.GetComponent<ShopItemUI>();
            ui.SetShopStaticInfo(info);
            ui.onItemClicked = this.OnItemClicked;
            ui.SwitchLocation(!owned);

            // Pooled rows are rebound to this scroll view, inactive children included, so dragging
            // on a row scrolls the list.
            UIDragScrollView[] dragScrollViews = go.GetComponentsInChildren<UIDragScrollView>(true);
            for (int i = 0, len = dragScrollViews.Length; i < len; ++i)
            {
                dragScrollViews[i].scrollView = scroll;
            }

            List<ShopItemUI> ui_list = null;
            // TryGetValue leaves ui_list null when the key is missing, which the next check uses
            // to create the list.
            if(m_ItemDict.TryGetValue(itemInfo.internalId, out ui_list))
                ui_list.Add(ui);
            if(ui_list == null){
                ui_list = new List<ShopItemUI>();
                m_ItemDict.Add(itemInfo.internalId, ui_list);
                ui_list.Add(ui);
            }
        }

        // Owned items the shop does not sell appear only in the inventory view, and only when
        // their static Category equals the category string; these rows have no click handler and
        // no shop entry.
        if (owned) {
            List<ConsumableItemData> dataitems = ItemBag.Instance.GetItemsNoInShop();
            for (int i = 0; i < dataitems.Count ; ++i)
            {
                ConsumableItemData info = dataitems[i];
                ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(info.internalId);
                if (itemInfo.Category == category)
                {
                    GameObject go = m_ItemPool.AddChild(grid.gameObject);
                    go.SetActive(true);
                    ShopItemUI ui = go.GetComponent<ShopItemUI>();
                    ui.SetItemData(info);
                    ui.SwitchLocation(!owned);

                    UIDragScrollView[] dragScrollViews = go.GetComponentsInChildren<UIDragScrollView>(true);
                    for (int j = 0, len = dragScrollViews.Length; j < len; ++j)
                    {
                        dragScrollViews[j].scrollView = scroll;
                    }

                    List<ShopItemUI> ui_list = null;
                    if (m_ItemDict.TryGetValue(info.internalId, out ui_list))
                    {
                        ui_list.Add(ui);
                    }
                    if (ui_list == null)
                    {
                        ui_list = new List<ShopItemUI>();
                        m_ItemDict.Add(info.internalId, ui_list);
                        ui_list.Add(ui);
                    }
                }
            }
        }

        // The list stays hidden until this delayed step, which repositions the grid and scrolls to
        // the top once all rows have been added.
        Utils.ExecuteInSecs(0.1f, ()=>
        {
            scroll.gameObject.SetActive(true);
            grid.Reposition();
            scroll.ResetPosition();
        });
    }
    /// <summary>
    /// Sorts by ascending Priority, so priority 3 comes before 7 (returns -1); equal priorities
    /// return 0, and List.Sort is unstable, so their order is not fixed.
    /// </summary>
    private int CompareShopItem(ShopStaticInfo a, ShopStaticInfo b)
    {
        if (a.Priority == b.Priority)
        {
            return 0;
        }
        if (a.Priority > b.Priority)
        {
            return 1;
        }
        return -1;
    }
    /// <summary>
    /// Treasure items and the inventory view do nothing; in the store view the buy-and-use popup
    /// gets the row's shop entry.
    /// </summary>
    private void OnItemClicked(ShopItemUI itemUI)
    {
        bool isChest = itemUI.GetCategory().ToString().Equals("treasure");
        if (isChest)
        {
            return;
        }
        int index = GetLocationIndex();
        if (index != INVENTORY)
        {
            StoreBuyAndUseDialog.StoreBuyAndUseDialogParamer paramer = new StoreBuyAndUseDialog.StoreBuyAndUseDialogParamer();
            paramer.shopStaticInfo = itemUI.ShopStaticInfo;
            UIManager.inst.OpenPopup("BuyAndUsePopup", paramer);
        }
    }

    /// <summary>
    /// Deactivates, clears and returns every row to the pool, then empties the index; on an empty
    /// dictionary it does nothing.
    /// </summary>
    void ClearData() 
    {
        foreach (List<ShopItemUI> rows in m_ItemDict.Values){
            foreach(ShopItemUI i in rows){
                i.gameObject.SetActive(false);
                i.Clear();
                m_ItemPool.Release(i.gameObject);
            }
        }
        m_ItemDict.Clear();
    }

    /// <summary>
    /// Switches every toggle off, then forces the first location (inventory) and the given category
    /// on; an index outside categoryToggles throws before SwitchCategory runs.
    /// </summary>
    void SetSelectIndex(int index)
    {
        foreach (UIToggle t in locationToggles)
        {
            t.Set(false);
        }

        foreach (UIToggle t in categoryToggles)
        {
            t.Set(false);
        }

        locationToggles[0].value = true;
        categoryToggles[index].value = true;
        SwitchCategory();
    }

    /// <summary>
    /// Returns the index of the last toggle that is on, or 0 if none is, and recolours every label
    /// as a side effect; with toggles [off, on] it returns 1.
    /// </summary>
    int GetLocationIndex()
    {
        Color NormalColor = new Color(225f / 255, 215f / 255, 0.8088889f, 1);
        Color GrayColor = new Color(141 / 255f, 134 / 255f, 116 / 255f, 1);
        int ret = 0;
        for (int i = 0; i < locationToggles.Length; ++i)
        {
            if (locationToggles[i].value)
            {
                ret = i;
                SetButtonLabelColor(locationToggles[i].gameObject, NormalColor);
            }
            else
            {
                SetButtonLabelColor(locationToggles[i].gameObject, GrayColor);
            }
        }
        return ret;
    }

    /// <summary>
    /// Works like GetLocationIndex on the category toggles: the last toggle that is on wins, 0 by
    /// default, and each label is coloured by its own state.
    /// </summary>
    int GetCategoryIndex()
    {
        Color NormalColor = new Color(207f / 255, 207f / 255, 207f / 255, 1);
        Color GrayColor = new Color(158 / 255f, 158 / 255f, 158 / 255f, 1);
        int ret = 0;
        Color col = GrayColor;
        for (int i = 0; i < categoryToggles.Length; ++i)
        {
            if (categoryToggles[i].value)
            {
                ret = i;
                col = NormalColor;
            }
            else
            {
                col = GrayColor;
            }

            SetButtonLabelColor(categoryToggles[i].gameObject, col);

        }
        return ret;
    }

    /// <summary>
    /// Only the local player's updates change the label; gold is formatted with thousands
    /// separators.
    /// </summary>
    void OnUserDataUpdate(long uid) {
        if (uid == PlayerData.inst.uid) {
            UserData data = DBManager.inst.DB_User.Get(PlayerData.inst.uid);
            goldVal.text = Utils.FormatThousands(data.currency.gold.ToString());
        }
    }

    public override void OnCreate(UIControler.UIParameter orgParam)
    {
        base.OnCreate(orgParam);
        Init();
    }

    /// <summary>
    /// Events are subscribed before the first build so changes during the build are not missed; the
    /// sync started here is stopped in OnClose.
    /// </summary>
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        AddEventHandler();

        ItemStore.Parameter parameter = orgParam as ItemStore.Parameter;

        ItemBag.Instance.StartSyncTime();

        OnUserDataUpdate(PlayerData.inst.uid);

        if (parameter != null)
        {
            SetSelectIndex(parameter.index);
        }
        else
        {
            SetSelectIndex(0);
        }
        
    }

    /// <summary>
    /// The pool itself is cleared here, beyond the rows released by ClearData.
    /// </summary>
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearData();
        m_ItemPool.Clear();
        RemoveEventHandler();
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        OnUserDataUpdate(PlayerData.inst.uid);
    }

    /// <summary>
    /// All toggles are switched off so the next OnShow starts from the selection SetSelectIndex
    /// applies.
    /// </summary>
    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        foreach (UIToggle t in locationToggles)
        {
            t.value = false;
        }

        foreach (UIToggle t in categoryToggles)
        {
            t.value = false;
        }

        ItemBag.Instance.StopSyncTime();
    }
}
