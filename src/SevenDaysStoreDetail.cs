/*
 * Lists one day's sale items as pooled store slots in a grid, sizes the background to fit them,
 * and passes the day on to the reward view. SetData rebuilds only for a new day, building a
 * SaleItemData for each configured sale item from the day's config plus the remaining count from
 * the server. Dispose releases the slots, empties the pool and disposes the reward view.
 */
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class SevenDaysStoreDetail:MonoBehaviour
{
    private bool init;
    public UIScrollView scrollView;
    public UIGrid grid;
    public SevenDaysStoreItemRenderer itemPrefab;
    public SevenDaysRewardDetail rewards;
    private long _day;
    private bool _init;
    GameObjectPool pools = new GameObjectPool();
    private GameObjectPool _pool = new GameObjectPool();
    List<SevenDaysStoreItemRenderer> _items = new List<SevenDaysStoreItemRenderer>();
    public UISprite background;
    private int defaultHeight = 673;
    private int itemHeight = 388;
	public void SetData(long day)
	{
        if (_day == day)
        {
            return;
        }
        _day = day;
        Clear();
        SevenDayRewardInfo info = ConfigManager.inst.DB_SevenDayRewards.GetRewardInfo(_day);
	    int count = info.SaleItemList.Count;
        for (int i = 0; i < count; i++)
        {
            SevenDaysStoreItemRenderer sevenItem = GetItem();
            // Each slot gets a fresh SaleItemData; its max count, price and discount come from
            // config tables keyed by the item id.
            DB.SaleItemData data = new SaleItemData();
            long id = info.SaleItemList[i];
            data.ItemId = id;
            data.MaxCount = info.SaleItems[id];
            data.Price = info.Prices[id];
            data.Discount = info.Discounts[id];
            data.Remain = DBManager.inst.DB_SevenDays.GetSaleItemDataRemain(_day, id, data.MaxCount);
            sevenItem.SetData(_day,data);
            // Switching the slot off and on reruns its OnDisable and OnEnable, which re-add its
            // data and user handlers.
            NGUITools.SetActive(sevenItem.gameObject, false);
            NGUITools.SetActive(sevenItem.gameObject, true);
        }

        // Items sit two per row: 5 items give ceil(2.5) = 3 rows and 3 * 388 + 70 = 1234, while 1
        // item gives 458, raised to the 673 minimum.
        int floor = Mathf.CeilToInt(count * 0.5f);
        int height = Mathf.RoundToInt(itemHeight*floor)+70;
        if (height < defaultHeight)
        {
            height = defaultHeight;
        }
        background.height = height;
        grid.Reposition();
        scrollView.ResetPosition();
        rewards.SetData(day);
	}

    private SevenDaysStoreItemRenderer GetItem()
	{
        if (!_init)
        {
            _init = true;
            _pool.Initialize(itemPrefab.gameObject, gameObject);
        }
        GameObject obj = _pool.AddChild(grid.gameObject);
        SevenDaysStoreItemRenderer item = obj.GetComponent<SevenDaysStoreItemRenderer>();

        NGUITools.SetActive(obj, true);
        _items.Add(item);
	    return item;
	}

    private void Clear()
    {
        for (int i = 0; i < _items.Count; i++)
        {
            _pool.Release(_items[i].gameObject);
        }
        _items.Clear();
    }

    public void Dispose()
    {
        Clear();
        _pool.Clear();
        _init = false;
        _day = 0;
        rewards.Dispose();
    }

    public void Hide()
    {
        
    }

    void Expired()
    {
        
    }
}
