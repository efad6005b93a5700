/*
 * Holds difficulty tiers keyed by string ID and by long internal id; BuildDB loads them through
 * ConfigParse. GetFallenKnightDifficultList builds a fresh list on each call from every non-null
 * tier with a non-empty ID and sorts it with SortByID. Callers may therefore change the result
 * freely, but each call repeats the work.
 */
using DB;
using System.Collections;
using System.Collections.Generic;

public class FallenKnightDifficultInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string ID;

    [Config(Name = "require_score")]
    public long RequireScore;

    [Config(Name = "difficult_rate")]
    public float DifficultRate;

    [Config(Name = "score_rate")]
    public float ScoreRate;
}

public class ConfigFallenKnightDifficult
{
    private Dictionary<string, FallenKnightDifficultInfo> datas;
    private Dictionary<long, FallenKnightDifficultInfo> dicByUniqueId;

    public ConfigFallenKnightDifficult()
    {
    }

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<FallenKnightDifficultInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    public List<FallenKnightDifficultInfo> GetFallenKnightDifficultList()
    {
        List<FallenKnightDifficultInfo> infoList = new List<FallenKnightDifficultInfo>();
        Dictionary<string, FallenKnightDifficultInfo>.ValueCollection.Enumerator ano = datas.Values.GetEnumerator();
        while (ano.MoveNext())
        {
            if (ano.Current == null)
            {
                continue;
            }
            if (!string.IsNullOrEmpty(ano.Current.ID))
            {
                infoList.Add(ano.Current);
            }
        }
        infoList.Sort(SortByID);
        return infoList;
    }

    public int SortByID(FallenKnightDifficultInfo a, FallenKnightDifficultInfo b)
    {
        // Both keys start at 0, so an ID that UpdateData does not set compares as 0. The
        // comparison is on longs rather than strings, so "9" sorts before "10" when both convert.
        long aId = 0;
        long bId = 0;
        DatabaseTools.UpdateData(a.ID, ref aId);
        DatabaseTools.UpdateData(b.ID, ref bId);

        return aId.CompareTo(bId);
    }

}
