/*
 * Row types for the main activity table and its sub-activity table, each paired with a wrapper
 * that loads rows through ConfigParse into an ID-keyed table and an internalId-keyed table. Both
 * wrappers return null for unknown keys. The main row turns its name and description keys into
 * display text through I2 Localization and builds texture paths under Texture/Events/. Neither
 * wrapper has a Clear method, and lookups need BuildDB to have run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class ActivityMainInfo
{

    public long internalId;
    [Config(Name = "id")]
    public string ID;
    [Config(Name = "image")]
    public string Image;
    [Config(Name = "image_big")]
    public string ADImage;
    [Config(Name = "icon")]
    public string Icon;
    [Config(Name = "name")]
    public string Name;
    [Config(Name = "description")]
    public string Desc;
    [Config(Name = "description_big")]
    public string ADDesc;

	/// <summary>
	/// These three text keys start as the empty string, unlike the other text fields, which start
	/// null until parsing sets them.
	/// </summary>
	[Config(Name ="name_1")]
	public string Name1 = string.Empty;
	[Config(Name="description_1")]
	public string Desc1 = string.Empty;
	[Config(Name="description_big_1")]
	public string ADDesc1 = string.Empty;

    public string LocalName
    {
        get
        {
            return I2.Loc.ScriptLocalization.Get(Name, true);
        }
    }

	public string LocalName1 {
		get{
			return I2.Loc.ScriptLocalization.Get(Name1, true);
		}
	}

	public string LocalDesc1 {
		get{
			return I2.Loc.ScriptLocalization.Get(Desc1, true);
		}
	}

    public string LocalDesc
    {
        get
        {
            return I2.Loc.ScriptLocalization.Get(Desc, true);
        }
    }

    public string LocalADDesc
    {
        get
        {
            return I2.Loc.ScriptLocalization.Get(ADDesc, true);
        }
    }

	public string LocalADDesc1 {
		get{
			return I2.Loc.ScriptLocalization.Get(ADDesc1, true);
		}
	}

    /// <summary>
    /// Unlike IconPath and ADImagePath, returns the image column unchanged, with no folder prefix.
    /// </summary>
    public string ImagePath
    {
        get
        {
            return Image;
        }
    }

    public string IconPath
    {
        get
        {
            // Example: an icon value "x" gives "Texture/Events/x"; a null icon gives only the
            // folder prefix, because C# string concatenation treats null as empty.
            return "Texture/Events/" + Icon;
        }
    }

    public string ADImagePath
    {
        get
        {
            return "Texture/Events/" + ADImage;
        }
    }
}

public class ConfigActivityMain
{
    private Dictionary<string, ActivityMainInfo> datas = null;
    private Dictionary<long, ActivityMainInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
        parse.Parse<ActivityMainInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    public ActivityMainInfo GetData(long id)
    {
       
        if (dicByUniqueId.ContainsKey(id))
        {
            return dicByUniqueId[id];
        }
        return null;
    }

    public ActivityMainInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

}

/// <summary>
/// Sub-activity row; the requirement and reward tables compare their activity_id values against
/// this row's internalId.
/// </summary>
public class ActivityMainSubInfo
{

    public long internalId;
    [Config(Name = "id")]
    public string ID;
    [Config(Name = "activity_id")]
    public long ActivityMainID;
    [Config(Name = "name")]
    public string name;

    public string LocName
    {
        get
        {
            return Utils.XLAT(name);
        }
    }
}

public class ConfigActivityMainSub
{
    private Dictionary<string, ActivityMainSubInfo> datas = null;
    private Dictionary<long, ActivityMainSubInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
        parse.Parse<ActivityMainSubInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    /// <summary>
    /// The requirement and reward tables call this to turn an id into the sub-activity row whose
    /// internalId they match on.
    /// </summary>
    public ActivityMainSubInfo GetData(long id)
    {

        if (dicByUniqueId.ContainsKey(id))
        {
            return dicByUniqueId[id];
        }
        return null;
    }

    public ActivityMainSubInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }
}
