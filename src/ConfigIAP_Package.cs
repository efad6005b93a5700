/*
 * Indexes purchasable package rows by string id and by internal id; each row has a discount,
 * times, gold, reward group ids and bonus gold. Store product ids are resolved through pay_id.
 * Lookups need BuildDB first and return null for missing keys.
 */
using System.Collections;
using System.Collections.Generic;

public class IAPPackageInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;

	[Config(Name = "pay_id")]
	public string pay_id;

    [Config(Name = "discount")]
    public double discount;

    [Config(Name = "times")]
    public int times;

    [Config(Name = "gold")]
    public long gold;

    [Config(Name = "reward_group_id")]
    public long reward_group_id;

    [Config(Name = "alliance_reward_group")]
    public long alliance_reward_group;

    [Config(Name = "bonus_gold")]
    public int bonus_gold;

    [Config(Name = "description")]
    public string description;

	/// <summary>
	/// The merged-config flag selects the new platform table keyed by pay_id. Otherwise the old
	/// table is searched by runtime platform, giving an empty string when no row matches.
	/// </summary>
	public string productId{
		get{ 
			if(PaymentManager.Instance.IsOpenConfigMerge)
			{
				return ConfigManager.inst.DB_IAPPlatform_New.GetProductID (pay_id);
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
}

public class ConfigIAP_Package
{
    private Dictionary<string, IAPPackageInfo> m_DataByID; 
    private Dictionary<long, IAPPackageInfo> m_DataByInternalID;

    /// <summary>
    /// Uses the "id" column as the string key for the id index.
    /// </summary>
    public void BuildDB(object result)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<IAPPackageInfo, string>(result as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
    }

    public IAPPackageInfo Get(string id)
    {
        IAPPackageInfo info;
        m_DataByID.TryGetValue(id, out info);
        return info;
    }

    public IAPPackageInfo Get(long internalID)
    {
        IAPPackageInfo info;
        m_DataByInternalID.TryGetValue(internalID, out info);
        return info;
    }

    public void Clear()
    {
        m_DataByID = null;
        m_DataByInternalID = null;
    }
}
