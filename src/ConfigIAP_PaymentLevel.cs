/*
 * Holds the older payment-level table with int levels, indexed by id and by internal id. The
 * lookups read the indexes directly, so BuildDB must run first. GetLevel turns a missing row into
 * 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class IAPPaymentLevelInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;

    [Config(Name = "payment_level")]
    public int payment_level;
}

public class ConfigIAP_PaymentLevel
{
    private Dictionary<string, IAPPaymentLevelInfo> m_DataByID; 
    private Dictionary<long, IAPPaymentLevelInfo> m_DataByInternalID;

    public void BuildDB(object result)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<IAPPaymentLevelInfo, string>(result as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
    }

    public IAPPaymentLevelInfo Get(string id)
    {
        IAPPaymentLevelInfo info;
        m_DataByID.TryGetValue(id, out info);
        return info;
    }

    public IAPPaymentLevelInfo Get(long internalID)
    {
        IAPPaymentLevelInfo info;
        m_DataByInternalID.TryGetValue(internalID, out info);
        return info;
    }

    public int GetLevel(string id)
    {
        var v = Get(id);
        if (v != null)
        {
            return  v.payment_level;
        }
        return 0;
    }

    public int GetLevel(long internalID)
    {
        var v = Get(internalID);
        if (v != null)
        {
            return v.payment_level;
        }
        return 0;
    }

    /// <summary>
    /// Sorts all levels in ascending order, then, for each level, takes the first row in
    /// enumeration order with that level. The ids therefore follow ascending level: rows A at level
    /// 2 and B at level 1 give [B, A].
    /// </summary>
    public List<string> GetIds()
    {
        List<string> ids = new List<string>();
        List<int> levels = new List<int>();

        foreach (var i in this.m_DataByInternalID)
        {
            levels.Add(i.Value.payment_level);
        }

        levels.Sort();
        for (int i = 0; i < levels.Count; ++i)
        {
            foreach (var p in m_DataByInternalID.Values)
            {
                if (levels[i] == p.payment_level)
                {
                    ids.Add(p.id);
                    break;
                }
            }
        }

        return ids;
    }

    public void Clear()
    {
        m_DataByID = null;
        m_DataByInternalID = null;
    }
}
