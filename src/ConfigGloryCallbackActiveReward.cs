/*
 * Holds reward tiers loaded by ConfigParse.Parse, which, given the member name "ID", supplies a
 * text-keyed dictionary and an internal-id-keyed dictionary. The dictionaries are assigned only in
 * BuildDB, so BuildDB must succeed before any lookup or GetTotalData call. GetTotalData returns
 * the tiers ordered by ActiveScore.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigGloryCallbackActiveReward
{
    private Dictionary<string, GloryCallbackActiveRewardInfo> _datas;
    private Dictionary<long, GloryCallbackActiveRewardInfo> _internalId2StatiDatas;
    private ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
        var resTable = res as Hashtable;
        if (resTable == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", GetType());
            return;
        }

        parse.Parse<GloryCallbackActiveRewardInfo, string>(resTable, "ID", out _datas, out _internalId2StatiDatas);

    }

    /// <summary>
    /// Copies the values into a new list on each call, so callers can change the list without
    /// touching the table. The list is sorted ascending by ActiveScore, and List.Sort leaves tiers
    /// with equal scores in no fixed order.
    /// </summary>
    public List<GloryCallbackActiveRewardInfo> GetTotalData()
    {
        var temp = new List<GloryCallbackActiveRewardInfo>();
        var e = _datas.Values.GetEnumerator();
        while(e.MoveNext())
        {
            temp.Add(e.Current);
        }
        temp.Sort(CompareItem);
        return temp;
    }

    private int CompareItem(GloryCallbackActiveRewardInfo a, GloryCallbackActiveRewardInfo b)
    {
        return a.ActiveScore.CompareTo(b.ActiveScore);
    }

    public GloryCallbackActiveRewardInfo GetData(long internalId)
    {
        if (_internalId2StatiDatas.ContainsKey(internalId))
        {
            return _internalId2StatiDatas[internalId];
        }
        return null;
    }

    public GloryCallbackActiveRewardInfo GetData(string id)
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
