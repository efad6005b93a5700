/*
 * Holds sub-reward rows, looked up by string id or by internal id after BuildDB has parsed the raw
 * Hashtable on its "id" column. Unlike the plain reward table, each row's rewards come from a
 * custom parse into a Reward object. Both lookups are null before BuildDB and after Clear.
 */
using System.Collections;
using System.Collections.Generic;
using Serialize;
using DB;

public class IAPDailyPackageSubRewardsInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;
    /// <summary>
    /// CustomParse hands this column to the Reward type instead of the default field mapping.
    /// </summary>
    [ConfigAttribute(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward Rewards;
}

public class ConfigIAP_DailyPackageSubRewards
{
    Dictionary<string, IAPDailyPackageSubRewardsInfo> m_DataByID;
    Dictionary<long, IAPDailyPackageSubRewardsInfo> m_DataByInternalID;

    public void BuildDB(object result)
    {
        ConfigParse parse = new ConfigParse();
        // ConfigParse assigns both lookups from the same parse, so they hold the same rows.
        parse.Parse<IAPDailyPackageSubRewardsInfo, string>(result as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
    }

    public IAPDailyPackageSubRewardsInfo Get(string id)
    {
        IAPDailyPackageSubRewardsInfo data;
        m_DataByID.TryGetValue(id, out data);
        return data;
    }

    public IAPDailyPackageSubRewardsInfo Get(long internalId)
    {
        IAPDailyPackageSubRewardsInfo data;
        m_DataByInternalID.TryGetValue(internalId, out data);
        return data;
    }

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
