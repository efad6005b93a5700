/*
 * Loads hero star rows keyed by the "id" text, keeps the rows with a non-empty id in a list
 * ordered by numeric id, and serves lookups by id text or internal id. BuildDB must run before any
 * getter.
 */
using System.Collections.Generic;
using DB;

public class ConfigParliamentHeroStar
{
    private Dictionary<string, ParliamentHeroStarInfo> _datas;
    private Dictionary<long, ParliamentHeroStarInfo> _dicByUniqueId;
    private List<ParliamentHeroStarInfo> _parliamentHeroStarInfoList = new List<ParliamentHeroStarInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();

        parse.Parse<ParliamentHeroStarInfo, string>(res as System.Collections.Hashtable, "id", out _datas, out _dicByUniqueId);
        foreach (var data in _datas.Values)
        {
            if (data == null)
                continue;

            if (!string.IsNullOrEmpty(data.id))
                _parliamentHeroStarInfoList.Add(data);
        }

        // The comparison uses long values derived from the id text by DatabaseTools.UpdateData
        // rather than string order.
        _parliamentHeroStarInfoList.Sort(
            (a, b) =>
            {
                long id1 = 0;
                long id2 = 0;

                DatabaseTools.UpdateData(a.id, ref id1);
                DatabaseTools.UpdateData(b.id, ref id2);

                return id1.CompareTo(id2);
            });

    }

    public List<ParliamentHeroStarInfo> GetParliamentHeroStarInfoList()
    {
        return _parliamentHeroStarInfoList;
    }

    /// <summary>
    /// Returns null when the internal id is absent.
    /// </summary>
    public ParliamentHeroStarInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
        {
            return _dicByUniqueId[interalId];
        }

        return null;
    }
    public ParliamentHeroStarInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }

        return null;
    }
}
