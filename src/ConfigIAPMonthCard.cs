/*
 * Loads month-card config rows into two lookup tables, one keyed by the string id and one by the
 * numeric internal id, and resolves each card's store product id. BuildDB must run before the
 * lookups. Clear empties both tables and then drops them.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class IAPMonthCardInfo{
	public long internalId;

	[Config(Name = "id")]
	public string id;

	[Config(Name = "name")]
	public string name;

	[Config(Name = "days")]
	public int days;

	[Config(Name = "prosperity")]
	public int prosperity;

	[Config(Name = "description")]
	public string description;

	/// <summary>
	/// When the merged-config flag is on, the product id comes from the new platform table, looked
	/// up by this card's id. Otherwise it comes from the old table by runtime platform and id, and
	/// is an empty string when no row matches.
	/// </summary>
	public string productId{
		get
		{
			if(PaymentManager.Instance.IsOpenConfigMerge)
			{
				return ConfigManager.inst.DB_IAPPlatform_New.GetProductID (id);
			}
			else
			{
				IAPPlatformInfo platformInfo = ConfigManager.inst.DB_IAPPlatform.Get (Application.platform, id);
				if (platformInfo != null) 
				{
					return platformInfo.product_id;
				} 
				else 
				{
					return string.Empty;
				}
			}
		}
	}
}

public class ConfigIAPMonthCard
{
	private Dictionary<string, IAPMonthCardInfo> datas;
	private Dictionary<long, IAPMonthCardInfo> dicByUniqueId;

	private ConfigParse parse = new ConfigParse();

	public ConfigIAPMonthCard()
	{

	}

	public void BuildDB(object res){
		parse.Parse<IAPMonthCardInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);
	}

	/// <summary>
	/// The live dictionaries are emptied before the fields are nulled, so a caller still holding
	/// the map from GetAllIAPMonthCard sees it empty.
	/// </summary>
	public void Clear(){
		if(datas!=null){
			datas.Clear();
			datas = null;
		}

		if(dicByUniqueId!=null){
			dicByUniqueId.Clear();
			dicByUniqueId = null;
		}
	}
		

	public IAPMonthCardInfo GetIAPMonthCardInfo(long internalId){
		if(dicByUniqueId!=null && dicByUniqueId.ContainsKey(internalId)){
			return dicByUniqueId [internalId];
		}
		return null;
	}

	/// <summary>
	/// Needs BuildDB to have run, because datas is read directly. Returns null for an unknown id.
	/// </summary>
	public IAPMonthCardInfo GetIAPMonthCardInfo(string id){
		if(datas.ContainsKey(id))
		{
			return datas [id];
		}
		return null;
	}

	/// <summary>
	/// Returns the internal-id dictionary itself, not a copy.
	/// </summary>
	public Dictionary<long,IAPMonthCardInfo> GetAllIAPMonthCard(){
		return dicByUniqueId;
	}
}
