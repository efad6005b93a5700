/*
 * Defines help entries with a text id, title and description, and a store that ConfigParse fills
 * in BuildDB with one dictionary keyed by text id and one keyed by internal id. Lookups return
 * null for unknown keys, but they require BuildDB to have assigned the dictionaries.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Row type; ConfigAttribute names tie each field to the column "id", "title" or "description".
/// </summary>
public class HelpInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string ID;

    [ConfigAttribute(Name = "title")]
    public string title;

    [ConfigAttribute(Name = "description")]
    public string description;
}
/// <summary>
/// Despite its name, dicByUniqueId maps internal ids to entries, and datas maps text ids.
/// </summary>
public class ConfigHelp
{
    //id维护 
    private Dictionary<string, HelpInfo> datas;

    //唯一internalId维护
    private Dictionary<long, HelpInfo> dicByUniqueId;

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        // Parse receives the member name "ID", which supplies the key for datas.
        parse.Parse<HelpInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    public void Clear()
    {
        if (datas != null)
        {
            datas.Clear();
        }
        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
        }
    }

    public HelpInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

    public HelpInfo GetData(long internalId)
    {
        if (dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }

        return null;
    }
}
