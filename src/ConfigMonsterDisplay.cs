/*
 * Builds per-monster display transforms from a config table. BuildDB parses rows into
 * MonsterDisplayInfo keyed by internal id. For the first row it meets of each monster type, it
 * turns the comma-separated offset, scaling and rotation text into a Vector3, a Vector3 and a
 * Quaternion, and indexes that row by type. GetData looks rows up by internal id and GetDataByType
 * by monster type.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One display row: each *OrgValue string holds raw "x,y,z" text, and the matching Vector3 or
/// Quaternion field holds the converted value.
/// </summary>
public class MonsterDisplayInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;
    [Config(Name = "monster_type")]
    public string monsterType;
    [Config(Name = "offset")]
    public string offsetOrgValue;
    public Vector3 offsetValue;
    [Config(Name = "scaling")]
    public string scalingOrgValue;
    public Vector3 scalingValue;
    [Config(Name = "rotation")]
    public string rotationOrgValue;
    public Quaternion rotationValue;

}

public class ConfigMonsterDisplay
{
    public Dictionary<long, MonsterDisplayInfo> _datas;
    /// <summary>
    /// One row per monster type; only rows stored here get their converted transform fields filled.
    /// </summary>
    public Dictionary<string , MonsterDisplayInfo> _type2info = new Dictionary<string, MonsterDisplayInfo>();


    public void BuildDB(object res)
    {
        // Logs the whole raw table as JSON before parsing.
        Debug.Log("res" + Utils.Object2Json(res));
        ConfigParse parse = new ConfigParse();
        parse.Clear();
        parse.Parse<MonsterDisplayInfo, long>(res as Hashtable, "internalId", out _datas);
        var etor = _datas.Values.GetEnumerator();
        while (etor.MoveNext())
        {
            // A row whose type is already indexed is skipped entirely, so it keeps default
            // transform values and can only be reached through GetData. Which row counts as first
            // follows the dictionary's enumeration order.
            if (!_type2info.ContainsKey(etor.Current.monsterType))
            {
                var items = etor.Current.offsetOrgValue.Split(',');
                // Exactly three comma-separated parts are converted component by component, each
                // starting at zero. Any other count, such as "1,2" or an empty string (which
                // splits into one part), gives Vector3.zero.
                if (items.Length == 3)
                {
                    float _x = 0;
                    float _y = 0;
                    float _z = 0;
                    DB.DatabaseTools.UpdateData(items[0], ref _x);
                    DB.DatabaseTools.UpdateData(items[1], ref _y);
                    DB.DatabaseTools.UpdateData(items[2], ref _z);
                    etor.Current.offsetValue.x = _x;
                    etor.Current.offsetValue.y = _y;
                    etor.Current.offsetValue.z = _z;
                }
                else
                {
                    etor.Current.offsetValue = Vector3.zero;
                }


                items = etor.Current.scalingOrgValue.Split(',');
                if (items.Length == 3)
                {
                    float _x = 0;
                    float _y = 0;
                    float _z = 0;
                    DB.DatabaseTools.UpdateData(items[0], ref _x);
                    DB.DatabaseTools.UpdateData(items[1], ref _y);
                    DB.DatabaseTools.UpdateData(items[2], ref _z);
                    etor.Current.scalingValue.x = _x;
                    etor.Current.scalingValue.y = _y;
                    etor.Current.scalingValue.z = _z;
                }
                else
                {
                    // Scaling falls back to Vector3.one rather than zero, so a malformed entry
                    // leaves the model at its normal size.
                    etor.Current.scalingValue = Vector3.one;
                }


                items = etor.Current.rotationOrgValue.Split(',');
                if (items.Length == 3)
                {
                    float _x = 0;
                    float _y = 0;
                    float _z = 0;
                    DB.DatabaseTools.UpdateData(items[0], ref _x);
                    DB.DatabaseTools.UpdateData(items[1], ref _y);
                    DB.DatabaseTools.UpdateData(items[2], ref _z);
                    Vector3 _v = new Vector3();
                    _v.x = _x;
                    _v.y = _y;
                    _v.z = _z;
                    // The three numbers are Euler angles in degrees and are turned into the
                    // quaternion through eulerAngles.
                    etor.Current.rotationValue.eulerAngles = _v;
                }
                else
                {
                    etor.Current.rotationValue = Quaternion.identity;
                }

                _type2info.Add(etor.Current.monsterType, etor.Current);
            }

        }

    }
    public MonsterDisplayInfo GetData(long internalId)
    {
        if (_datas.ContainsKey(internalId))
        {
            return _datas[internalId];
        }

        return null;
    }
    public MonsterDisplayInfo GetDataByType(string type)
    {
        if (_type2info.ContainsKey(type))
        {
            return _type2info[type];
        }

        return null;
    }
}
