/*
 * Loads summon entry rows keyed by the "id" text, keeps the rows with a non-empty id in a list
 * ordered by numeric id, and looks rows up by id text or internal id. BuildDB must run before any
 * getter.
 */
using System.Collections.Generic;
using DB;

public class ConfigParliamentHeroSummon
{
    private Dictionary<string, ParliamentHeroSummonInfo> _datas;
    private Dictionary<long, ParliamentHeroSummonInfo> _dicByUniqueId;
    private List<ParliamentHeroSummonInfo> _parliamentHeroSummonInfoList = new List<ParliamentHeroSummonInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();

        parse.Parse<ParliamentHeroSummonInfo, string>(res as System.Collections.Hashtable, "id", out _datas, out _dicByUniqueId);
        foreach (var data in _datas.Values)
        {
            if (data == null)
                continue;

            if (!string.IsNullOrEmpty(data.id))
                _parliamentHeroSummonInfoList.Add(data);
        }

        // The comparison uses long values derived from the id text by DatabaseTools.UpdateData,
        // each starting at 0.
        _parliamentHeroSummonInfoList.Sort(
            (a, b) =>
            {
                long id1 = 0;
                long id2 = 0;

                DatabaseTools.UpdateData(a.id, ref id1);
                DatabaseTools.UpdateData(b.id, ref id2);

                return id1.CompareTo(id2);
            });

    }

    public List<ParliamentHeroSummonInfo> GetParliamentHeroSummonInfoList()
    {
        return _parliamentHeroSummonInfoList;
    }

    public ParliamentHeroSummonInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
        {
            return _dicByUniqueId[interalId];
        }

        return null;
    }
    /// <summary>
    /// Returns null when the id text is absent.
    /// </summary>
    public ParliamentHeroSummonInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }

        return null;
    }
}
