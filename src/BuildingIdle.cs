/*
 * Loads building idle text rows and serves them by string id, by internal id, or by building type.
 * BuildDB parses the table into the two id dictionaries, then builds a third index from each row's
 * type column.
 */
using System.Collections;
using System.Collections.Generic;

public class BuildingIdleInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;

    [Config(Name = "type")]
    public string buildingtype;    

    [Config(Name = "intro_1")]
    public string intro_1;

    [Config(Name = "intro_2")]
    public string intro_2;
}
public class ConfigBuildingIdle
{
    private Dictionary<string, BuildingIdleInfo> datas;
    private Dictionary<long, BuildingIdleInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    private Dictionary<string, BuildingIdleInfo> databybuildingtype = new Dictionary<string, BuildingIdleInfo>();


    public ConfigBuildingIdle()
    {
    }

    public void BuildDB(object res)
    {
        parse.Parse<BuildingIdleInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);

        // Emptying the type index first lets BuildDB run again without repeating keys already in
        // it.
        databybuildingtype.Clear();

        foreach (var buildingidle in datas)
        {
            // Every row needs a distinct, non-null type, because Dictionary.Add throws on a
            // repeated or null key.
            databybuildingtype.Add(buildingidle.Value.buildingtype, buildingidle.Value);
        }
    }

    /// <summary>
    /// Sets the two id dictionaries to null but leaves the type index as it is.
    /// GetBuildingIdleInfoByBuildingType keeps answering until the next BuildDB.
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
    
    public BuildingIdleInfo GetBuildingIdleInfo(long internalId)
    {
        if (dicByUniqueId != null)
        {
            if (dicByUniqueId.ContainsKey(internalId))
                return dicByUniqueId[internalId];
        }
        return null;
    }

    public BuildingIdleInfo GetBuildingIdleInfo(string id)
    {
        // datas is not null-checked here, so this needs BuildDB to have run with no Clear since.
        if (datas.ContainsKey(id))
            return datas[id];
        return null;
    }

    public BuildingIdleInfo GetBuildingIdleInfoByBuildingType(string type)
    {
        if (databybuildingtype.ContainsKey(type))
            return databybuildingtype[type];
        return null;
    }
}
