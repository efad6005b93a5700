/*
 * Holds the tavern wheel group rows that BuildDB parses into a dictionary keyed by internal id.
 * Get returns null for an unknown id or before BuildDB has run, and Clear empties the dictionary
 * but keeps it.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The tavern wheel group table, keyed by internal id.
/// </summary>
public class ConfigTavernWheelGroup
{
    private Dictionary<long, TavernWheelGroupInfo> _datas;

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<TavernWheelGroupInfo>(res as Hashtable, out _datas);
    }

    public TavernWheelGroupInfo Get(long internalId)
    {
        TavernWheelGroupInfo info = null;
        if (_datas != null)
        {
            _datas.TryGetValue(internalId, out info);
        }
        return info;
    }

    public void Clear()
    {
        if (_datas != null)
        {
            _datas.Clear();
        }
    }
}
