/*
 * Indexes gold packs by id and by internal id. It also keeps them in an array sorted by ascending
 * gold for list display. IsOverbalance decides from purchase stats and server time whether a
 * pack's extra gold still applies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IAPGoldInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;

    [Config(Name = "gold")]
    public long gold;

    [Config(Name = "icon")]
    public string icon;

    [Config(Name = "type")]
    public int type;

    [Config(Name = "ex_gold")]
    public long ex_gold;

    [Config(Name = "tag")]
    public string tag;

    public string IconPath
    {
        get
        {
            return string.Format("Texture/ItemIcons/{0}", icon);
        }
    }

    /// <summary>
    /// Type 1 packs lose the extra once ks is above zero. Type 2 packs lose it when ks falls inside
    /// the current 86400-wide bucket of ServerTimestamp: for example, 1000000 gives b 950400 and e
    /// 1036800, so a ks of 960000 yields false. Every other case returns whether ex_gold is
    /// positive.
    /// </summary>
    public bool IsOverbalance
    {
        get
        {
			long ks; long ke;
			IAPStoreUtils.GetPurchaseStats(id,out ke, out ks);
			switch (type)
			{
			case 1:if (ks > 0) return false; break;
			case 2:
				long b = NetServerTime.inst.ServerTimestamp;
				b = (b / 86400L) * 86400L;
				long e = b + 86400L;
				if (b <= ks && ks <= e) return false; break;
			}
            return ex_gold > 0;

        }
		
    }

	public string productId{
		get{
			if(PaymentManager.Instance.IsOpenConfigMerge)
			{
				return ConfigManager.inst.DB_IAPPlatform_New.GetProductID (id);
			}
			else
			{
				IAPPlatformInfo platformInfo =
					ConfigManager.inst.DB_IAPPlatform.Get (UnityEngine.Application.platform, id);
				if (platformInfo != null) {
					return platformInfo.product_id;
				} else {
					return string.Empty;
				}
			}
		}
	}

}

public class ConfigIAP_Gold
{
    private IAPGoldInfo[] m_DataList; 
    private Dictionary<string, IAPGoldInfo> m_DataByID;
    private Dictionary<long, IAPGoldInfo> m_DataByInternalID;

    public void BuildDB(object result)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<IAPGoldInfo, string>(result as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
        // Builds the sorted array once per BuildDB from the id index's values, ordered by Compare.
        m_DataList = new IAPGoldInfo[m_DataByID.Count];
        m_DataByID.Values.CopyTo(m_DataList, 0);
        Array.Sort(m_DataList, Compare);
    }

    public List<IAPGoldInfo> GetDataList()
    {
        // Returns a new list on each call, so callers can reorder or remove entries without
        // touching the cached array. The info objects themselves are shared.
        return new List<IAPGoldInfo>(m_DataList);
    }

    static int Compare(IAPGoldInfo x, IAPGoldInfo y)
    {
        // The result is negative when x has less gold: 100 against 500 gives -400, which puts
        // smaller packs first.
        return (int)(x.gold - y.gold);
    }

    public IAPGoldInfo Get(string id)
    {
        IAPGoldInfo info;
        m_DataByID.TryGetValue(id, out info);
        return info;
    }

    public IAPGoldInfo Get(long internalId)
    {
        IAPGoldInfo info;
        m_DataByInternalID.TryGetValue(internalId, out info);
        return info;
    }

    public void Clear()
    {
        m_DataByID = null;
        m_DataByInternalID = null;
        m_DataList = null;
    }
}
