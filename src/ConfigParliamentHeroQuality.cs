/*
 * Loads hero quality rows keyed by the "id" text, keeps the rows with a non-empty id sorted by
 * numeric id, and serves lookups by id text or internal id. BuildDB must run first. Hero code
 * looks qualities up by the quality number as text, for example quality 3 as "3".
 */
using System.Collections.Generic;
using DB;

public class ConfigParliamentHeroQuality
{
    private Dictionary<string, ParliamentHeroQualityInfo> _datas;
    private Dictionary<long, ParliamentHeroQualityInfo> _dicByUniqueId;
    private List<ParliamentHeroQualityInfo> _parliamentHeroQualityInfoList = new List<ParliamentHeroQualityInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();

        parse.Parse<ParliamentHeroQualityInfo, string>(res as System.Collections.Hashtable, "id", out _datas, out _dicByUniqueId);
        foreach (var data in _datas.Values)
        {
            if (data == null)
                continue;

            if (!string.IsNullOrEmpty(data.id))
                _parliamentHeroQualityInfoList.Add(data);
        }

        // The comparison uses long values derived from the id text by DatabaseTools.UpdateData,
        // each starting at 0.
        _parliamentHeroQualityInfoList.Sort(
            (a, b) =>
            {
                long id1 = 0;
                long id2 = 0;

                DatabaseTools.UpdateData(a.id, ref id1);
                DatabaseTools.UpdateData(b.id, ref id2);

                return id1.CompareTo(id2);
            });

    }

    public List<ParliamentHeroQualityInfo> GetParliamentHeroQualityInfoList()
    {
        return _parliamentHeroQualityInfoList;
    }

    public ParliamentHeroQualityInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
        {
            return _dicByUniqueId[interalId];
        }

        return null;
    }
    /// <summary>
    /// Returns null for an unknown id, which callers treat as a missing quality row.
    /// </summary>
    public ParliamentHeroQualityInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }

        return null;
    }
}
