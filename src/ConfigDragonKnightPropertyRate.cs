/*
 * Loads per-row stat rates for attack, defence, health, mana and magic, and answers presence
 * checks and lookups by id or internal id. BuildDB fills the two dictionaries; Clear empties them
 * and sets them to null.
 */
using System.Collections;
using System.Collections.Generic;


public class DragonKnightPropertyRateStaticInfo
{
	public long internalId;
	
	[Config(Name = "id")]
	public string ID;
	[Config(Name = "attack")]
	public float Attack;
	[Config(Name = "defence")]
	public float Defence;
	[Config(Name = "health")]
	public float Health;
	[Config(Name = "mana")]
	public float Mana;
	[Config(Name = "magic")]
	public float Magic;
}

public class ConfigDragonKnightPropertyRate
{ 
	private Dictionary<string, DragonKnightPropertyRateStaticInfo> _datas;
    private Dictionary<long, DragonKnightPropertyRateStaticInfo> _dicByUniqueId;

    private ConfigParse parse = new ConfigParse();

	public void BuildDB (object res)
    {
        parse.Parse<DragonKnightPropertyRateStaticInfo, string>(res as Hashtable, "ID", out _datas, out _dicByUniqueId);
	}

    public void Clear()
    {
        if (_datas != null)
        {
            _datas.Clear();
            _datas = null;
        }
        if (_dicByUniqueId != null)
        {
            _dicByUniqueId.Clear();
            _dicByUniqueId = null;
        }
    }


    /// <summary>
    /// Both Contains overloads and GetData(string) read the dictionaries without a null check, so
    /// after Clear they throw until BuildDB runs again.
    /// </summary>
    public bool Contains(long internalId)
    {
        return _dicByUniqueId.ContainsKey(internalId);
    }

    public bool Contains(string id)
    {
        return _datas.ContainsKey(id);
    }


    /// <summary>
    /// Unlike the string overload, this one returns null when the table was cleared or never built.
    /// </summary>
    public DragonKnightPropertyRateStaticInfo GetData(long internalId)
    {
        if (_dicByUniqueId != null && _dicByUniqueId.ContainsKey(internalId))
            return _dicByUniqueId[internalId];
        return null;
    }

    public DragonKnightPropertyRateStaticInfo GetData(string id)
    {
        if (_datas.ContainsKey(id))
            return _datas[id];
        return null;
    }
}
