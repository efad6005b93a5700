/*
 * Parses altar summon reward rows and groups them into pools by groupId. Each pool is sorted by
 * item Priority, which is read from ConfigManager.inst.DB_Items, so the item table must be loaded
 * before BuildDB. Rows can be looked up by id or internal id, and a whole pool by group.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// anniversary_altar_summon_reward_1_1
/// </summary>
public class ConfigAltarSummonRewardInfo
{
	public long internalId;
	[ConfigAttribute(Name = "id")]
	public string ID;
	[ConfigAttribute(Name = "group_id")] 
	public string groupId;
	[ConfigAttribute(Name = "item_id")] 
	public long itemId;
	[ConfigAttribute(Name = "value")] 
	public Int32 itemCount;
	[ConfigAttribute(Name = "weight")] 
	public Int32 weight;
}

public class ConfigAltarSummonRewardMain
{
	Dictionary<string, ConfigAltarSummonRewardInfo> datas;
    Dictionary<long, ConfigAltarSummonRewardInfo> dicByUniqueId;
    Dictionary<string, List<ConfigAltarSummonRewardInfo>> rewardPoolByGroupId;
    ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
	    parse.Parse<ConfigAltarSummonRewardInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
	    // Each distinct groupId gets one list holding all rows that carry it.
	    rewardPoolByGroupId = new Dictionary<string, List<ConfigAltarSummonRewardInfo>>();
	    var enumerator = datas.GetEnumerator();
	    while (enumerator.MoveNext())
	    {
		    var data = enumerator.Current.Value;
		    if (rewardPoolByGroupId.ContainsKey(data.groupId))
		    {
			    rewardPoolByGroupId[data.groupId].Add(data);
		    }
		    else
		    {
			    rewardPoolByGroupId.Add(data.groupId, new List<ConfigAltarSummonRewardInfo>());
			    rewardPoolByGroupId[data.groupId].Add(data);
		    }
	    }

	    // Ascending by the item's Priority: an item with priority 1 sorts before one with priority
	    // 5.
	    Comparison<ConfigAltarSummonRewardInfo> byItemPriority = (a, b) =>
	    {
		    ItemStaticInfo itemInfoA = ConfigManager.inst.DB_Items.GetItem(a.itemId);
		    ItemStaticInfo itemInfoB = ConfigManager.inst.DB_Items.GetItem(b.itemId);
		    return itemInfoA.Priority - itemInfoB.Priority;
	    };
	    var poolEnumerator = rewardPoolByGroupId.GetEnumerator();
	    while (poolEnumerator.MoveNext())
	    {
		    poolEnumerator.Current.Value.Sort(byItemPriority);
	    }
    }

    public ConfigAltarSummonRewardInfo GetData(long id)
    {
	    if (dicByUniqueId.ContainsKey(id))
	    {
		    return dicByUniqueId[id];
	    }
	    return null;
    }

    public ConfigAltarSummonRewardInfo GetData(string id)
    {
	    if (datas.ContainsKey(id))
	    {
		    return datas[id];
	    }
	    return null;
    }

    /// <summary>
    /// Returns the shared pool list, or null for an unknown group.
    /// </summary>
    public List<ConfigAltarSummonRewardInfo> GetRewardPoolByGroupId(string groupId)
    {
	    if (rewardPoolByGroupId.ContainsKey(groupId))
	    {
		    return rewardPoolByGroupId[groupId];
	    }
	    return null;
    }

    /// <summary>
    /// Empties all three containers but keeps them, so lookups return null afterwards.
    /// </summary>
    public void Clear()
    {
	    if (datas != null)
	    {
		    datas.Clear();
	    }

	    if (dicByUniqueId != null)
	    {
		    dicByUniqueId.Clear();
	    }

	    if (rewardPoolByGroupId != null)
	    {
		    rewardPoolByGroupId.Clear();
	    }
    }
}
