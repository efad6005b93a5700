/*
 * Holds the old platform table, which maps (platform, pay_id) pairs to store product ids. The IAP
 * info types query it with the runtime platform when merged config is off. Lookups by pair or
 * platform scan every row and need BuildDB first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IAPPlatformInfo
{
    public long internalID;
    [Config(Name = "id")]
    public string id;

    [Config(Name = "platform")]
    public string platform;

	[Config(Name = "pay_id")]
	public string pay_id;

	[Config(Name = "product_id")]
	public string product_id;
}

public class ConfigIAP_Platform
{
    private Dictionary<string, IAPPlatformInfo> m_DataByID;
    private Dictionary<long, IAPPlatformInfo> m_DataByInternalID;

    public void BuildDB(object result)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<IAPPlatformInfo, string>(result as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
    }

    public IAPPlatformInfo Get(string id)
    {
        IAPPlatformInfo info;
        m_DataByID.TryGetValue(id, out info);
        return info;
    }

	/// <summary>
	/// Returns the first row, in enumeration order, whose platform and pay_id both match, or null
	/// when none does.
	/// </summary>
	public IAPPlatformInfo Get(string platform, string pay_id)
	{
		foreach (var p in m_DataByInternalID.Values) 
		{
			if (p.platform == platform && p.pay_id == pay_id) 
			{
				return p;
			}
		}
		return null;
	}

	/// <summary>
	/// Android maps to a fixed platform string and iPhone to the channel from CustomDefine. On any
	/// other runtime platform the name stays empty, so only rows with an empty platform can match.
	/// </summary>
	public IAPPlatformInfo Get(RuntimePlatform runtimePlatform, string pay_id)
	{
		string platform = string.Empty;
		switch (runtimePlatform)
		{
		case RuntimePlatform.Android:
			platform = "cn37";
			break;
		case RuntimePlatform.IPhonePlayer:
			platform = CustomDefine.GetIAPChannel (); 
			break;
		}
		return Get (platform, pay_id);
	}

	/// <summary>
	/// Scans the id index and returns every row for that platform name. The list is empty when none
	/// match.
	/// </summary>
	public List<IAPPlatformInfo> GetAll(string platformName)
	{
		List<IAPPlatformInfo> list = new List<IAPPlatformInfo> ();
		foreach (var v in m_DataByID.Values) 
		{
			if(v.platform == platformName)
			{
				list.Add (v);
			}
		}
		return list;
	}

    public IAPPlatformInfo Get(long internalID)
    {
        IAPPlatformInfo info;
        m_DataByInternalID.TryGetValue(internalID, out info);
        return info;
    }

    public void Clear()
    {
        m_DataByID = null;
        m_DataByInternalID = null;
    }
}
