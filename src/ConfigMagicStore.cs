/*
 * Holds magic store rows keyed by ID and by internalId. From those rows it derives a list of
 * distinct cost item ids, ordered by item Priority. GetAllCostItems builds that list from the
 * loaded rows on its first call and returns the same cached list afterwards. Neither BuildDB nor
 * Clear resets the cache, so it keeps reflecting the rows present when it was first built.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

#region Info
public class MagicStoreInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;
    [Config(Name = "refresh_group")]    
    public string RefreshGroup;
    [Config(Name = "reward_item")]    
    public long RewardItemId;
    [Config(Name = "rewards_value")]    
    public int RewardValue;
    [Config(Name = "cost_item")]    
    public long CostItemId;
    [Config(Name = "cost_value")]    
    public int CostValue;
    [Config(Name = "refresh_weight")]    
    public int RefreshWeight;
}
#endregion
#region Config
public class ConfigMagicStore : MonoBehaviour
{
    private Dictionary<string, MagicStoreInfo> datas;
    private Dictionary<long, MagicStoreInfo> dicByUniqueId;

    private ConfigParse parse = new ConfigParse();

    private List<long> _costItems;

    public void BuildDB(object res)
    {
        parse.Parse<MagicStoreInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    public List<long> GetAllCostItems()
    {
        // The cache is built only once. Once _costItems exists, later calls skip the scan
        // entirely.
        if(null == _costItems)
        {
            _costItems = new List<long>();
            List<ItemStaticInfo> tempList = new List<ItemStaticInfo>();
            foreach (MagicStoreInfo info in datas.Values)
            {
                // A CostItemId of 0 or below means the row has no cost item, so the row is
                // skipped.
                if (null == info || info.CostItemId<=0 )
                    continue;
            
                ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(info.CostItemId);
                // Several rows that share a cost item contribute it only once.
                if(!tempList.Contains(item))
                    tempList.Add(item);
            }

            // Sorted by ascending Priority, then reduced to internalIds. For example, items with
            // Priority 3 and 1 give the id of the Priority 1 item first.
            tempList.Sort(SortDelegate);
            for (int i = 0; i < tempList.Count; i++)
            {
                _costItems.Add(tempList[i].internalId);
            }
        }
        
        return _costItems;
    }
    private int SortDelegate(ItemStaticInfo a, ItemStaticInfo b)
    {
        return a.Priority.CompareTo(b.Priority);
    }

    public MagicStoreInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
            return datas[id];
        return null;
    }

    public MagicStoreInfo GetData(long internalId)
    {
        if (dicByUniqueId.ContainsKey(internalId))
            return dicByUniqueId[internalId];
        
        return null;
    }

    /// <summary>
    /// Sets both dictionaries to null. GetData then throws until BuildDB runs again, while
    /// _costItems keeps its cached contents.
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
