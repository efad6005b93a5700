/*
 * Loads a table of shared idle text entries into dictionaries keyed by string id and by internal
 * id, answers lookups and a row count, and drops both dictionaries on Clear.
 */
using System.Collections;
using System.Collections.Generic;

public class BuildingIdleCommonInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;

    [Config(Name = "content")]
    public string content;
}

public class ConfigBuildingIdleCommon
{
    private Dictionary<string, BuildingIdleCommonInfo> datas;
    private Dictionary<long, BuildingIdleCommonInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    public ConfigBuildingIdleCommon()
    {
    }

    public void BuildDB(object res)
    {
        parse.Parse<BuildingIdleCommonInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);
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

    public BuildingIdleCommonInfo GetBuildingIdleCommonInfo(long internalId)
    {
        if (dicByUniqueId != null)
        {
            if (dicByUniqueId.ContainsKey(internalId))
                return dicByUniqueId[internalId];
        }
        return null;
    }

    public BuildingIdleCommonInfo GetBuildingIdleCommonInfo(string id)
    {
        // Unlike the long overload, this reads datas unchecked, so it is valid only between
        // BuildDB and Clear.
        if (datas.ContainsKey(id))
            return datas[id];
        return null;
    }

    public int GetBuildingIdleCommonCount()
    {
        // Counts loaded rows. It needs datas to be loaded for the same reason.
        return datas.Count;
    }
}
