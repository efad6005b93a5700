/*
 * Holds reward rows keyed by string id and by internal id, built by ConfigParse from the raw
 * Hashtable with "id" as the key column. Each row's "Rewards" column is a map from item key to
 * amount. GetRewards turns that map into pairs of numeric item id and amount. Get returns null on
 * a miss, and it needs BuildDB first because both dictionaries start out null.
 */
using System.Collections;
using System.Collections.Generic;
using Serialize;
using DB;

public class IAPDailyPackageRewardsInfo
{
    public long Internal_ID;
    [ConfigAttribute(Name = "id")]
    public string id;

    [ConfigAttribute(Name = "Rewards")]
    public Dictionary<string, int> Rewards = new Dictionary<string, int>();

    /// <summary>
    /// Builds a new list on each call, one pair per Rewards entry, in the dictionary's enumeration
    /// order.
    /// </summary>
    public List<Reward.RewardsValuePair> GetRewards()
    {
        List<Reward.RewardsValuePair> grant = new List<Reward.RewardsValuePair>();
        foreach (var kvp in Rewards)
        {
            // Starts at 0, so the pair keeps 0 as its item id if UpdateData does not assign it
            // from the key.
            long internalId = 0;
            DatabaseTools.UpdateData(kvp.Key, ref internalId);
            grant.Add(new Reward.RewardsValuePair(internalId, kvp.Value));
        }
        return grant;
    }
}

public class ConfigIAP_DailyPackageRewards
{
    Dictionary<string, IAPDailyPackageRewardsInfo> m_DataByID;
    Dictionary<long, IAPDailyPackageRewardsInfo> m_DataByInternalID;

    public void BuildDB(object result)
    {
        ConfigParse parse = new ConfigParse();
        // ConfigParse assigns both out dictionaries, replacing any that an earlier BuildDB made.
        parse.Parse<IAPDailyPackageRewardsInfo, string>(result as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
    }

    public IAPDailyPackageRewardsInfo Get(string id)
    {
        IAPDailyPackageRewardsInfo data;
        m_DataByID.TryGetValue(id, out data);
        return data;
    }

    public IAPDailyPackageRewardsInfo Get(long internalId)
    {
        IAPDailyPackageRewardsInfo data;
        m_DataByInternalID.TryGetValue(internalId, out data);
        return data;
    }

    /// <summary>
    /// Drops both lookups, so Get throws until BuildDB runs again.
    /// </summary>
    public void Clear()
    {
        if (m_DataByID != null)
        {
            m_DataByID.Clear();
            m_DataByID = null;
        }

        if (m_DataByInternalID != null)
        {
            m_DataByInternalID.Clear();
            m_DataByInternalID = null;
        }
    }
}
