/*
 * Loads treasury rows through ConfigParse into dictionaries by "id" and by internal id. It then
 * keeps a list of the rows with a non-empty id, sorted by internal id. GetTreasuryInfoList returns
 * that list instance itself, and Get looks rows up by internal id.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 金库的配置表.
/// </summary>
public class TreasuryInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;
    [Config(Name = "duration")]
    public float duration;
    [Config(Name = "gold_min")]
    public long minGoldCount;
    [Config(Name = "gold_max")]
    public long maxGoldCount;
    [Config(Name = "interests")]
    public float interests;
    [Config(Name = "unlock_type")]
    public int unlockType;
}

public class ConfigTreasury
{
    private Dictionary<string, TreasuryInfo> datas;
    private Dictionary<long, TreasuryInfo> dicByUniqueId;
    /// <summary>
    /// Created once with the object, and BuildDB adds to it rather than replacing it.
    /// </summary>
    private List<TreasuryInfo> treasuryInfoList = new List<TreasuryInfo>();

    public ConfigTreasury()
    {
    }

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<TreasuryInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);

        foreach (TreasuryInfo info in datas.Values)
        {
            // Null entries and rows with a null or empty id are left out of the list.
            if (info == null)
                continue;

            if (string.IsNullOrEmpty(info.id))
                continue;

            treasuryInfoList.Add(info);
        }

        treasuryInfoList.Sort(SortByID);
    }


    public List<TreasuryInfo> GetTreasuryInfoList()
    {
        return treasuryInfoList;
    }

    public TreasuryInfo Get(long interalId)
    {
        if (dicByUniqueId.ContainsKey(interalId))
        {
            return dicByUniqueId[interalId];
        }

        return null;
    }

    /// <summary>
    /// Orders ascending by internal id, as used by the sort in BuildDB.
    /// </summary>
    public int SortByID(TreasuryInfo a, TreasuryInfo b)
    {
        return a.internalId.CompareTo(b.internalId);
    }
}
