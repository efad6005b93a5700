/*
 * Loads hero card rows keyed by the "id" text and keeps the rows with a non-empty id in a list
 * sorted by numeric id. Rows can be found by id text, by the internal-id dictionary, or by
 * hero_card item id. BuildDB must run first, because the dictionaries are null until Parse assigns
 * them.
 */
using System.Collections.Generic;
using DB;

public class ConfigParliamentHeroCard
{
    private Dictionary<string, ParliamentHeroCardInfo> _datas;
    private Dictionary<long, ParliamentHeroCardInfo> _dicByUniqueId;
    private List<ParliamentHeroCardInfo> _parliamentHeroCardInfoList = new List<ParliamentHeroCardInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();

        parse.Parse<ParliamentHeroCardInfo, string>(res as System.Collections.Hashtable, "id", out _datas, out _dicByUniqueId);
        foreach (var data in _datas.Values)
        {
            if (data == null)
                continue;

            if (!string.IsNullOrEmpty(data.id))
                _parliamentHeroCardInfoList.Add(data);
        }

        // Ids are compared as long values that DatabaseTools.UpdateData produces from the id text,
        // each starting from 0, rather than as strings.
        _parliamentHeroCardInfoList.Sort(
            (a, b) =>
            {
                long id1 = 0;
                long id2 = 0;

                DatabaseTools.UpdateData(a.id, ref id1);
                DatabaseTools.UpdateData(b.id, ref id2);

                return id1.CompareTo(id2);
            });

    }

    /// <summary>
    /// Collects every row whose heroCard matches and returns it only when exactly one matches; no
    /// match or several matches both give null.
    /// </summary>
    public ParliamentHeroCardInfo GetParliamentHeroCardInfoByItemId(long itemId)
    {
        List<ParliamentHeroCardInfo> lst = new List<ParliamentHeroCardInfo>();

        foreach (var data in _datas.Values)
        {
            if (data == null)
                continue;


            if (data.heroCard == itemId)
                lst.Add(data);
        }

        if (lst.Count == 1)
            return lst[0];

        return null;
    }

    public List<ParliamentHeroCardInfo> GetParliamentHeroCardInfoList()
    {
        return _parliamentHeroCardInfoList;
    }

    /// <summary>
    /// Returns null when the internal id is absent.
    /// </summary>
    public ParliamentHeroCardInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
        {
            return _dicByUniqueId[interalId];
        }

        return null;
    }
    public ParliamentHeroCardInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }

        return null;
    }
}
