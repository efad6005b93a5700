/*
 * Loads festival visit rows into dictionaries keyed by string ID and by long internal id. Each row
 * covers visit limits and cooldown, the cost item, the drop group, up to five display rewards and
 * text keys. BuildDB fills both dictionaries through ConfigParse, and the GetData overloads look
 * rows up and return null on a miss.
 */
using System.Collections;
using System.Collections.Generic;

public class FestivalVisitInfo
{
	public long internalId;
	
	[Config(Name = "id")]
	public string ID;

	[Config(Name = "visit_group")]
	public int visitGroup;
	
	[Config(Name = "max_num")]
	public int maxNum;
	
	[Config(Name = "max_per_block")]
	public int maxPerBlock;
	
	[Config(Name = "max_visit")]
	public int maxVisit;
	
	[Config(Name = "visit_cd")]
	public int visitCD;
	
	[Config(Name = "item_cost_id")]
	public long itemCostId;
	
	[Config(Name = "drop_id")]
	public long dropGroup;
    
	[Config(Name = "name")]
	public string name;

    /// <summary>
    /// Display names and images come in five numbered pairs, with reward_display_name_n matching
    /// reward_display_image_n.
    /// </summary>
    [Config(Name = "reward_display_name_1")]
    public string reward_display_name_1;

    [Config(Name = "reward_display_image_1")]
    public string reward_display_image_1;

    [Config(Name = "reward_display_name_2")]
    public string reward_display_name_2;

    [Config(Name = "reward_display_image_2")]
    public string reward_display_image_2;

    [Config(Name = "reward_display_name_3")]
    public string reward_display_name_3;

    [Config(Name = "reward_display_image_3")]
    public string reward_display_image_3;

    [Config(Name = "reward_display_name_4")]
    public string reward_display_name_4;

    [Config(Name = "reward_display_image_4")]
    public string reward_display_image_4;

    [Config(Name = "reward_display_name_5")]
    public string reward_display_name_5;

    [Config(Name = "reward_display_image_5")]
    public string reward_display_image_5;

	[Config(Name = "description")]
	public string description;

	/// <summary>
	/// LOC_Name and LOC_Description pass the raw name and description through Utils.XLAT on every
	/// read.
	/// </summary>
	public string LOC_Name
	{
		get
		{ 
			return Utils.XLAT (name); 
		}
	}
	
	public string LOC_Description
	{
		get
		{ 
			return Utils.XLAT (description); 
		}
	}
	
	[Config(Name = "type")]
	public string type;
}

public class ConfigFestivalVisit
{
    private Dictionary<string, FestivalVisitInfo> datas;
    private Dictionary<long, FestivalVisitInfo> dicByUniqueId;

	public ConfigFestivalVisit()
	{
	}
	
	public void BuildDB(object res)
	{
        ConfigParse parse = new ConfigParse();
	    parse.Parse<FestivalVisitInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
	}

	public void Clear()
	{
		// Neither dictionary is null-checked, so calling Clear before BuildDB throws
		// NullReferenceException. After Clear the dictionaries remain but are empty, so GetData
		// returns null for every id.
		datas.Clear();
		dicByUniqueId.Clear();
	}

    public FestivalVisitInfo GetData(string id)
    {
        // A null id makes ContainsKey throw ArgumentNullException instead of returning null.
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

    public FestivalVisitInfo GetData(long internalId)
    {
		if (dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }
        return null;
    }
}
