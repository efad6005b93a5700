/*
 * Loads the drop entry table through ConfigParseEx and caches the drop_group_id column per
 * internal id. Lookups by string ID go through s2i to an internal id, and every returned row gets
 * its internalId field set from the id used to fetch it. Group queries scan all internal ids
 * against the cache and fetch full rows only for matches.
 */
using System.Collections;
using System.Collections.Generic;

// 掉落主体
public class DropMainData
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;                                   // ID			掉落ID	1	掉落ID
    [Config(Name = "drop_group_id")]
    public int DropGroupId;                             // drop_group_id	掉落组	1	掉落组
    [Config(Name = "chance")]
    public int Chance;                                  // chance		概率（万分数）	100	掉落概率
    [Config(Name = "item_id")]
    public long ItemId;                                 // item_id		掉落物品	1	掉落物品
    [Config(Name = "min_value")]
    public int MinValue;                                // min_value		最小值		物品数量下线
    [Config(Name = "max_value")]
    public int MaxValue;                                // max_value		最大值		物品数量上限
    [Config(Name = "chance_magnitude")]
    public int ChanceMagnitude;                         // chance_magnitude		概率量级	10000	概率量级
};

public class ConfigDropMain
{
    private ConfigParseEx<DropMainData> _parse = new ConfigParseEx<DropMainData>();
	private ConfigFieldCache<int> _groupCache = new ConfigFieldCache<int>();
	
	public void BuildDB (object result)
	{
		_parse.Initialize(result as Hashtable);
		_groupCache.Initialize(_parse, "drop_group_id");
	}

	public DropMainData GetByInternalId (long internalId)
	{
		var data = _parse.Get(internalId);
		// internalId is not one of the configured columns, so it is written here on every fetch.
		if (data != null)
			data.internalId = internalId;
		return data;
	}
	
	public DropMainData GetByUniqueId (string uniqueId)
	{
		var internalId = _parse.s2i (uniqueId);
        return this.GetByInternalId(internalId);
	}

    public List<DropMainData> GetDropMainDataListByDropGroupId(long groupId)
	{
        List<DropMainData> list = new List<DropMainData>();

        // A groupId of 0 returns an empty list, which also keeps rows whose cached group defaults
        // to 0 from matching.
        if (groupId != 0)
        {
            List<int> allKeys = this._parse.InternalIds;
            for (int i = 0; i < allKeys.Count; i++)
            {
                int key = allKeys[i];
                // Ids missing from the cache read as 0, which never equals the non-zero groupId
                // checked above.
                int drop_group_id = this._groupCache.Get(key, 0);
                if (drop_group_id == groupId)
                {
                    DropMainData data = this.GetByInternalId(key);
                    list.Add(data);
                }
            }
        }
		return list;
	}
}
