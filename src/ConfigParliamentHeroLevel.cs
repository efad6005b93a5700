/*
 * Loads hero level rows keyed by the "level" column text rather than "id", and keeps the rows with
 * non-empty level text sorted by their integer Level. Lookups go by internal id or by level, and a
 * numeric level is converted to text before lookup. BuildDB must run first.
 */
using System.Collections.Generic;
using DB;

public class ConfigParliamentHeroLevel
{
    private Dictionary<string, ParliamentHeroLevelInfo> _datas;
    private Dictionary<long, ParliamentHeroLevelInfo> _dicByUniqueId;
    private List<ParliamentHeroLevelInfo> _parliamentHeroLevelInfoList = new List<ParliamentHeroLevelInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();

        parse.Parse<ParliamentHeroLevelInfo, string>(res as System.Collections.Hashtable, "level", out _datas, out _dicByUniqueId);
        foreach (var data in _datas.Values)
        {
            if (data == null)
                continue;

            if (!string.IsNullOrEmpty(data.level))
                _parliamentHeroLevelInfoList.Add(data);
        }

        // Sorting by the converted Level puts, for example, level "10" after "9".
        _parliamentHeroLevelInfoList.Sort((a, b) => { return a.Level.CompareTo(b.Level); });

    }

    public List<ParliamentHeroLevelInfo> GetParliamentHeroLevelInfoList()
    {
        return _parliamentHeroLevelInfoList;
    }

    public ParliamentHeroLevelInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
        {
            return _dicByUniqueId[interalId];
        }

        return null;
    }
    /// <summary>
    /// Matches only the exact key text.
    /// </summary>
    public ParliamentHeroLevelInfo GetByLevel(string level)
    {
        if (_datas.ContainsKey(level))
        {
            return _datas[level];
        }

        return null;
    }
    public ParliamentHeroLevelInfo GetByLevel(long level)
    {
        // A number becomes its plain decimal text, so 5 looks up "5"; a table key such as "05"
        // would not match.
        return GetByLevel(level.ToString());
    }
}
