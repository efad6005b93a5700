/*
 * Loads the personal activity rank reward table through ConfigParse and answers lookups by ID, by
 * numeric key or by rank. BuildDB must run before any lookup, since every method reads the maps it
 * fills; nothing here sorts the rows.
 */
using System.Collections.Generic;

public class PersonalActivityRankReward
{
    public long internalId;

    [Config(Name = "id")]  public string ID;
    [Config(Name = "rank")]  public int Rank;
    [Config(Name = "rank_reward_1")]  public long ItemRewardID_1;
    [Config(Name = "rank_reward_value_1")]  public int ItemRewardValue_1;
    [Config(Name = "rank_reward_2")]  public long ItemRewardID_2;
    [Config(Name = "rank_reward_value_2")]  public int ItemRewardValue_2;
    [Config(Name = "rank_reward_3")]  public long ItemRewardID_3;
    [Config(Name = "rank_reward_value_3")]  public int ItemRewardValue_3;
    [Config(Name = "rank_reward_4")]  public long ItemRewardID_4;
    [Config(Name = "rank_reward_value_4")]  public int ItemRewardValue_4;
    [Config(Name = "rank_reward_5")]  public long ItemRewardID_5;
    [Config(Name = "rank_reward_value_5")]  public int ItemRewardValue_5;
    [Config(Name = "rank_reward_6")]  public long ItemRewardID_6;
    [Config(Name = "rank_reward_value_6")]  public int ItemRewardValue_6;
}

public class ConfigPersonalActivityRankReward
{
    private Dictionary<string, PersonalActivityRankReward> datas;
    private Dictionary<long, PersonalActivityRankReward> dicByUniqueId;
    private Dictionary<long, PersonalActivityRankReward> dicByMainInternalID;
    private Dictionary<string, PersonalActivityRankReward> rewardInfoMap;

    ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
        parse.Parse<PersonalActivityRankReward, string>(res as System.Collections.Hashtable, "ID", out datas, out dicByUniqueId);
    }
    /// <summary>
    /// Returns a new list with every row in dictionary enumeration order, so the caller may reorder
    /// it without affecting the maps.
    /// </summary>
    public List<PersonalActivityRankReward> GetTotalRewardInfos()
    {
        List<PersonalActivityRankReward> data = new List<PersonalActivityRankReward>();
        var valueEnumerator = dicByUniqueId.Values.GetEnumerator();
        while (valueEnumerator.MoveNext())
        {
            data.Add(valueEnumerator.Current);
        }
        return data;
    }

    /// <summary>
    /// Returns null rather than throwing when the key is absent; GetData(string) does the same for
    /// the ID map.
    /// </summary>
    public PersonalActivityRankReward GetData(long id)
    {
        if (dicByUniqueId.ContainsKey(id))
        {
            return dicByUniqueId[id];
        }
        return null;
    }

    public PersonalActivityRankReward GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

    public PersonalActivityRankReward GetDataByMainInternalID(long internalID)
    {
        return null;
    }
    /// <summary>
    /// Scans linearly for the first row whose Rank equals rank exactly; a rank between configured
    /// values, such as 4 when only 3 and 5 exist, gives null.
    /// </summary>
    public PersonalActivityRankReward GetCurrentRewardByRank(int rank)
    {
        var valueEnumerator = dicByUniqueId.Values.GetEnumerator();
        while (valueEnumerator.MoveNext())
        {
            if (valueEnumerator.Current.Rank == rank)
            {
                return valueEnumerator.Current;
            }
        }
        return null;
    }
    /// <summary>
    /// Keys the lazily built map by each row's ID on the first call. A duplicate ID makes Add
    /// throw, an unknown id makes the indexer throw, and a later BuildDB does not rebuild the map.
    /// </summary>
    public PersonalActivityRankReward GetDataByID(string id)
    {
        if (rewardInfoMap == null)
        {
            rewardInfoMap = new Dictionary<string, PersonalActivityRankReward>();
            foreach (var item in dicByUniqueId)
            {
                rewardInfoMap.Add(item.Value.ID, item.Value);
            }
        }
        return rewardInfoMap[id];
    }
}
