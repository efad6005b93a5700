/*
 * Holds magic tower shop rows keyed by ID and by internalId. GetWithLayer turns a tower level into
 * its main tower row through DB_MagicTowerMain.GetDataWithLevel. It then collects the shop rows
 * whose MagicTowerMainId equals that row's internalId and returns them sorted by order. Lookups
 * need BuildDB to have run, and Clear sets the dictionaries to null.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

#region Info
public class MagicTowerShopInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;
    [Config(Name = "order")]
    public int order;
    [Config(Name = "magic_tower_id")]
    public long MagicTowerMainId;
    [Config(Name = "Benefits",CustomParse = true,CustomType = typeof(Benefits))]
    public Benefits Benefits;
    [Config(Name = "price")]
    public int price;
    [Config(Name = "type")]
    public int type;
    [Config(Name = "para_1")]
    public float param1;
    [Config(Name = "para_2")]
    public int param2;
    [Config(Name = "icon")]
    public string icon;
    [Config(Name = "description")]
    public string description;
}
#endregion

#region Config
public class ConfigMagicTowerShop
{
    private Dictionary<string, MagicTowerShopInfo> datas;
    private Dictionary<long, MagicTowerShopInfo> dicByUniqueId;

    private ConfigParse parse = new ConfigParse();

    private List<int> _costItems;

    public void BuildDB(object res)
    {
        parse.Parse<MagicTowerShopInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    private int SortDelegate(ItemStaticInfo a, ItemStaticInfo b)
    {
        return a.Priority.CompareTo(b.Priority);
    }

    public MagicTowerShopInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
            return datas[id];
        return null;
    }

    public MagicTowerShopInfo GetData(long internalId)
    {
        if (dicByUniqueId.ContainsKey(internalId))
            return dicByUniqueId[internalId];
        
        return null;
    }

    /// <summary>
    /// Returns a new list on each call. The list is empty when the level is 0 or below or has no
    /// main tower row.
    /// </summary>
    public List<MagicTowerShopInfo> GetWithLayer(int layer)
    {
        List<MagicTowerShopInfo> lists = new List<MagicTowerShopInfo>();
        MagicTowerMainInfo config = ConfigManager.inst.DB_MagicTowerMain.GetDataWithLevel(layer);

        if(null != config)
        {
            long mainid = config.internalId;

            // MagicTowerMainId must hold the main row's internalId, not its string ID, for a row
            // to match.
            foreach(var pair in dicByUniqueId)
            {
                if( pair.Value.MagicTowerMainId == mainid)
                {
                    lists.Add(pair.Value);
                }
            }

            lists.Sort(Compare);            
        }

        return lists;
    }

    /// <summary>
    /// Returns the sign of the difference, so order 7 against 3 gives 1. List.Sort is not stable,
    /// so equal orders can come out in any sequence.
    /// </summary>
    private int Compare(MagicTowerShopInfo a, MagicTowerShopInfo b)
    {
        return Math.Sign(a.order - b.order);
    }

    /// <summary>
    /// Sets both dictionaries to null. GetData and GetWithLayer then throw until BuildDB runs
    /// again.
    /// </summary>
    public void Clear()
    {
        if (null != datas)
        {
            datas.Clear();
            datas = null;
        }

        if (null != dicByUniqueId)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
    }
}
#endregion
