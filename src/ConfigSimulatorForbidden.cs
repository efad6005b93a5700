/*
 * Parses a table of id/value string pairs into a string-keyed map and a long-keyed map. Get looks
 * up entries by string id and returns null when BuildDB has not filled the map or the id is
 * missing. Clear empties both maps but keeps the map objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SimulatorForbiddenInfo
{
    public long internalId;
    [ConfigAttribute(Name = "id")]
    public string ID;
    [ConfigAttribute(Name = "value")]
    public string value;

}

public class ConfigSimulatorForbidden
{
    Dictionary<string, SimulatorForbiddenInfo> _stringIdData;
    Dictionary<long, SimulatorForbiddenInfo> _intIdData;

    public ConfigSimulatorForbidden()
    {
    }

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        Hashtable hashtable = res as Hashtable;
        // A non-Hashtable input logs an error and returns, leaving any earlier maps untouched.
        if (hashtable == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", this.GetType());
            return;
        }

        parse.Parse<SimulatorForbiddenInfo, string>(hashtable, "ID", out _stringIdData, out _intIdData);
    }

    public SimulatorForbiddenInfo Get(string key)
    {
        SimulatorForbiddenInfo info = null;
        // This null check lets Get be called before BuildDB, in which case it returns null.
        if (_stringIdData != null)
        {
            _stringIdData.TryGetValue(key, out info);
        }
        return info;
    }

    /// <summary>
    /// The maps stay allocated after Clear, so Get keeps working and returns null until BuildDB
    /// fills them again.
    /// </summary>
    public void Clear()
    {
        if (_stringIdData != null)
        {
            _stringIdData.Clear();
        }

        if (_intIdData != null)
        {
            _intIdData.Clear();
        }
    }
}
