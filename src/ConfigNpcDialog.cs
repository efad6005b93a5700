/*
 * Loads NPC dialogue rows keyed by internal id. The localized name and dialogue line are read
 * through Utils.XLAT on every access. GetData looks rows up once BuildDB has run, and Clear drops
 * the map.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NpcDialogInfo
{
	public long internalId;
	[Config(Name = "id")]
	public string ID;
	[Config(Name="npc_name")]
	public string Name;
	[Config(Name="npc_image")]
	public string Image;
	[Config(Name="npc_position")]
	public string NpcPosition;
	
	[Config(Name="npc_dialogue")]
	public string NpcDialogue;

    public string LocalName
    {
        get
        {
            return Utils.XLAT(Name);
        }
    }

    public string LocalDialogue
    {
        get
        {
            return Utils.XLAT(NpcDialogue);
        }
    }
}



public class ConfigNpcDialogInfo
{
    public Dictionary<long, NpcDialogInfo> _datas;

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Clear();
        parse.Parse<NpcDialogInfo, long>(res as Hashtable, "internalId", out _datas);
    }

    public void Clear()
    {
        if (_datas != null)
        {
            _datas.Clear();
            // Because the map is set to null, GetData needs a fresh BuildDB before it is used
            // again.
            _datas = null;
        }
    }

    public NpcDialogInfo GetData(long internalId)
    {
        if (_datas.ContainsKey(internalId))
        {
            return _datas[internalId];
        }

        return null;
    }
}
