/*
 * Loads item composition recipes. BuildDB first registers ParseDict as a custom parser, then
 * ConfigParse fills two lookups, one by string id and one by internal id. CanCompose scans all
 * recipes for one that uses a given item as a material. Clear nulls both lookups, so BuildDB must
 * run again before the string lookup or CanCompose is used.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigItemCompose
{

    private Dictionary<string, ItemComposeInfo> datas;

    private Dictionary<long, ItemComposeInfo> dicByUniqueId;

    private ConfigParse parse = new ConfigParse();

    /// <summary>
    /// Turns a Hashtable of item id to count into a Dictionary&lt;long, int&gt;; for example,
    /// {"1001": "3"} gives {1001: 3}. Entries whose key is not a long or whose value is not an int
    /// are skipped, and non-Hashtable input yields an empty dictionary.
    /// </summary>
    public object ParseDict(object rs)
    {
        Hashtable ht = rs as Hashtable;
        Dictionary<long, int> internalIds = new Dictionary<long, int>();
        if (ht == null) return internalIds;

        foreach (var key in ht.Keys)
        {
            string str = key.ToString();
            long id;
            if (System.Int64.TryParse(str, out id))
            {
                str = ht[key].ToString();
                int count;
                if (System.Int32.TryParse(str, out count))
                {
                    internalIds.Add(id, count);
                }
            }
        }
        return internalIds;
    }

    public void BuildDB(object res)
    {
        // Registered before Parse so that the "ParseComposeItems" key named on
        // ItemComposeInfo.ComposeItems is available when that column is read.
        parse.AddParseFunc("ParseComposeItems", ParseDict);
        parse.Parse<ItemComposeInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);
    }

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

    public ItemComposeInfo GetItemComposeInfo(long internalId)
    {
        if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }
        return null;
    }

    public ItemComposeInfo GetItemComposeInfo(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

    /// <summary>
    /// Returns the internalId of the first recipe found whose ComposeItems has item_id as a key, or
    /// -1 when none does; if several match, dictionary order decides which one wins.
    /// </summary>
    internal long CanCompose(long item_id)
    {
        foreach (var data in datas.Values)
        {
            foreach (var key in data.ComposeItems.Keys)
            {
                if (item_id == key)
                {
                    return data.internalId;
                }
            }
        }
        return -1;
    }
}
