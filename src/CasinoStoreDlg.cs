/*
 * Shows a casino store list for one of two casino item types: rows for items the player already
 * holds come first, then shop offers of that type, with offers the player owns ahead of the rest.
 * OnShow runs a one-time setup that binds the row pool and subscribes to item creation and
 * removal, takes displayType from the parameter and builds the list. Any later item change
 * triggers the same full rebuild through UpdateUI, which returns every row to the pool, recomputes
 * the data with CreateData and refills the grid. OnClose releases the rows, clears the pool and
 * unsubscribes, resetting the flag so the next show subscribes again.
 */
using System.Collections.Generic;
using UI;
using System;
using UnityEngine;
using DB;

public class CasinoStoreDlg : Dialog
{
    public class Parameter : Dialog.DialogParameter
    {
        /// <summary>
        /// Must be 0 or 1, since CreateData uses it as an index into the two-entry SHOPITEM_TYPE
        /// array.
        /// </summary>
        public int displayType;
    }

    /// <summary>displayType values: 0 the casino1 (wheel) items, 1 the casino2 (card) items.</summary>
    public static class DisplayType { public const int BAG_WHEEL = 0; public const int CARD_BEACH = 1; }

    public UIScrollView scroll;
    public GameObject itemRoot;
    public UIGrid grid;
    public UITexture propsTexture;
    public UILabel propsCount;
    public UILabel gold;

    public CasinoPropsItemRenderer itemPrefab;

    /// <summary>
    /// Guards Initialize so the pool binding and the event subscriptions happen once per open;
    /// RemoveEventHandler sets it back to false.
    /// </summary>
    private bool init = false;
    private GameObjectPool pools = new GameObjectPool();
    /// <summary>
    /// Starts at 0 and keeps the last value given; if OnShow receives no Parameter, the previous
    /// mode stays.
    /// </summary>
    private int displayType;

    /// <summary>
    /// Indexed by displayType to pick the item type that CreateData filters both held items and
    /// shop offers on.
    /// </summary>
    private ItemBag.ItemType[] SHOPITEM_TYPE = new ItemBag.ItemType[2]{ItemBag.ItemType.casino1, ItemBag.ItemType.casino2};
    /// <summary>
    /// Every row currently taken from the pool, so Clear can dispose each one and return it.
    /// </summary>
    private List<CasinoPropsItemRenderer> lists = new List<CasinoPropsItemRenderer>();
    private List<ShopStaticInfo> datas = new List<ShopStaticInfo>();
    /// <summary>
    /// Internal ids of held items of the selected type, sorted by priority; their rows are placed
    /// before the shop offers.
    /// </summary>
    private List<long> items = new List<long>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // Runs before the parameter is read, so on first show the pool and handlers are ready
        // before UpdateUI takes rows.
        Initialize();

        Parameter param = orgParam as Parameter;
        if (param != null)
        {
            displayType = param.displayType;
        }

