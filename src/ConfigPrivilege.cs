/*
 * Loads privilege rows keyed by their id column and by numeric key, and serves lookups that return
 * null for unknown keys.
 */
using System.Collections.Generic;

public class PrivilegeInfo
{
    public long internalId;

    [Config(Name = "id")] public string id;
    [Config(Name = "type")] public string type;
    [Config(Name = "name")] public string name;
    [Config(Name = "image")] public string image;

    /// <summary>
    /// name holds a localization key, and the image file sits under Texture/Benefits/.
    /// </summary>
    public string Name
    {
        get
        { 
            return I2.Loc.ScriptLocalization.Get(name); 
        }
    }

    public string ImagePath
    {
        get { return "Texture/Benefits/" + image; }
    }
}

public class ConfigPrivilege
{
    private Dictionary<string, PrivilegeInfo> _dataById;
    private Dictionary<long, PrivilegeInfo> _dataByInternalId;

    public void BuildDB(object res)
    {
        // A fresh ConfigParse on each call replaces both maps; Clear empties them but keeps them
        // allocated, so GetData afterwards returns null instead of throwing.
        ConfigParse parse = new ConfigParse();
        parse.Parse<PrivilegeInfo, string>(res as System.Collections.Hashtable, "id", out _dataById, out _dataByInternalId);
    }

    public void Clear()
    {
        if (_dataById != null)
        {
            _dataById.Clear();
        }

        if (_dataByInternalId != null)
        {
            _dataByInternalId.Clear();
        }
    }

    public PrivilegeInfo GetData(string id)
    {
        if (_dataById.ContainsKey(id))
        {
            return _dataById[id];
        }
        return null;
    }

    public PrivilegeInfo GetData(long internalId)
    {
        if (_dataByInternalId.ContainsKey(internalId))
        {
            return _dataByInternalId[internalId];
        }
        return null;
    }
}
