/*
 * Holds subscription offers with custom-parsed reward and benefit dictionaries. BuildDB first
 * registers the two converters under keys that match the ParseFuncKey values on SubscriptionInfo's
 * Rewards and Benefits attributes, then parses the table into a string-keyed map and a long-keyed
 * map. Lookups go by string id, by long key, or by pay_id. The last two scan the long-keyed map.
 * After Clear both maps are null, so BuildDB must run again before GetFirstInfo or GetByPayId is
 * called, because those two methods do not check for null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SubscriptionInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;//ID

    [ConfigAttribute(Name = "pay_id")]
    public string pay_id;

    [ConfigAttribute(Name = "effective_duration")]
    public int days;//有效时间（单位：天）

    [ConfigAttribute(Name = "icon")]
    public string icon;//图标

    [ConfigAttribute(Name = "icon_is_receivable")]
    public string rewardicon;//领取的图标

    [ConfigAttribute(Name = "Rewards", CustomParse = true, ParseFuncKey = "ParseComposeItems")]
    public Dictionary<long, int> rewards;

    [ConfigAttribute(Name = "Benefits", CustomParse = true, ParseFuncKey = "ParseComposeBenefits")]
    public Dictionary<long, float> benefits;
}


public class ConfigSubscription
{
    private Dictionary<string, SubscriptionInfo> datas;
    private Dictionary<long, SubscriptionInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    /// <summary>
    /// Turns a Hashtable of numeric-string keys and values into a long-to-int map. A pair is
    /// skipped silently when its key or its value does not parse. For example,
    /// {"1001":"5","x":"3","7":"a"} gives {1001:5}. Two keys that parse to the same number, such as
    /// "1" and "01", make Add throw. Input that is not a Hashtable gives an empty map.
    /// </summary>
    public object ParseDict(object rs)
    {
        System.Collections.Hashtable hashTable = rs as System.Collections.Hashtable;
        Dictionary<long, int> dic = new Dictionary<long, int>();
        if (hashTable == null)
        {
            return dic;
        }
        IEnumerator enumerator = hashTable.Keys.GetEnumerator();
        while (enumerator.MoveNext())
        {
            string strKey = enumerator.Current.ToString();

            long key;
            bool b = long.TryParse(strKey, out key);
            if (b)
            {
                strKey = hashTable[enumerator.Current].ToString();
                int count;
                b = int.TryParse(strKey, out count);
                if (b)
                {
                    dic.Add(key, count);
                }
            }
        }
        return dic;
    }
    /// <summary>
    /// Works like ParseDict but parses the values as float. float.TryParse uses the current
    /// culture, so the decimal separator depends on that culture.
    /// </summary>
    public object ParseBenefits(object rs)
    {
        System.Collections.Hashtable hashTable = rs as System.Collections.Hashtable;
        Dictionary<long, float> dic = new Dictionary<long, float>();
        if (hashTable == null)
        {
            return dic;
        }
        IEnumerator enumerator = hashTable.Keys.GetEnumerator();
        while (enumerator.MoveNext())
        {
            string strKey = enumerator.Current.ToString();

            long key;
            bool b = long.TryParse(strKey, out key);
            if (b)
            {
                strKey = hashTable[enumerator.Current].ToString();
                float count;
                b = float.TryParse(strKey, out count);
                if (b)
                {
                    dic.Add(key, count);
                }
            }
        }
        return dic;
    }
    public void BuildDB(object res)
    {
        // These registrations must come before Parse, so that the keys named on the Rewards and
        // Benefits attributes can be resolved during parsing.
        parse.AddParseFunc("ParseComposeItems", ParseDict);
        parse.AddParseFunc("ParseComposeBenefits", ParseBenefits);
        parse.Parse<SubscriptionInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);
    }

    /// <summary>
    /// Sets both maps to null rather than only emptying them. The null-guarded getters then return
    /// null.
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
    /// Reads the long-keyed map and returns null when the map is null or the key is absent.
    /// </summary>
    public SubscriptionInfo GetMonthCardInfo(long internalId)
    {
        if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }
        return null;
    }
    public SubscriptionInfo GetSubscriptionInfo(string id)
    {
        if (datas != null && datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

    /// <summary>
    /// Returns the live map rather than a copy, so any change a caller makes alters this config.
    /// The result is null after Clear.
    /// </summary>
    public Dictionary<long, SubscriptionInfo> GetAllSubscriptionInfo()
    {
        return dicByUniqueId;
    }

    /// <summary>
    /// Visits every entry and keeps the last value enumerated. Returns null when the map is empty.
    /// </summary>
    public SubscriptionInfo GetFirstInfo()
    {
        SubscriptionInfo info = null;
        var dit = dicByUniqueId.GetEnumerator();
        while (dit.MoveNext())
        {
            info = dit.Current.Value;
        }
        return info;
    }

    /// <summary>
    /// Scans every entry. When several entries share a pay_id, the last one enumerated is returned.
    /// Returns null when none match.
    /// </summary>
    public SubscriptionInfo GetByPayId(string payId)
    {
        SubscriptionInfo sinfo = null;
        var dit = dicByUniqueId.GetEnumerator();
        while (dit.MoveNext())
        {
            if (dit.Current.Value.pay_id == payId)
                sinfo = dit.Current.Value;
        }
        return sinfo;
    }
};
