/*
 * Loads main entries keyed by string ID and by long internal id, and keeps them in one list sorted
 * by ID. BuildDB fills both dictionaries via ConfigParse and gathers each non-null entry with a
 * non-empty ID into mainInfoList. It then orders the list with SortByID, which converts each ID to
 * a long through DatabaseTools.UpdateData. The list is built once and only appended to, and
 * GetFallenKnightMainList hands out that same list.
 */
using DB;
using System.Collections;
using System.Collections.Generic;

public class FallenKnightMainInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string ID;

    [Config(Name = "type")]
    public int Type;

    [Config(Name = "name")]
    public string Name;

    [Config(Name = "image")]
    public string Image;

    [Config(Name = "level")]
    public int Level;

    [Config(Name = "invade_time")]
    public long InvadeTime;

    [Config(Name = "troop_count")]
    public int TroopCount;

    [Config(Name = "lord_count")]
    public int LordCount;

    [Config(Name = "score")]
    public long Score;

    [Config(Name = "speed_rate")]
    public float SpeedRate;

    [Config(Name = "win_kill_rate")]
    public float WinKillRate;

    /// <summary>
    /// The attribute flags this member for custom parsing into a UnitGroup, rather than reading it
    /// as a plain column value.
    /// </summary>
    [Config(Name = "Units", CustomParse = true, CustomType = typeof(UnitGroup))]
    public UnitGroup Units;

    [Config(Name = "max_round")]
    public int MaxRound;

    [Config(Name = "npc_id")]
    public string NpcId;

}

public class ConfigFallenKnightMain
{
    private Dictionary<string, FallenKnightMainInfo> datas;
    private Dictionary<long, FallenKnightMainInfo> dicByUniqueId;

    private List<FallenKnightMainInfo> mainInfoList = new List<FallenKnightMainInfo>();

    public ConfigFallenKnightMain()
    {
    }

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<FallenKnightMainInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);

        Dictionary<string, FallenKnightMainInfo>.ValueCollection.Enumerator ano = datas.Values.GetEnumerator();
        while (ano.MoveNext())
        {
            if (ano.Current == null)
            {
                continue;
            }
            if (!string.IsNullOrEmpty(ano.Current.ID))
            {
                mainInfoList.Add(ano.Current);
            }
        }
        mainInfoList.Sort(SortByID);
    }

    public List<FallenKnightMainInfo> GetFallenKnightMainList()
    {
        return mainInfoList;
    }

    public int SortByID(FallenKnightMainInfo a, FallenKnightMainInfo b)
    {
        // Both values start at 0 and the comparison is on the long values, so IDs order
        // numerically wherever UpdateData converts them.
        long aId = 0;
        long bId = 0;
        DatabaseTools.UpdateData(a.ID, ref aId);
        DatabaseTools.UpdateData(b.ID, ref bId);

        return aId.CompareTo(bId);
    }

}
