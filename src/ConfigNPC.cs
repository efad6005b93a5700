/*
 * Loads NPC rows keyed by internal id and builds a second index by uid. While indexing, BuildDB
 * also works out iconIndex from the icon name, but only for the row that claims each uid.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class NPC_Info 
{
	public long internalId;
	[Config(Name = "id")]
	public string ID;
	[Config(Name = "uid")]
	public long uid;
	[Config(Name = "name")]
	public string name;
	[Config(Name = "icon")]
	public string icon;
	[Config(Name = "para_1")]
	public int para_1;
	[Config(Name = "para_2")]
	public string para_2;
	[Config(Name = "type")]
	public string type;

	public int iconIndex = 0 ;
	public string Description;
	
	public string LOC_Name {
		get {
			return Utils.XLAT(name);
		}
	}
	
	public string iconPath {
		get {
			return icon;
		}
	}
	
}

public class ConfigNPC
{
	public Dictionary<long, NPC_Info> _datas;
    public Dictionary<long , NPC_Info> _uid2info = new Dictionary<long, NPC_Info>();
	public void BuildDB(object res)
	{
		ConfigParse parse = new ConfigParse ();
		parse.Clear ();
        parse.Parse<NPC_Info, long>(res as Hashtable, "internalId", out _datas);

        var etor = _datas.Values.GetEnumerator();
        while (etor.MoveNext())
        {
            // The first row met for a uid wins; later rows with the same uid are not indexed and
            // keep iconIndex 0.
            if (!_uid2info.ContainsKey(etor.Current.uid))
            {
                _uid2info.Add(etor.Current.uid, etor.Current);
                // The numeric suffix of the icon name becomes iconIndex, so
                // "player_portrait_icon_12" gives 12. A remainder that is not an integer sets 0,
                // because TryParse writes 0 when it fails.
                int.TryParse(etor.Current.icon.Replace("player_portrait_icon_", string.Empty), out etor.Current.iconIndex);
            }
        }
    }

    public NPC_Info GetData(long internalId)
    {
        if (_datas.ContainsKey(internalId))
        {
            return _datas[internalId];
        }

        return null;
    }

    public NPC_Info GetDataByUid(long uid)
    {
        if (_uid2info.ContainsKey(uid))
        {
            return _uid2info[uid];
        }

        return null;
    }
}
