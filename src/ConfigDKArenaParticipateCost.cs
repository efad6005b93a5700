/*
 * Loads the arena participation cost table, where each row ties a participation count (Times) to a
 * gold cost. BuildDB parses the table into a public string-keyed dictionary and an internal-id
 * dictionary. GetByTime and GetFreeTime scan the values one by one. Clear sets both dictionaries
 * to null, after which only GetItem(long) still works, because the other members read the
 * dictionaries unchecked.
 */
using System.Collections;
using System.Collections.Generic;

public class DKArenaParticipateCost
{
    public long internalId;

    [Config(Name = "id")]
    public string ID;

    [Config(Name = "times")]
    public int Times;

    [Config(Name = "cost_gold")]
    public int Cost;
}

public class ConfigDKArenaParticipateCost
{
    public Dictionary<string, DKArenaParticipateCost> datas;
    private Dictionary<long, DKArenaParticipateCost> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    public ConfigDKArenaParticipateCost()
    {
    }

    public void BuildDB(object res)
    {
        // The key column is given as "ID", matching this class's field name.
        parse.Parse<DKArenaParticipateCost, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    /// <summary>
    /// 所有配置数量
    /// </summary>
    public int GetTotalTimes()
    {
        // This is the number of rows, not the largest Times value.
        return datas.Count;
    }

    /// <summary>
    /// 当前的报名花费
    /// </summary>
    public DKArenaParticipateCost GetByTime(long time)
    {
        // Returns the first row whose Times equals time. When rows share a Times value, which one
        // wins depends on dictionary order. Null when none matches.
        Dictionary<string, DKArenaParticipateCost>.ValueCollection.Enumerator iter = datas.Values.GetEnumerator();
        while (iter.MoveNext())
        {
            if (iter.Current.Times == time)
            {
                return iter.Current;
            }
        }

        return null;
    }

    public int GetFreeTime()
    {
        // Largest Times among rows with Cost 0. For example, rows (Times 1, Cost 0), (2, 0) and
        // (3, 50) give 2. Returns int.MinValue when no row is free.
        int result = int.MinValue;
        Dictionary<string, DKArenaParticipateCost>.ValueCollection.Enumerator iter = datas.Values.GetEnumerator();
        while (iter.MoveNext())
        {
            if (iter.Current.Cost == 0)
            {
                result = iter.Current.Times > result ? iter.Current.Times : result;
            }
        }

        return result;
    }

    /// <summary>
    /// 清空数据
    /// </summary>
    public void Clear()
    {
        if (datas != null)
        {
            datas.Clear();
            datas = null;
        }

        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
    }

    /// <summary>
    /// 是否包含该内部id
    /// </summary>
    public bool Contains(long internalId)
    {
        // Not null-checked, so it is valid only between BuildDB and Clear.
        return dicByUniqueId.ContainsKey(internalId);
    }

    /// <summary>
    /// 是否包含该id
    /// </summary>
    public bool Contains(string id)
    {
        // Reads datas unchecked, so BuildDB must have run with no Clear since.
        return datas.ContainsKey(id);
    }

    /// <summary>
    /// 根据内部id得到 信息
    /// </summary>
    public DKArenaParticipateCost GetItem(long internalId)
    {
        if (dicByUniqueId != null)
        {
            if (dicByUniqueId.ContainsKey(internalId))
                return dicByUniqueId[internalId];
        }

        return null;
    }

    public DKArenaParticipateCost GetItem(string id)
    {
        // Reads datas unchecked, unlike the long overload.
        if (datas.ContainsKey(id))
            return datas[id];

        return null;
    }
}
