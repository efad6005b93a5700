/*
 * Describes anniversary in-app-purchase offers and loads them from config. AnniversaryIapMainInfo
 * holds one parsed row. Its helpers localise the name, build the icon path and resolve the linked
 * IAP package through ConfigManager for a formatted price. ConfigAnniversaryIapMain parses rows
 * into lookups by string id and by internal id, and keeps a list of valid entries that is sorted
 * by type when requested.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class AnniversaryIapMainInfo
{
	public long internalId;
	[Config(Name = "id")]
	public string id;
	[Config(Name = "iap")]
	public long iapPackageId;
	[Config(Name = "type")]
	public int type;
	[Config(Name = "order")]
	public int order;
	[Config(Name = "buy_max")]
	public string buyMax;
	[Config(Name = "spend_number")]
	public int needPropsCount;
	[Config(Name = "name")]
	public string name;
	[Config(Name = "icon")]
	public string icon;
	[Config(Name = "is_hot")]
	public int isHot;

	#region helper

	public bool IsHot
	{
		get { return isHot == 1; }
	}
	/// <summary>
	/// Gives -1 whenever buy_max does not parse as an int. For example, "5" gives 5, while "" or
	/// null gives -1.
	/// </summary>
	public int BuyMax
	{
		get
		{
			int returnValue = -1;
			if (int.TryParse(buyMax, out returnValue))
				return returnValue;
			else
			{
				return -1;
			}
		}
	}

	public string Name
	{
		get { return Utils.XLAT(name); }
	}

	public string IconPath
	{
		get
		{
			return "Texture/IAP/" + icon;
		}
	}

	/// <summary>
	/// Gives an empty string when iapPackageId matches no IAP package. Otherwise it gives the
	/// payment manager's formatted price for that package.
	/// </summary>
	public string CatalogName
	{
		get
		{
			var packageInfo = ConfigManager.inst.DB_IAPPackage.Get(iapPackageId);
			if (packageInfo != null)
				return PaymentManager.Instance.GetFormattedPrice(packageInfo.productId, packageInfo.pay_id);
			return string.Empty;
		}
	}

	public IAPPackageInfo IapPackageInfo
	{
		get
		{
			return ConfigManager.inst.DB_IAPPackage.Get(iapPackageId);
		}
	}

	public string IapGroupName
	{
		get
		{
			return "anniversary_package";
		}
	}
	#endregion
}


public class ConfigAnniversaryIapMain
{
	private Dictionary<string, AnniversaryIapMainInfo> _datas;
	private Dictionary<long, AnniversaryIapMainInfo> _dicByUniqueId;
	private List<AnniversaryIapMainInfo> _anniversaryIapMainInfoList = new List<AnniversaryIapMainInfo>();
	public void BuildDB(object res)
	{
		ConfigParse parse = new ConfigParse();
		parse.Parse<AnniversaryIapMainInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);

		// Entries that are null or have an empty id stay reachable through the lookups but are
		// left out of the list.
		var it = _datas.Values.GetEnumerator();
		while (it.MoveNext())
		{
			if (it.Current == null)
				continue;
			if (string.IsNullOrEmpty(it.Current.id))
				continue;
			_anniversaryIapMainInfoList.Add(it.Current);
		}
	}

	public AnniversaryIapMainInfo Get(long interalId)
	{
		if (_dicByUniqueId.ContainsKey(interalId))
			return _dicByUniqueId[interalId];

		return null;
	}

	public AnniversaryIapMainInfo Get(string id)
	{
		if (_datas.ContainsKey(id))
			return _datas[id];

		return null;
	}

	/// <summary>
	/// The list is sorted in place on each call and the shared instance is returned, so callers see
	/// and affect the same list. List.Sort is not stable, so entries with equal type may change
	/// relative order.
	/// </summary>
	public List<AnniversaryIapMainInfo> GetAnniversaryIapMainInfoList()
	{
		if (_anniversaryIapMainInfoList != null)
		{
			_anniversaryIapMainInfoList.Sort((AnniversaryIapMainInfo a, AnniversaryIapMainInfo b) =>
			{
				return a.type.CompareTo(b.type);
			}
			);
		}
		return _anniversaryIapMainInfoList;
	}

	/// <summary>
	/// The collections are emptied but not set to null, so Get returns null afterwards rather than
	/// failing.
	/// </summary>
	public void Clear()
	{
		if (_datas != null)
			_datas.Clear();
		if (_dicByUniqueId != null)
			_dicByUniqueId.Clear();
		if (_anniversaryIapMainInfoList != null)
			_anniversaryIapMainInfoList.Clear();
	}
}
