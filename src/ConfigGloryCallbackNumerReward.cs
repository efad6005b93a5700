/*
 * Holds reward tiers loaded by ConfigParse.Parse, which, given the member name "ID", supplies a
 * text-keyed dictionary and an internal-id-keyed dictionary. Both are assigned only in BuildDB, so
 * BuildDB must succeed before any lookup. GetTotalData returns the tiers ordered by Number.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigGloryCallbackNumerReward
{
    private Dictionary<string, GloryCallbackNumerRewardInfo> _datas;
    private Dictionary<long, GloryCallbackNumerRewardInfo> _internalId2StatiDatas;
    private ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
        var resTable = res as Hashtable;
        if (resTable == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", GetType());
            return;
        }

        parse.Parse<GloryCallbackNumerRewardInfo, string>(resTable, "ID", out _datas, out _internalId2StatiDatas);

    }
    /// <summary>
    /// Builds a new list on each call and sorts it ascending by Number, for example 1, 5, 10. The
    /// sort is not stable, so tiers with equal Number have no fixed order.
    /// </summary>
    public List<GloryCallbackNumerRewardInfo> GetTotalData()
    {
        var temp = new List<GloryCallbackNumerRewardInfo>();
        var e = _datas.Values.GetEnumerator();
        while(e.MoveNext())
        {
            temp.Add(e.Current);
        }
        temp.Sort(OnCompareItem);
        return temp;
    }

    private int OnCompareItem(GloryCallbackNumerRewardInfo a, GloryCallbackNumerRewardInfo b)
    {
        return a.Number.CompareTo(b.Number);
    }

    /// <summary>
    /// Returns null for an unknown internal id instead of throwing.
    /// </summary>
    public GloryCallbackNumerRewardInfo GetData(long internalId)
    {
        if (_internalId2StatiDatas.ContainsKey(internalId))
        {
            return _internalId2StatiDatas[internalId];
        }
        return null;
    }

    public GloryCallbackNumerRewardInfo GetData(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }
        return null;
    }

    /// <summary>
    /// Empties both dictionaries but keeps the instances.
    /// </summary>
    public void Clear()
    {
        if (_datas != null)
        {
            _datas.Clear();
        }

        if (_internalId2StatiDatas != null)
        {
            _internalId2StatiDatas.Clear();
        }
    }
}
