/*
 * Loads the trial IAP package table and turns each row into display and purchase data. BuildDB
 * fills dictionaries by string id and by internalId, plus a list of rows with a non-empty id.
 * MerlinTrialsMainInfo resolves its iap ids through Get(long). ProductId maps the row's pay_id to
 * a store product id through one of two IAP platform tables, chosen by a PaymentManager flag.
 * BuildDB must run before Get, and Clear empties all three collections.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MerlinTrialsShopSpecificInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;
    [Config(Name = "icon")]
    public string icon;
    [Config(Name = "pay_id")]
    public string payId;
    [Config(Name = "discount")]
    public int discount;
    [Config(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward rewards;
    [Config(Name = "name")]
    public string name;
    [Config(Name = "description")]
    public string description;

    public string ImagePath
    {
        get
        {
            // Same texture folder as MerlinTrialsGroupInfo.ImagePath.
            return "Texture/IAP/" + icon;
        }
    }

    public string Name
    {
        get { return Utils.XLAT(name); }
    }

    public string Description
    {
        get { return Utils.XLAT(description); }
    }

    public string ProductId
    {
        get
        {
            // When the merged config is on, the new table resolves payId alone, and its result is
            // returned without the empty-string fallback below.
            if (PaymentManager.Instance.IsOpenConfigMerge)
            {
                string productId = ConfigManager.inst.DB_IAPPlatform_New.GetProductID(payId);
                return productId;
            }
            else
            {
                // Otherwise the old table is keyed by both the running platform and payId, so the
                // same row can give different product ids per platform; string.Empty comes back
                // when no entry exists.
                IAPPlatformInfo info = ConfigManager.inst.DB_IAPPlatform.Get(Application.platform, payId);
                if (info != null)
                {
                    return info.product_id;
                }
            }
            return string.Empty;
            
        }
    }

    
    public string IapGroupName
    {
        get
        {
            // A constant shared by every row, so all packages in this table report the same group
            // name.
            return "merlin_trials_package";
        }
    }
}

public class ConfigMerlinTrialsShopSpecific
{

    private Dictionary<string, MerlinTrialsShopSpecificInfo> _datas;
    private Dictionary<long, MerlinTrialsShopSpecificInfo> _dicByUniqueId;
    private List<MerlinTrialsShopSpecificInfo> _merlinTrialsShopSpecificInfoList = new List<MerlinTrialsShopSpecificInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<MerlinTrialsShopSpecificInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);

        var enumerator = _datas.Values.GetEnumerator();

        while (enumerator.MoveNext())
        {
            if (enumerator.Current == null)
                continue;

            if (!string.IsNullOrEmpty(enumerator.Current.id))
            {
                _merlinTrialsShopSpecificInfoList.Add(enumerator.Current);
            }
        }
    }

    public void Clear()
    {
        if (_datas != null)
        {
            _datas.Clear();
        }
        if (_dicByUniqueId != null)
        {
            _dicByUniqueId.Clear();
        }
        if (_merlinTrialsShopSpecificInfoList != null)
        {
            _merlinTrialsShopSpecificInfoList.Clear();
        }
    }

    public List<MerlinTrialsShopSpecificInfo> GetInfoList()
    {
        return _merlinTrialsShopSpecificInfoList;
    }

    public MerlinTrialsShopSpecificInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
            return _dicByUniqueId[interalId];

        return null;
    }

    public MerlinTrialsShopSpecificInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
            return _datas[id];
        return null;
    }
}
