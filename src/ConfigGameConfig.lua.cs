/*
 * Loads a config table from a Hashtable resource, where "headers" lists the column names and each
 * other key is a numeric internal id mapped to an ArrayList row. It builds one GameConfigInfo per
 * row and indexes it both by internal id and by its text id. BuildDB must run before any lookup.
 * Add keeps the first row seen for each internal id and registers every kept row with
 * ConfigManager.inst. The typed getters resolve a text id through GetData(string) and fall back to
 * the caller's default when the id is absent.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigGameConfig
{
    /// <summary>
    /// Set to true only when BuildDB gets past both input checks; the early returns leave it
    /// unchanged.
    /// </summary>
    public bool Builded;
    public Dictionary<long, GameConfigInfo> datas;
    private Dictionary<string, long> dicByUniqueId;

    public ConfigGameConfig()
    {
        datas = new Dictionary<long, GameConfigInfo>();
        dicByUniqueId = new Dictionary<string, long>();
    }

    public void BuildDB(object res)
    {
        Hashtable resTable = res as Hashtable;
        if (resTable == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", GetType());
            return;
        }

        ArrayList headers = resTable["headers"] as ArrayList;
        if (headers == null)
        {
            D.error("The Config({0}) load error ; headers is not a hashtable or not exsit", GetType());
            return;
        }

        int indexID = ConfigManager.GetIndex(headers, "id");
        int indexValue = ConfigManager.GetIndex(headers, "value");

        // Removes the header entry from the caller's own table, so the loop below visits only row
        // keys.
        resTable.Remove("headers");

        foreach (var key in resTable.Keys)
        {
            long internalId;
            // A key that does not parse as a long is skipped without logging.
            if (!long.TryParse(key.ToString(), out internalId))
            {
                continue; 
            }
            ArrayList valueArr = resTable[key] as ArrayList;

            // An entry whose value is not an ArrayList produces no row.
            if (valueArr != null)
                Add(new GameConfigInfo(internalId, ConfigManager.GetString(valueArr, indexID), ConfigManager.GetString(valueArr, indexValue)));
        }

        Builded = true;
    }

    public Dictionary<long, GameConfigInfo>.ValueCollection Values
    {
        get { return datas.Values; }
    }

    private void Add(GameConfigInfo data)
    {
        // When two rows share an internal id, the one enumerated first is kept; the later one is
        // not added here or in ConfigManager.
        if (datas.ContainsKey(data.InternalID)) return;

        datas.Add(data.InternalID, data);
        // When two rows share a text id, text lookups resolve to the first one added, which
        // depends on Hashtable enumeration order.
        if (!dicByUniqueId.ContainsKey(data.ID))
        {
            dicByUniqueId.Add(data.ID, data.InternalID);
        }
        ConfigManager.inst.AddData(data.InternalID, data);
    }

    /// <summary>
    /// Clears datas and the text id index, so text lookups after Clear return the default.
    /// </summary>
    public void Clear()
    {
        if (datas != null)
        {
            datas.Clear();
        }
        dicByUniqueId.Clear();
    }

    /// <summary>
    /// Returns null when the internal id was never added or the table was cleared.
    /// </summary>
    public GameConfigInfo GetData(long internalId)
    {
        if (datas.ContainsKey(internalId))
            return datas[internalId];
        return null;
    }
    public GameConfigInfo GetData(string uniqueId)
    {
        if (!dicByUniqueId.ContainsKey(uniqueId))
        {
            return null;
        }
        // Resolves in two steps, text id to internal id and then internal id to the row; Add fills
        // both indexes together, so the second step finds the row.
        return datas[dicByUniqueId[uniqueId]];
    }

    /// <summary>
    /// The int, long and string getters below follow the same pattern: null from GetData(string)
    /// yields defaultValue, otherwise the matching converted field of GameConfigInfo is returned.
    /// </summary>
    public double GetDoubleValue(string uniqueId, double defaultValue = 0)
    {
        var configInfo = GetData(uniqueId);
        if (configInfo != null)
        {
            return configInfo.Value;
        }
        return defaultValue;
    }

    public int GetIntValue(string uniqueId, int defaultValue = 0)
    {
        var configInfo = GetData(uniqueId);
        if (configInfo != null)
        {
            return configInfo.ValueInt;
        }
        return defaultValue;
    }

    public long GetLongValue(string uniqueId, long defaultValue = 0)
    {
        var configInfo = GetData(uniqueId);
        if (configInfo != null)
        {
            return configInfo.ValueLong;
        }
        return defaultValue;
    }

    public string GetStringValue(string uniqueId, string defaultValue = "")
    {
        var configInfo = GetData(uniqueId);
        if (configInfo != null)
        {
            return configInfo.ValueString;
        }
        return defaultValue;
    }
}
