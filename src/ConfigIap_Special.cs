/*
 * Indexes special IAP offers by id and by internal id; each has a type string, a pay_id and
 * custom-parsed rewards. The offers resolve store product ids through pay_id. GetByType finds the
 * offer whose type column equals a given string, such as the constant in Type.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class IapSpecialInfo
{
    public long internalId;
    /// <summary>
    /// Type holds string constants to compare against the type column.
    /// </summary>
    public struct Type
    {
        public const string KINGDOM_HOSPITAL_HEALING = "kingdom_hospital_healing";
    }
    [Config(Name = "id")]
    public string id;
    [Config(Name = "type")]
    public string type;
    [Config(Name = "pay_id")]
    public string payId;
    [Config(Name = "name")]
    public string name;
    [Config(Name = "description")]
    public string description;
    [Config(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward Rewards;

    /// <summary>
    /// The merged-config flag selects the new platform table keyed by payId. Otherwise the old
    /// table is searched by runtime platform, giving an empty string when no row matches.
    /// </summary>
    public string ProductId
    {
        get
        {
			if(PaymentManager.Instance.IsOpenConfigMerge)
			{
				return ConfigManager.inst.DB_IAPPlatform_New.GetProductID (payId);
			}
			else
			{
				IAPPlatformInfo platformInfo = ConfigManager.inst.DB_IAPPlatform.Get(UnityEngine.Application.platform, payId);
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

    /// <summary>
    /// The group name is one fixed string for every offer.
    /// </summary>
    public string IapGroupName
    {
        get
        {
            return "kingdom_hospital_healing_package";
        }
    }

    
}

public class ConfigIapSpecial
{
    private Dictionary<string, IapSpecialInfo> m_DataByID;
    private Dictionary<long, IapSpecialInfo> m_DataByInternalID;
    public void BuildDB(object data)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<IapSpecialInfo, string>(data as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
    }
    public IapSpecialInfo Get(string id)
    {
        IapSpecialInfo info;
        m_DataByID.TryGetValue(id, out info);
        return info;
    }
    public IapSpecialInfo Get(long internalId)
    {
        IapSpecialInfo info;
        m_DataByInternalID.TryGetValue(internalId, out info);
        return info;
    }
    /// <summary>
    /// Scans without stopping, so the last matching offer in enumeration order is returned. Returns
    /// null when none matches.
    /// </summary>
    public IapSpecialInfo GetByType(string type)
    {
        IapSpecialInfo iapSpecial = null;
        foreach(var value in m_DataByInternalID)
        {
            if(value.Value.type == type)
            {
                iapSpecial = value.Value;
            }
        }
        return iapSpecial;
    }
    public void Clear()
    {
        m_DataByID = null;
        m_DataByInternalID = null;
    }
}
