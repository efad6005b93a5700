/*
 * Builds the list of goods the player can put on the trading hall shelf and shows one pooled
 * TradingHallShelfGoodSlot per entry. UpdateUI runs three steps in order: PrepareShelfGoods joins
 * each exchange hall config entry with the hero, dragon knight and item inventories,
 * SortShelfGoods orders the list, and GenerateShelfGoods clears the old slots and builds new ones.
 * GenerateShelfGoods also subscribes to sale, inventory and item updates, each of which reruns
 * UpdateUI(false) to keep the scroll position. ClearShelfGoodData detaches those handlers and
 * returns the slots to the pool.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;

/// <summary>
/// Shop Trading View
/// </summary>
public class TradingHallShelfGoodView : MonoBehaviour
{
    private const int MAX_SHELF_COUNT_SHOW = 24;//Maximum number of display items
    [SerializeField]
    private GameObject _noShelfGoodNode;
    [SerializeField]
    private UIScrollView _shelfScrollView;
    [SerializeField]
    private UITable _shelfTable;
    [SerializeField]
    private GameObject _shelfItemPrefab;
    [SerializeField]
    private GameObject _shelfItemRoot;
    /// <summary>
    /// Set only by UpdateWC; ClearShelfGoodData unhooks OnInitItem from it when present.
    /// </summary>
    private UIWrapContentEx _wc = null;

    public System.Action OnShelfGoodSuccessed;

    private List<TradingHallData.SellGoodData> _able2ShelfGoodList = new List<TradingHallData.SellGoodData>();
    /// <summary>
    /// Slots keyed by their index in _able2ShelfGoodList, rebuilt on every refresh.
    /// </summary>
    private Dictionary<int, TradingHallShelfGoodSlot> _shelfItemDict = new Dictionary<int, TradingHallShelfGoodSlot>();

    private GameObjectPool _itemPool = new GameObjectPool();

    /// <summary>
    /// resetScrollView is false for data-driven refreshes, so the list does not jump back to the
    /// top while the player is scrolling.
    /// </summary>
    public void UpdateUI(bool resetScrollView = true)
    {
        PrepareShelfGoods();
        SortShelfGoods();
        GenerateShelfGoods(resetScrollView);
    }
    
    /// <summary>
    /// Must run before the view is discarded, or the payload and inventory events keep calling
    /// UpdateUI on it.
    /// </summary>
    public void ClearShelfGoodData()
    {
        if(_wc != null)
        {
            _wc.SortBasedOnScrollMovement();
            _wc.onInitializeItem -= OnInitItem;
        }

        // Each slot's success handler is removed before the slot goes back to the pool, so a
        // reused slot does not report to this view twice.
        foreach (KeyValuePair<int, TradingHallShelfGoodSlot> item in _shelfItemDict)
        {
            item.Value.OnShelfGoodSuccess -= OnShelfGoodSuccess;
            GameObject gameObject = item.Value.gameObject;
            gameObject.SetActive(false);
            _itemPool.Release(gameObject);
        }
        _shelfItemDict.Clear();
        _itemPool.Clear();

        TradingHallPayload.Instance.OnSellDataUpdated -= OnSellDataUpdated;
        DBManager.inst.GetInventory(BagType.Hero).onDataUpdated -= OnInventoryDataUpdated;
        DBManager.inst.GetInventory(BagType.DragonKnight).onDataUpdated -= OnInventoryDataUpdated;
        DBManager.inst.DB_Item.onDataUpdated -= OnItemDataUpdated;
    }

    private void RepositionShelfGood(bool resetScrollView = true)
    {
        _shelfTable.repositionNow = true;
        _shelfTable.Reposition();
        if (resetScrollView)
        {
            _shelfScrollView.enabled = true;
            _shelfScrollView.ResetPosition();
        }
    }

    private TradingHallShelfGoodSlot GenerateShelfGoodSlot(TradingHallData.SellGoodData sellGoodData)
    {
        _itemPool.Initialize(_shelfItemPrefab, _shelfItemRoot);
        GameObject goodItem = _itemPool.AddChild(_shelfTable.gameObject);
        NGUITools.SetActive(goodItem, true);
        TradingHallShelfGoodSlot goodSlot = goodItem.GetComponent<TradingHallShelfGoodSlot>();
        goodSlot.SetData(sellGoodData);
        goodSlot.OnShelfGoodSuccess += OnShelfGoodSuccess;
        return goodSlot;
    }

    private void OnShelfGoodSuccess()
    {
        if(OnShelfGoodSuccessed != null)
        {
            OnShelfGoodSuccessed();
        }
    }

    private void PrepareShelfGoods()
    {
        // Equipment is listed per piece from the inventories, while consumables use quantities
        // from the item database.
        _able2ShelfGoodList.Clear();
        //The quantity of some commodities will not be updated, but will be taken directly from the library.
        List<InventoryItemData> heroEquipmentList = null;
        List<InventoryItemData> dragonKnightEquipmentList = null;
        InventoryDB inventoryDB = DBManager.inst.GetInventory(BagType.Hero);
        if (inventoryDB != null)
        {
            heroEquipmentList = inventoryDB.GetMyItemList();
        }
        InventoryDB dkInventoryDB = DBManager.inst.GetInventory(BagType.DragonKnight);
        if (dkInventoryDB != null)
        {
            dragonKnightEquipmentList = dkInventoryDB.GetMyItemList();
        }

        var infoList = ConfigManager.inst.DB_ExchangeHall.GetExchangeHallInfoList();
        long enhancedLevel = 0;
        if(infoList != null)
        {
            for (int i = 0; i < infoList.Count; ++i)
            {
                enhancedLevel = 0;
                //equipment count
                if ((infoList[i].itemType == "equipment" && heroEquipmentList != null) || (infoList[i].itemType == "dk_equipment" && dragonKnightEquipmentList != null))
                {
                    // The config's param1 holds the required enhancement level; if it does not
                    // parse, level 0 is matched.
                    long.TryParse(infoList[i].param1, out enhancedLevel);

                    List<InventoryItemData> list = infoList[i].itemType == "equipment" ? heroEquipmentList : dragonKnightEquipmentList;
                    BagType bagType = TradingHallPayload.Instance.GetBagType(infoList[i].internalId);
                    // Keeps pieces whose equipment config maps to this entry's item id, whose
                    // enhancement equals the level above and that are not already on sale.
                    list = list.FindAll((x) =>
                     {
                         var configInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetData(x.internalId);
                         return configInfo != null && configInfo.itemID == infoList[i].itemId && x.enhanced == enhancedLevel && !x.InSale;
                     });
                    
                    if(list != null)
                    {
                        for(int n=0;n<list.Count;n++)
                        {
                            // Each matching piece becomes its own entry of count 1, carrying its
                            // inventory item id and sell cooldown time.
                            GenerateItem(infoList[i].internalId, infoList[i].itemId, (int)infoList[i].itemPrice,1, list[n].itemId, list[n].SellCooldownTime);
                        }
                    }
                }
                else
                {
                    //consumable
                    long curQuantity = DBManager.inst.DB_Item.GetQuantity(infoList[i].itemId);
                    // The free stack excludes cooling units; e.g. 10 owned with 3 cooling gives a
                    // stack of 7, and the 3 then appear as their own entry below.
                    curQuantity = curQuantity - DBManager.inst.DB_Item.GetCooldownQuantity(infoList[i].itemId);
                    GenerateItem(infoList[i].internalId, infoList[i].itemId, (int)infoList[i].itemPrice, curQuantity, 0, 0);

                    ConsumableItemData itemData = DBManager.inst.DB_Item.Get(infoList[i].itemId);
                    if(itemData != null && itemData.SellCooldownTimeList.Count > 0)
                    {
                        for(int n= 0; n < itemData.SellCooldownTimeList.Count;n++)
                        {
                            // Each cooldown batch whose end time is still at or after the server
                            // time becomes a separate entry carrying that end time.
                            if(NetServerTime.inst.ServerTimestamp <= itemData.SellCooldownTimeList[n].Key)
                            {
                                if(itemData.SellCooldownTimeList[n].Value > 0)
                                {
                                    GenerateItem(infoList[i].internalId, infoList[i].itemId, (int)infoList[i].itemPrice, itemData.SellCooldownTimeList[n].Value, 0,itemData.SellCooldownTimeList[n].Key);
                                }
                            }
                        }
                    }
                }
            }
        }

        NGUITools.SetActive(_noShelfGoodNode, _able2ShelfGoodList.Count <= 0);
    }

    private void GenerateItem(long exchangeId,long itemId, int itemPrice, long itemCount,long equipmentId,long cooldownTime)
    {
        // Zero or negative counts are dropped, so empty stacks never reach the shelf.
        if (itemCount > 0)
        {
            _able2ShelfGoodList.Add(new TradingHallData.SellGoodData(exchangeId, itemId, itemPrice, itemCount, equipmentId, cooldownTime));
        }
    }

    private void SortShelfGoods()
    {
        if(_able2ShelfGoodList != null)
        {
            // Order: equipment before other goods, then higher quality, higher enhancement and
            // higher required level first. Within that, stacks not cooling come before cooling
            // ones, and ascending Prority decides the rest.
            _able2ShelfGoodList.Sort((x, y) =>
            {
                ExchangeHallInfo xInfo = ConfigManager.inst.DB_ExchangeHall.Get(x.ExchangeId);
                ExchangeHallInfo yInfo = ConfigManager.inst.DB_ExchangeHall.Get(y.ExchangeId);
                if(xInfo != null && yInfo != null)
                {
                    //Equipment first
                    if (xInfo.IsEquipment != yInfo.IsEquipment)
                    {
                        // bool.CompareTo ranks true above false, so comparing y to x puts
                        // equipment first.
                        return yInfo.IsEquipment.CompareTo(xInfo.IsEquipment);
                    }
                    //Sort by quality
                    if (xInfo.Quality != yInfo.Quality)
                    {
                        return yInfo.Quality.CompareTo(xInfo.Quality);
                    }
                    //Sort by enhanced level
                    if(xInfo.Enhanced != yInfo.Enhanced)
                    {
                        return yInfo.Enhanced.CompareTo(xInfo.Enhanced);
                    }
                    //Sort by level
                    if (xInfo.RequireLevel != yInfo.RequireLevel)
                    {
                        return yInfo.RequireLevel.CompareTo(xInfo.RequireLevel);
                    }
                    //If there is a cooling item, the order should be placed behind it.
                    if (x.IsCooldown != y.IsCooldown)
                    {
                        // Here x is compared to y, so false (not cooling) sorts first.
                        return x.IsCooldown.CompareTo(y.IsCooldown);
                    }
                    else
                    {
                        return xInfo.Prority.CompareTo(yInfo.Prority);
                    }
                }

                return -1;
            });
        }
    }

    private void GenerateShelfGoods(bool resetScrollView = true)
    {
        // Clearing first also removes all event handlers, which are then added once each.
        ClearShelfGoodData();

        // Removing before adding keeps exactly one subscription however often this runs.
        TradingHallPayload.Instance.OnSellDataUpdated -= OnSellDataUpdated;
        TradingHallPayload.Instance.OnSellDataUpdated += OnSellDataUpdated;
        DBManager.inst.GetInventory(BagType.Hero).onDataUpdated -= OnInventoryDataUpdated;
        DBManager.inst.GetInventory(BagType.Hero).onDataUpdated += OnInventoryDataUpdated;
        DBManager.inst.GetInventory(BagType.DragonKnight).onDataUpdated -= OnInventoryDataUpdated;
        DBManager.inst.GetInventory(BagType.DragonKnight).onDataUpdated += OnInventoryDataUpdated;
        DBManager.inst.DB_Item.onDataUpdated -= OnItemDataUpdated;
        DBManager.inst.DB_Item.onDataUpdated += OnItemDataUpdated;

        int count = _able2ShelfGoodList.Count;
        for (int i = 0; i < count; i++)
        {
            if (i < _able2ShelfGoodList.Count)
            {
                TradingHallShelfGoodSlot goodSlot = GenerateShelfGoodSlot(_able2ShelfGoodList[i]);
                // The key matches the list index used by UpdateShelfGoods.
                _shelfItemDict.Add(i, goodSlot);
            }
        }

        RepositionShelfGood(resetScrollView);
    }

    private void UpdateShelfGoods(TradingHallShelfGoodSlot shelfSlot, int index)
    {
        if(shelfSlot == null)
        {
            return;
        }

        if (_able2ShelfGoodList != null && index < _able2ShelfGoodList.Count)
        {
            shelfSlot.SetData(_able2ShelfGoodList[index]);
        }
    }

    private void OnInitItem(GameObject obj, int wrapIndex, int realIndex)
    {
        // The wrap content uses indices from 0 down to minIndex, so a valid realIndex runs from 0
        // to -minIndex; objects outside that are hidden.
        if (realIndex <= -_wc.minIndex && realIndex > -1)
        {
            NGUITools.SetActive(obj, true);
            TradingHallShelfGoodSlot goodSlot = obj.GetComponent<TradingHallShelfGoodSlot>();
            UpdateShelfGoods(goodSlot, realIndex);
        }
        else
        {
            NGUITools.SetActive(obj, false);
        }
    }

    private void UpdateWC(int minIndex, int maxIndex)
    {
        // With 24 or fewer goods, the plain table layout is used and no wrap content is set up.
        if (_able2ShelfGoodList != null && _able2ShelfGoodList.Count <= MAX_SHELF_COUNT_SHOW)
        {
            return;
        }
        _wc = _shelfItemRoot.GetComponent<UIWrapContentEx>();
        if (_wc == null)
        {
            _wc = _shelfItemRoot.AddComponent<UIWrapContentEx>();
        }
        if (_wc != null)
        {
            // Four cells per row, each 280 by 270.
            _wc.rowNum = 4;
            _wc.minIndex = minIndex;
            _wc.maxIndex = maxIndex;
            _wc.itemWidth = 280;
            _wc.itemHeight = 270;
            _wc.cullContent = false;
            _wc.onInitializeItem -= OnInitItem;
            _wc.onInitializeItem += OnInitItem;
            _wc.SortBasedOnScrollMovement();
            _wc.WrapContent();
        }
    }

    //Some data can only be updated by callback action
    private void OnSellDataUpdated()
    {
        UpdateUI(false);
    }

    /// <summary>
    /// Only updates for the current player's inventory trigger a refresh.
    /// </summary>
    private void OnInventoryDataUpdated(long uid, long equipmentItemId)
    {
        if (uid == PlayerData.inst.uid)
        {
            UpdateUI(false);
        }
    }

    private void OnItemDataUpdated(long itemId)
    {
        UpdateUI(false);
    }
}
