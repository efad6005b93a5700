/*
 * Loads the arena participation reward table, where each row ties a participation count (Times) to
 * a Reward read by a custom parser. GetReward scans the rows for a given Times value.
 * GetRewardDetail flattens that row's reward pairs into a new dictionary that maps each pair's
 * internalID to its value. Clear sets both dictionaries to null, after which only GetItem(long)
 * still works, because the other members read them unchecked.
 */
using System.Collections;
using System.Collections.Generic;

public class DKArenaParticipateReward
{
    public long internalId;

    [Config(Name = "id")]
    public string ID;

    [Config(Name = "times")]
    public int Times;

    [Config(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward Rewards;
}

public class ConfigDKArenaParticipateReward
{
    public Dictionary<string, DKArenaParticipateReward> datas;
    private Dictionary<long, DKArenaParticipateReward> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    public ConfigDKArenaParticipateReward()
    {
    }

    public void BuildDB(object res)
    {
        parse.Parse<DKArenaParticipateReward, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    /// <summary>
    /// 最大奖励次数
    /// </summary>
    public int GetTotalTimes()
    {
        // This is the number of rows, not the largest Times value.
        return datas.Count;
    }

    /// <summary>
    /// 当期的奖励配置
    /// </summary>
    public DKArenaParticipateReward GetReward(long time)
    {
        // Returns the first row whose Times equals time, in dictionary order. Null when none
        // matches.
        Dictionary<string, DKArenaParticipateReward>.ValueCollection.Enumerator iter = datas.Values.GetEnumerator();
        while (iter.MoveNext())
        {
            if (iter.Current.Times == time)
            {
                return iter.Current;
            }
        }

        return null;
    }

    /// <summary>
    /// key is {typeid + itemid }
    /// value is {num}
    /// </summary>
    public Dictionary<long, int> GetRewardDetail(long time)
    {
        // Builds a new dictionary on each call. It stays empty when no row has this Times value,
        // and Add throws if two reward pairs share an internalID.
        Dictionary<long, int> result = new Dictionary<long, int>();

        DKArenaParticipateReward reward = GetReward(time);
        if (reward != null)
        {
            List<Reward.RewardsValuePair> rewards = reward.Rewards.GetRewards();
            for (int i = 0; i < rewards.Count; ++i)
            {
                result.Add(rewards[i].internalID, rewards[i].value);
            }
        }

        return result;
    }


    /// <summary>
    /// 清空数据
    /// </summary>
    public void Clear()
    {
        if (datas != null)
        {
            datas.Clear();
            datas = null;
        }

        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
    }

    /// <summary>
    /// 是否包含该内部id
    /// </summary>
    public bool Contains(long internalId)
    {
        // Not null-checked, so it is valid only between BuildDB and Clear.
        return dicByUniqueId.ContainsKey(internalId);
    }

    /// <summary>
    /// 是否包含该id
    /// </summary>
    public bool Contains(string id)
    {
        return datas.ContainsKey(id);
    }

    /// <summary>
    /// 根据内部id得到 信息
    /// </summary>
    public DKArenaParticipateReward GetItem(long internalId)
    {
        if (dicByUniqueId != null)
        {
            if (dicByUniqueId.ContainsKey(internalId))
                return dicByUniqueId[internalId];
        }

        return null;
    }

    public DKArenaParticipateReward GetItem(string id)
    {
        // Reads datas unchecked, unlike the long overload.
        if (datas.ContainsKey(id))
            return datas[id];

        return null;
    }


}
