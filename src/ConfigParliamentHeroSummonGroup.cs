/*
 * Loads summon group rows keyed by the "id" text, keeps the rows with a non-empty id in a list
 * ordered by numeric id, and looks rows up by id text or internal id. Unlike the other hero
 * tables, the internal-id dictionary here is keyed by int, so Get takes an int. BuildDB must run
 * first.
 */
using System.Collections.Generic;
using DB;

public class ConfigParliamentHeroSummonGroup
{
    private Dictionary<string, ParliamentHeroSummonGroupInfo> _datas;
    private Dictionary<int, ParliamentHeroSummonGroupInfo> _dicByUniqueId;
    private List<ParliamentHeroSummonGroupInfo> _parliamentHeroSummonGroupInfoList = new List<ParliamentHeroSummonGroupInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();

        parse.Parse<ParliamentHeroSummonGroupInfo, string>(res as System.Collections.Hashtable, "id", out _datas, out _dicByUniqueId);
        foreach (var data in _datas.Values)
        {
            if (data == null)
                continue;

            if (!string.IsNullOrEmpty(data.id))
                _parliamentHeroSummonGroupInfoList.Add(data);
        }

        // The comparison uses long values derived from the id text by DatabaseTools.UpdateData,
        // each starting at 0.
        _parliamentHeroSummonGroupInfoList.Sort(
            (a, b) =>
            {
                long id1 = 0;
                long id2 = 0;

                DatabaseTools.UpdateData(a.id, ref id1);
                DatabaseTools.UpdateData(b.id, ref id2);

                return id1.CompareTo(id2);
            });

    }

    public List<ParliamentHeroSummonGroupInfo> GetParliamentHeroSummonGroupInfoList()
    {
        return _parliamentHeroSummonGroupInfoList;
    }

    /// <summary>
    /// The parameter is an int to match the int-keyed dictionary; returns null when absent.
    /// </summary>
    public ParliamentHeroSummonGroupInfo Get(int interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
        {
            return _dicByUniqueId[interalId];
        }

        return null;
    }
    public ParliamentHeroSummonGroupInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }

        return null;
    }
}
