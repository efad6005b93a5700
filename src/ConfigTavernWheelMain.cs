/*
 * Holds the tavern wheel main rows that BuildDB parses into a dictionary keyed by internal id. Get
 * returns null for an unknown id or before BuildDB has run, and Clear empties the dictionary but
 * keeps it.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The tavern wheel main table, keyed by internal id.
/// </summary>
public class ConfigTavernWheelMain
{
    private Dictionary<long, TavernWheelMainInfo> _datas;

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<TavernWheelMainInfo>(res as Hashtable, out _datas);
    }

    public TavernWheelMainInfo Get(long internalId)
    {
        TavernWheelMainInfo info = null;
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
