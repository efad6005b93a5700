/*
 * Holds treasure map rows (quality, drop id, dig time) that ConfigParse fills into two
 * dictionaries, one by "id" string and one by internal id. Both Get overloads use TryGetValue and
 * return null for an unknown key. Clear only drops the dictionary references, so BuildDB must run
 * again before any Get.
 */
using System.Collections;
using System.Collections.Generic;

public class TreasureMapInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;
    [Config(Name = "quality")]
    public int quality;
    [Config(Name = "drop_id")]
    public long drop_id;
    [Config(Name = "dig_time")]
    public int dig_time;
}

public class ConfigTreasureMap
{
    private Dictionary<string, TreasureMapInfo> _dataById;
    private Dictionary<long, TreasureMapInfo> _dataByInternalId;

    public ConfigTreasureMap()
    {
    }

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<TreasureMapInfo, string>(res as Hashtable, "id", out _dataById, out _dataByInternalId);
    }

    public TreasureMapInfo Get(long interalId)
    {
        TreasureMapInfo info = null;
        _dataByInternalId.TryGetValue(interalId, out info);
        return info;
    }

    public TreasureMapInfo Get(string id)
    {
        TreasureMapInfo info = null;
        _dataById.TryGetValue(id, out info);
        return info;
    }

    public void Clear()
    {
        _dataById = null;
        _dataByInternalId = null;
    }
}
