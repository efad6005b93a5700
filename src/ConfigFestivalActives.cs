/*
 * Loads festival entries keyed by string ID and by long internal id, each carrying image names,
 * text keys, an exchange group and four reward ids. BuildDB fills both dictionaries through
 * ConfigParse. It then copies the four reward columns of each entry into that entry's innerItems
 * array so they can be read by index. Lookups go by id, internal id or festival type, and Clear
 * empties both dictionaries in place.
 */
using System.Collections;
using System.Collections.Generic;

public class FestivalInfo
{
	/// <summary>
	/// Sizes innerItems to match the four reward_id columns; BuildDB fills indices 0 to 3 directly.
	/// </summary>
	public const int INNER_ITEM_MAX_COUNT = 4;

	public long internalId;
	
	[Config(Name = "id")]
	public string ID;

	[Config(Name = "festival_type")]
	public string type;

	[Config(Name = "image_big")]
	public string outImage;

	public string outImagePath
	{
		get
		{ 
			// Prefixes the bare image name with the Texture/Events folder, so "x" gives
			// "Texture/Events/x". A null outImage gives "Texture/Events/".
			return string.Format("Texture/Events/{0}", outImage);
		}
	}

	[Config(Name = "image_icon")]
	public string outIcon;

	public string outIconPath
	{
		get
		{
			return string.Format("Texture/Events/{0}", outIcon);
		}
	}

	[Config(Name = "entry_title")]
	public string outTitle;

	public string Loc_outTitle
	{
		get
		{ 
			return Utils.XLAT(outTitle);
		}
	}

	[Config(Name = "entry_description")]
	public string outDescription;

	public string Loc_outDescription
	{
		get
		{ 
			return Utils.XLAT(outDescription);
		}
	}

	[Config(Name = "exchange_group_id")]
	public long exchange_group_id;

	[Config(Name = "event_drop_out")]
	public string innerTitleId;

	[Config(Name = "event_background")]
	public string innerDescriptionId;

	[Config(Name = "reward_id_1")]
	public long innerItemId1;
	[Config(Name = "reward_id_2")]
	public long innerItemId2;
	[Config(Name = "reward_id_3")]
	public long innerItemId3;
	[Config(Name = "reward_id_4")]
	public long innerItemId4;
	/// <summary>
	/// Allocated per instance and left as zeros until BuildDB copies innerItemId1 to innerItemId4
	/// into it.
	/// </summary>
	public long[] innerItems = new long[INNER_ITEM_MAX_COUNT];
}

public class ConfigFestivalActives
{
    private Dictionary<string, FestivalInfo> datas;
    private Dictionary<long, FestivalInfo> dicByUniqueId;

	public ConfigFestivalActives()
	{
	}
	
	public void BuildDB(object res)
	{
        ConfigParse parse = new ConfigParse();
	    parse.Parse<FestivalInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
			
	    FestivalInfo info;
	    Dictionary<string, FestivalInfo>.ValueCollection.Enumerator ano = datas.Values.GetEnumerator();
	    while(ano.MoveNext())
	    {
	        info = ano.Current;
	        info.innerItems[0] = info.innerItemId1;
	        info.innerItems[1] = info.innerItemId2;
	        info.innerItems[2] = info.innerItemId3;
	        info.innerItems[3] = info.innerItemId4;
	    }
	}

	public void Clear()
	{
		if (datas != null)
		{
			datas.Clear();
		}
		if (dicByUniqueId != null)
		{
			dicByUniqueId.Clear();
		}
	}

    public FestivalInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

    public FestivalInfo GetData(long internalId)
    {
        if (dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }
        return null;
    }

    public FestivalInfo GetDataByType(string type)
    {
        // Returns the first entry whose type equals the argument, in dictionary enumeration order.
        // Dictionary does not guarantee that order, so when several entries share a type, which
        // one comes back is unspecified.
        Dictionary<string, FestivalInfo>.ValueCollection.Enumerator ano = datas.Values.GetEnumerator();
        while (ano.MoveNext())
        {
            if (ano.Current.type == type)
            {
                return ano.Current;
            }
        }
		return null;
    }
}
