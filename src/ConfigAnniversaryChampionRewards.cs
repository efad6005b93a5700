/*
 * Parses champion reward rows, each with an id and a custom-parsed Reward, and looks them up by
 * string id or internal id. datas is public, so callers can read it directly. Clear empties and
 * nulls both dictionaries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// <Main>
/// <id>36000001</id>
/// <Rewards score="1000">(item;40001;1)(item;138;1)</Rewards>
/// </Main>
/// </summary>
public class AnniversaryChampionRewardInfo
{
    public long internalId;
    [ConfigAttribute(Name = "id")]
    public string ID;
    [ConfigAttribute(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward Rewards;
}

public class ConfigAnniversaryChampionRewards
{
    public Dictionary<string, AnniversaryChampionRewardInfo> datas;
    private Dictionary<long, AnniversaryChampionRewardInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
        parse.Parse<AnniversaryChampionRewardInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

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

    public bool Contains(long internalId)
    {
        return dicByUniqueId.ContainsKey(internalId);
    }

    public bool Contains(string id)
    {
        return datas.ContainsKey(id);
    }

    /// <summary>
    /// Checks for null first, so it returns null after Clear; the other lookups need BuildDB to
    /// have run.
    /// </summary>
    public AnniversaryChampionRewardInfo GetItem(long internalId)
    {
        if(dicByUniqueId != null)
        if (dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }
        return null;
    }

    public AnniversaryChampionRewardInfo GetItem(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }
}
