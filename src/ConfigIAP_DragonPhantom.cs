/*
 * Holds dragon phantom pack config rows, indexed by string id and by internal id, and maps each
 * pack to a store product id through its pay_id. Lookups return null for missing keys and need
 * BuildDB to have run. Clear drops both indexes.
 */
using System.Collections.Generic;
using System.Collections;

public class IAPDragonPhantom
{
	public long internalId;

	[Config(Name = "id")]
	public string id;

	[Config(Name = "pay_id")]
	public string pay_id;

	[Config(Name = "name")]
	public string name;

	[Config(Name = "description")]
	public string desc;

	[Config(Name = "reward_id_1")]
	public long rewardID;

	[Config(Name = "reward_value_1")]
	public long rewardCount;

	/// <summary>
	/// The product id is keyed by pay_id rather than id. On the old-table path it is an empty
	/// string when no platform row matches.
	/// </summary>
	public string productId{
		get
		{
			if(PaymentManager.Instance.IsOpenConfigMerge)
			{
				return ConfigManager.inst.DB_IAPPlatform_New.GetProductID(pay_id);
			}
			 else
			{
				IAPPlatformInfo platformInfo = 
					ConfigManager.inst.DB_IAPPlatform.Get (UnityEngine.Application.platform, pay_id);
				if (platformInfo != null) {
					return platformInfo.product_id;
				} else {
					return string.Empty;
				}
			}
		}
	}

	/// <summary>
	/// The group name is the same fixed string for every pack.
	/// </summary>
	public string IapGroupName{
		get{ 
			return "dragon_phantom_package"; 
		}
	}

}

public class ConfigIAP_DragonPhantom
{
	private Dictionary<string, IAPDragonPhantom> dicByID;
	private Dictionary<long, IAPDragonPhantom> dicByInternalID;

	public void BuildDB (object result )
	{
		ConfigParse parse = new ConfigParse();
		parse.Parse<IAPDragonPhantom, string>(result as Hashtable, "id", out dicByID, out dicByInternalID);
	}

	public IAPDragonPhantom Get(string id)
	{
		IAPDragonPhantom dragonPhantom;		
		dicByID.TryGetValue(id, out dragonPhantom);
		return dragonPhantom;
	}

	public IAPDragonPhantom Get(long internalID)
	{		
		IAPDragonPhantom dragonPhantom;		
		dicByInternalID.TryGetValue(internalID, out dragonPhantom);
		return dragonPhantom;
	}

	/// <summary>
	/// Walks the internal-id index and returns the first pack, in enumeration order, whose rewardID
	/// equals itemID. Returns null when none matches.
	/// </summary>
	public IAPDragonPhantom GetByItemID(long itemID)
	{
		foreach(var value in dicByInternalID)
		{
			if(value.Value.rewardID == itemID)
			{
				return value.Value;
			}
		}
		return null;
	}

	public void Clear()
	{
		dicByID = null;
		dicByInternalID = null;
	}
}
