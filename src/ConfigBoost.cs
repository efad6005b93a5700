/*
 * Loads boost rows that link an item to its boost effect. BuildDB has ConfigParse index the rows
 * by the Item_InternalID field into item2Boost and by internal id into dicByUniqueId. GetBoost and
 * GetBoostByItemInternalId each read one of these indexes and return null when the key is absent.
 * Clear nulls both, so BuildDB must run again before any lookup.
 */
using System.Collections.Generic;
using System.Collections;

public class BoostStaticInfo
{
    public long internalId;

    /// <summary>
    /// 道具对应的具体效果
    /// </summary>
    [ConfigAttribute(Name = "id1")]
    public long Item_InternalID;

    /// <summary>
    /// 属于那种功能分类
    /// </summary>
    [ConfigAttribute(Name = "category")]
    public BoostCategory Category;

    [ConfigAttribute(Name = "type")]
    public BoostType Type;

    /// <summary>
    /// 是否可以使用
    /// </summary>
    [ConfigAttribute(Name = "onsale")]
    public bool OnSale;

    /// <summary>
    /// 和shop表中的internal_id一致
    /// </summary>
    [ConfigAttribute(Name = "id2")]
    public long ShopItemID;

    /// <summary>
    /// 道具本地化name
    /// </summary>
    [ConfigAttribute(Name = "type_loc")]
    public string Loc_Name;

    /// <summary>
    /// 道具description
    /// </summary>
    [ConfigAttribute(Name = "type_desc_loc")]
    public string Loc_Description = string.Empty;

    /// <summary>
    /// 图标
    /// </summary>
    [ConfigAttribute(Name = "type_image")]
    public string Image;

}

public class ConfigBoost
{
    //道具的InternalID为Key值
    private Dictionary<long, BoostStaticInfo> item2Boost;
    private Dictionary<long, BoostStaticInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    /// <summary>
    /// 获取data
    /// </summary>
    public Dictionary<long, BoostStaticInfo> Item2Boosts
    {
        // Exposes the live dictionary, which is null before BuildDB and after Clear.
        get { return item2Boost; }
    }

    /// <summary>
    /// 加载数据
    /// </summary>
    public void BuildDB(object res)
    {
        parse.Parse<BoostStaticInfo, long>(res as Hashtable, "Item_InternalID", out item2Boost, out dicByUniqueId);
    }

    /// <summary>
    /// 根据ID查找BoostInfo
    /// </summary>
    /// <param name="internalId"></param>
    /// <returns></returns>
    public BoostStaticInfo GetBoost(long internalId)
    {
        // Looks up by the row's internal id, not by item id.
        if (dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }
        return null;
    }

    public BoostStaticInfo GetBoostByItemInternalId(long internalId)
    {
        // Looks up by the item's internal id, the same value stored in Item_InternalID.
        if (item2Boost.ContainsKey(internalId))
        {
            return item2Boost[internalId];
        }
        return null;
    }

    /// <summary>
    /// 清除数据
    /// </summary>
    public void Clear()
    {
        if (item2Boost != null)
        {
            item2Boost.Clear();
            item2Boost = null;
        }

        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
    }


}