        UpdateUI();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);

        // Rows go back to the pool before the pool itself is cleared.
        Clear();
        pools.Clear();
        RemoveEventHandler();
    }

    public void OnBackBtnPressed()
    {
        // Wheel mode uses the dialog's ordinary back action; card mode returns to the first casino
        // scene instead.
        if (displayType == DisplayType.BAG_WHEEL)
        {
            OnBackButtonPress();
        }
        else
        {
            CasinoFunHelper.Instance.ShowFirstCasinoScene();
        }
    }

    void Initialize()
    {
        if (!init)
        {
            init = true;

            pools.Initialize(itemPrefab.gameObject, itemRoot);

            AddEventHandler();
        }
    }

    void AddEventHandler()
    {
        // Creation and removal of an item record both rebuild the whole list, since CreateData
        // depends on which items are held.
        DBManager.inst.DB_Item.onDataCreated += OnDataChangeHandler;
        DBManager.inst.DB_Item.onDataRemoved += OnDataChangeHandler;
    }

    void Clear()
    {
        for (int i = 0; i < lists.Count; i++)
        {
            // Dispose is called on the renderer before its object returns to the pool.
            lists[i].Dispose();
            pools.Release(lists[i].gameObject);
        }
        lists.Clear();
    }

    void RemoveEventHandler()
    {
        init = false;

        DBManager.inst.DB_Item.onDataCreated -= OnDataChangeHandler;
        DBManager.inst.DB_Item.onDataRemoved -= OnDataChangeHandler;
    }

    void OnDataChangeHandler(long id)
    {
        UpdateUI();
    }

    /// <summary>
    /// Rebuilds everything from scratch: one row per held item first, then one row per shop offer
    /// in datas order.
    /// </summary>
    void UpdateUI()
    {
        gold.text = PlayerData.inst.hostPlayer.Currency.ToString();

        Clear();
        CreateData();

        // The scroll view is hidden while rows are added and the grid repositioned; the delayed
        // call shows it again and resets its position after the new layout.
        scroll.gameObject.SetActive(false);

        for (int i = 0; i < items.Count; i++)
        {
            var item = GetItem();
            item.SetItemData(items[i]);
        }

        for (int i = 0; i < datas.Count; i++)
        {
            var item = GetItem();
            item.SetShopItemData(datas[i].internalId);
        }

        grid.repositionNow = true;
        grid.Reposition();

        Utils.ExecuteInSecs(0.001f, () =>
            {
                scroll.gameObject.SetActive(true);
                scroll.ResetPosition();
            });

        // The currency icon and count follow the mode: wheel mode shows copper_coin, card mode
        // dragon_coin, each after its localized name.
        string path = "Texture/ItemIcons/";
        string destCount = string.Empty;
        if(displayType == DisplayType.BAG_WHEEL)
        {
            path += "item_casino_knucklebone_tiny";
            destCount = Utils.XLAT("item_casino_knucklebone_tiny_name") + ": " + PlayerData.inst.userData.copper_coin;
        }
        else
        {
            path += "item_casino_rune_stone_tiny";
            destCount = Utils.XLAT("item_casino_rune_stone_tiny_name") + ": " + PlayerData.inst.userData.dragon_coin;
        }

        BuilderFactory.Instance.HandyBuild(propsTexture, path, null, true, false, string.Empty);

        propsCount.text = destCount;
    }

    CasinoPropsItemRenderer GetItem()
    {
        // Takes a pooled object parented under the grid, activates it and records it in lists so
        // the next Clear returns it.
        GameObject go = pools.AddChild(grid.gameObject);
        CasinoPropsItemRenderer item = go.GetComponent<CasinoPropsItemRenderer>();

        NGUITools.SetActive(go, true);
        lists.Add(item);

        return item;
    }

    void InitGameObject(GameObject go, int wrapIndex, int realIndex)
    {
        CasinoPropsItemRenderer item = go.GetComponent<CasinoPropsItemRenderer>();

        realIndex = Math.Abs(realIndex);
        if (realIndex < datas.Count)
        {
            item.SetShopItemData(datas[realIndex].internalId);
        }
    }

    /// <summary>
    /// Builds two outputs for the selected type: items, the ids of held records whose static type
    /// matches, sorted by ascending Priority; and datas, the sale offers from the shop's resources
    /// package whose item type matches and which have no held row, with owned offers before unowned
    /// ones.
    /// </summary>
    void CreateData()
    {
        datas.Clear();

        string package = "resources";
        ItemBag.ItemType type = SHOPITEM_TYPE[displayType];
        var currentSaleShopItems = ItemBag.Instance.GetCurrentSaleShopItems("shop", package);

        List<ShopStaticInfo> owns = new List<ShopStaticInfo>();
        List<ShopStaticInfo> nows = new List<ShopStaticInfo>();
        List<ItemStaticInfo> items = new List<ItemStaticInfo>();

        // Walks every held item record; a record with no static entry is skipped.
        Dictionary<long, DB.ConsumableItemData>.ValueCollection.Enumerator iter = DBManager.inst.DB_Item.Datas.Values.GetEnumerator();
        while (iter.MoveNext())
        {
            ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(iter.Current.internalId);
            if (info != null && info.Type == type)
            {
                items.Add(info);
            }
        }
        items.Sort(CompareItem);

        this.items.Clear();
        for (int i = 0; i < items.Count; i++)
        {
            this.items.Add(items[i].internalId);
        }

        var enumer = currentSaleShopItems.GetEnumerator();
        while (enumer.MoveNext())
        {
            if (enumer.Current == null)
                continue;

            ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(enumer.Current.Item_InternalId);
            // An offer for an item that already has a held row is skipped, so the item is not
            // listed twice.
            if (this.items.IndexOf(info.internalId) > -1)
                continue;

            if (info.Type == type)
            {
                // Example: offers A (priority 2, count 1), B (priority 1, count 0) and C (priority
                // 3, count 5) end up in datas as A, C, B.
                long ownCount = ItemBag.Instance.GetItemCount(info.internalId);
                if (ownCount > 0)
                    owns.Add(enumer.Current);
                else
                    nows.Add(enumer.Current);
            }
        }
        owns.Sort(CompareShopItem);
        nows.Sort(CompareShopItem);

        for (int i = 0; i < owns.Count; i++)
        {
            datas.Add(owns[i]);
        }
        for (int i = 0; i < nows.Count; i++)
        {
            datas.Add(nows[i]);
        }
    }

    public void OnAddGoldHandler()
    {
        // Logs the click under this object's name before opening the in-app purchase store.
        OperationTrace.TraceClickGetMoreButton(name);
        Utils.ShowIAPStore(null);
    }

    int CompareItem(ItemStaticInfo a, ItemStaticInfo b)
    {
        // Ascending by Priority; List.Sort is not stable, so items with equal priority may come in
        // any order.
        return a.Priority.CompareTo(b.Priority);
    }

    int CompareShopItem(ShopStaticInfo a, ShopStaticInfo b)
    {
        return a.Priority.CompareTo(b.Priority);
    }
}
