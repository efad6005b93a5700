/*
 * Holds the trade assistance group table, which ConfigParse fills into two dictionaries over the
 * same records: one by the "id" string and one by internal id. Each Get overload reads one
 * dictionary, and GetGroupList returns the records sorted by internal id. SendWeightLimit turns a
 * record's configured send weight into a final limit through the benefit calculator. Clear drops
 * both dictionaries, so BuildDB must run again before lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class TradeAssistanceGroupType
{
    public const string LOAD_EQUIPMENT = "lord_equipment";
    public const string LOAD_EQUIPMENT_GEM = "lord_equipment_gem";
    public const string DRAGON_EMBLEM = "dragon_emblem";
    public const string PARLIAMENT_HERO = "parliament_hero";
}

public class TradeAssistanceGroupInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;
    [Config(Name = "request_weight")]
    public long requestWeight;
    [Config(Name = "send_weight")]
    public long sendWeight;
    [Config(Name = "title")]
    public string title;

    public string LocTitle
    {
        get { return Utils.XLAT(title); }
    }

    public long SendWeightLimit
    {
        get
        {
            // The configured weight goes through DB_BenefitCalc with the named calc key, and the
            // float result is floored, so 1234.7 becomes 1234.
            float limit = ConfigManager.inst.DB_BenefitCalc.GetFinalData(sendWeight, "calc_trading_assistance_send_weight");
            return Utils.FloorToLong(limit);
        }
    }
}

public class ConfigTradeAssistanceGroup
{
    private Dictionary<string, TradeAssistanceGroupInfo> datas;
    private Dictionary<long, TradeAssistanceGroupInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    public ConfigTradeAssistanceGroup()
    {

    }

    public void BuildDB(object res)
    {
        parse.Parse<TradeAssistanceGroupInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);
    }

    public TradeAssistanceGroupInfo Get(long internalId)
    {
        if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }

        return null;
    }

    public TradeAssistanceGroupInfo Get(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }

        return null;
    }

    public List<TradeAssistanceGroupInfo> GetGroupList()
    {
        List<TradeAssistanceGroupInfo> tempInfoList = new List<TradeAssistanceGroupInfo>();
        // Copies into a new list on each call, so callers can reorder it without touching the
        // dictionary.
        Dictionary<long, TradeAssistanceGroupInfo>.Enumerator groupEnum = dicByUniqueId.GetEnumerator();

        while (groupEnum.MoveNext())
            tempInfoList.Add(groupEnum.Current.Value);

        tempInfoList.Sort(Compare);
        return tempInfoList;
    }

    private int Compare(TradeAssistanceGroupInfo a, TradeAssistanceGroupInfo b)
    {
        // Math.Sign reduces the difference to -1, 0 or 1 for an ascending order. For example,
        // internal ids 5 and 12 give -1.
        return Math.Sign(a.internalId - b.internalId);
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
}
