/*
 * Loads the shop table into lookups by string ID and by internal id, then builds a third index
 * from item internal id to the shop row that sells one unit of that item. Price queries go from an
 * item's string id to its internal id through the item config and then through that index,
 * returning 0 when nothing matches.
 */
using System.Collections.Generic;
using System.Collections;

public class ConfigShop
{
    /// <summary>
    /// 商店静态数据
    /// </summary>
    private Dictionary<string, ShopStaticInfo> _shopStaticDatas;

    private Dictionary<long, ShopStaticInfo> _internalId2StatiDatas;

    private Dictionary<long, ShopStaticInfo> _itemId2StatiDatas;

	private ConfigParse parse = new ConfigParse();
	
	public ConfigShop(){}
	
	public void BuildDB(object res)
	{
		var dataArray = res as Hashtable;
		// A missing or non-Hashtable resource logs an error and leaves every dictionary null, so
		// later lookups would throw.
		if (dataArray == null)
		{
			D.error("The Config({0}) load error ; res is not a hashtable or not exsit", this.GetType());
			return;
		}

        parse.Parse<ShopStaticInfo, string>(dataArray, "ID", out _shopStaticDatas, out _internalId2StatiDatas);

        _itemId2StatiDatas = new Dictionary<long, ShopStaticInfo>();

        foreach(var x in _internalId2StatiDatas.Values)
        {
            // Only single-unit rows (Value == 1) are indexed, so a bundle row never sets an item's
            // unit price. When several rows sell one unit of the same item, the first one
            // enumerated wins.
            if(x.Value == 1)
            {
                if (!_itemId2StatiDatas.ContainsKey(x.Item_InternalId))
                {
                    _itemId2StatiDatas.Add(x.Item_InternalId, x);
                }
            }
        }
	}
	
	//获取商店静态完整数据
    public Dictionary<string, ShopStaticInfo> GetTotalShopStaticDatas()
	{
        return _shopStaticDatas;
	}

    public ShopStaticInfo GetShopDataByInternalId(long internalId)
    {
        if (_internalId2StatiDatas.ContainsKey(internalId))
        {
            return _internalId2StatiDatas[internalId];
        }
        return null;
    }

	//获取单条静态数据
    public ShopStaticInfo GetShopData(string id)
    {
        if (_shopStaticDatas.ContainsKey(id))
		{
            return _shopStaticDatas[id];
		}
		return null;
    }

	//获取物品价格信息
    public ShopStaticInfo GetShopInfoByItemInternalId(long itemId)
	{
		if(_itemId2StatiDatas.ContainsKey(itemId))
		{
			return _itemId2StatiDatas[itemId];
		}
		return null;
	}

    public int GetOneItemPrice(string itemId)
    {
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
        if (itemInfo != null)
        {
             return GetOneItemPrice(itemInfo.internalId);
        }
        // 0 doubles as "no price", both for an unknown item id and for an item with no single-unit
        // shop row.
        return 0;
    }

	public int GetOneItemPrice(long itemInternalId)
	{
		ShopStaticInfo info = GetShopInfoByItemInternalId(itemInternalId);
		if (info != null)
		{
			return info.Price;
		}
		return 0;
	}



	//清除
	public void Clear()
	{
        // The dictionaries are emptied but kept, so lookups after Clear return null instead of
        // throwing.
        if (_shopStaticDatas != null)
		{
			_shopStaticDatas.Clear();
		}
        if (_internalId2StatiDatas != null)
		{
			_internalId2StatiDatas.Clear();
		}
        if (_itemId2StatiDatas != null)
        {
            _itemId2StatiDatas.Clear();
        }
	}
}
