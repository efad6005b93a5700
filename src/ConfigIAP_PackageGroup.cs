/*
 * Describes package groups: a type and two data values that set the duration, up to eight package
 * slots, art paths, sale flags, start and end values, and a localized special-offer text. Groups
 * are indexed by id and by internal id. Slot helpers convert between a package id and its slot
 * from 1 to 8, with 0 meaning none in both directions. Lookups need BuildDB first and return null
 * for missing keys.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IAPPackageGroupInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;

    [Config(Name = "type")]
    public int type;

    [Config(Name = "validate_value")]
    public int validate_value;

    [Config(Name = "data_value1")]
    public long data_value1;

    [Config(Name = "data_value2")]
    public long data_value2;

    [Config(Name = "version_special_offer_priority")]
    public int specialOfferPriority;
    
	[Config(Name = "version_special_offer_description")]
	public string specialOfferDes;

    [Config(Name = "name")]
    public string name;

    [Config(Name = "icon")]
    public string icon;

	[Config(Name = "graph")]
	public string graph;

	[Config(Name = "graph_background")]
	public string graphBackground;

	[Config(Name = "package_id_1")]
    public long package_id_1;

    [Config(Name = "package_id_2")]
    public long package_id_2;

    [Config(Name = "package_id_3")]
    public long package_id_3;

    [Config(Name = "package_id_4")]
    public long package_id_4;

    [Config(Name = "package_id_5")]
    public long package_id_5;

    [Config(Name = "package_id_6")]
    public long package_id_6;

    [Config(Name = "package_id_7")]
    public long package_id_7;

    [Config(Name = "package_id_8")]
    public long package_id_8;

    [Config(Name = "chest_display_rate")]
    public int chestDisplayRate;

	[Config(Name = "thumbnail_bg_color")]
	public string thumbnailBGColor;

	[Config(Name = "priority")]
	public int priority;

	[Config(Name = "is_sale")]
	public int IsSale;

	[Config(Name = "start_time", IsTimeSpan = true)]
	public long StartDate;

	[Config(Name = "end_date", IsTimeSpan = true)]
	public long EndDate;

    /// <summary>
    /// Type 2 counts days with both ends included, times 86400: data values 3 and 5 give 3 * 86400
    /// = 259200. Types 3 and 4 return data_value1 as it is. Every other type yields 0.
    /// </summary>
    public long Duration
    {
        get
        {
            switch (type)
            {
                case 2:
                    return (data_value2 - data_value1 + 1) * 24 * 3600;
                case 3:
                case 4:
                    return data_value1;
                default:
                    return 0;
            }
        }
    }

	/// <summary>
	/// Both art paths prefix the configured name with "Texture/IAP/" and add no extension.
	/// </summary>
	public string GraphPath{
		get{
			return "Texture/IAP/" + graph;
		}
	}

	public string GraphBackGroudPath{
		get{
			return "Texture/IAP/" + graphBackground;
		}
	}

	/// <summary>
	/// Checks slots 1 to 8 in order and returns the first match, so a package listed twice reports
	/// its lower slot. An empty slot holding 0 also matches a packageId of 0.
	/// </summary>
	public int GetPackagePosition(long packageId)
	{
		if (packageId == package_id_1)
		{
			return 1;
		}
		else if (packageId == package_id_2)
		{
			return 2;
		}
		else if (packageId == package_id_3)
		{
			return 3;
		}
		else if (packageId == package_id_4)
		{
			return 4;
		}
		else if (packageId == package_id_5)
		{
			return 5;
		}
		else if (packageId == package_id_6)
		{
			return 6;
		}
		else if (packageId == package_id_7)
		{
			return 7;
		}
		else if (packageId == package_id_8)
		{
			return 8;
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Reverses GetPackagePosition for positions 1 to 8. Any other position returns 0.
	/// </summary>
	public long GetPackageIdByPosition(int position)
	{
		switch(position)
		{
		case 1:
			return package_id_1;
		case 2:
			return package_id_2;
		case 3:
			return package_id_3;
		case 4:
			return package_id_4;
		case 5:
			return package_id_5;
		case 6:
			return package_id_6;
		case 7:
			return package_id_7;
		case 8:
			return package_id_8;
		}
		return 0;
	}

	/// <summary>
	/// Passes specialOfferDes as a term to I2 Localization on every read.
	/// </summary>
	public string SpecialOfferDescription{
		get{
			return I2.Loc.ScriptLocalization.Get(specialOfferDes,true);
		}
	}
}

public class ConfigIAP_PackageGroup
{
    private Dictionary<string, IAPPackageGroupInfo> m_DataByID; 
    private Dictionary<long, IAPPackageGroupInfo> m_DataByInternalID;

    public void BuildDB(object result)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<IAPPackageGroupInfo, string>(result as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
    }

    public IAPPackageGroupInfo Get(string id)
    {
        IAPPackageGroupInfo info;
        m_DataByID.TryGetValue(id, out info);
        return info;
    }

    public IAPPackageGroupInfo Get(long internalID)
    {
        IAPPackageGroupInfo info;
        m_DataByInternalID.TryGetValue(internalID, out info);
        return info;
    }

    public void Clear()
    {
        m_DataByID = null;
        m_DataByInternalID = null;
    }
}
