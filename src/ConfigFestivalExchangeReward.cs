/*
 * Loads festival exchange reward rows (type, reward item and amount, cost, minimum level) through
 * ConfigParse. They go into a public string-keyed dictionary and a private internal-id dictionary.
 * Both GetData overloads return null on a miss. Clear sets both dictionaries to null, and after
 * that either GetData throws until BuildDB runs again.
 */
using System.Collections;
using System.Collections.Generic;

public class FestivalExchangeRewardInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string ID;

    [Config(Name = "type")]
    public string type;

    [Config(Name = "item_reward_id")]
    public long itemRewardId;

    [Config(Name = "item_reward_value")]
    public int itemRewardValue;

    [Config(Name = "cost")]
    public int cost;

    [Config(Name = "min_level")]
    public int minLevel;
}

public class ConfigFestivalExchangeReward
{
    /// <summary>
    /// This is public, so callers can enumerate or change rows directly; BuildDB replaces the whole
    /// dictionary.
    /// </summary>
    public Dictionary<string, FestivalExchangeRewardInfo> datas;
    private Dictionary<long, FestivalExchangeRewardInfo> dicByUniqueId;

    public ConfigFestivalExchangeReward()
    {

    }

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<FestivalExchangeRewardInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    public FestivalExchangeRewardInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

    public FestivalExchangeRewardInfo GetData(long internalId)
    {
        if (dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }
        return null;
    }

    public void Clear()
    {
        datas = null;
        dicByUniqueId = null;
    }
}
