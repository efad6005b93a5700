/*
 * Holds the daily-package config table in two lookups, one by string id and one by internal
 * numeric id. BuildDB gives the raw Hashtable to ConfigParse with "id" as the key column, and
 * ConfigParse assigns both dictionaries. Get returns null when a key is missing. The dictionaries
 * are null until BuildDB runs and again after Clear, so Get must only be called between the two.
 */
using System.Collections;
using System.Collections.Generic;
using Serialize;
using DB;

public class IAPDailyPackageInfo
{
    /// <summary>
    /// Has no ConfigAttribute, so it is not read from a named column.
    /// </summary>
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;
    [ConfigAttribute(Name = "type")]
    public int type;
    [ConfigAttribute(Name = "pay_id")]
    public string pay_id;
    [ConfigAttribute(Name = "discount")]
    public double discount;
    /// <summary>
    /// Filled from the "times" column, although the field is named buyLimit.
    /// </summary>
    [ConfigAttribute(Name = "times")]
    public int buyLimit;
    [ConfigAttribute(Name = "start_time")]
    public long start_time;
    [ConfigAttribute(Name = "end_time")]
    public long end_time;
    [ConfigAttribute(Name = "reward_group_id")]
    public string reward_group_id;
    [ConfigAttribute(Name = "sub_reward_group_id")]
    public string sub_reward_group_id;
}

public class ConfigIAP_DailyPackage
{
    Dictionary<string, IAPDailyPackageInfo> m_DataByID;
    Dictionary<long, IAPDailyPackageInfo> m_DataByInternalID;

    public void BuildDB(object result)
    {
        ConfigParse parse = new ConfigParse();
        // The "as" cast passes null when result is not a Hashtable.
        parse.Parse<IAPDailyPackageInfo, string>(result as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
    }

    public IAPDailyPackageInfo Get(string id)
    {
        IAPDailyPackageInfo data;
        m_DataByID.TryGetValue(id, out data);
        return data;
    }

    public IAPDailyPackageInfo Get(long internalId)
    {
        IAPDailyPackageInfo data;
        m_DataByInternalID.TryGetValue(internalId, out data);
        return data;
    }

    public void Clear()
    {
        // The null checks let Clear run before BuildDB or run twice without throwing.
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
