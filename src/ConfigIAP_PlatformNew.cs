/*
 * Holds the merged platform table: each row keeps id, pay_id and one product id per remaining
 * header column. A product id is found by building a column name from the payment project and the
 * runtime platform. BuildDB reads the raw Hashtable itself instead of using ConfigParse. The
 * indexes start empty, and the one-argument GetProductID and GetAll take their project from
 * PaymentManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IAPPlatformInfoNew
{
	//PlatformDic的key值
	public const string KOA = "koa";
	public const string KOA_DEFAULT = "koa_default";
	public const string GOG = "gog";
	public const string GOG_DEFAULT = "gog_default";

	public long internalID;
	public string id;
	public string pay_id;
	public Dictionary<string, string> PlatformDic = new Dictionary<string, string>();

	/// <summary>
	/// Looks up the column project + "_" + platform; project "koa" on Android gives "koa_cn37". On
	/// a miss, a project containing "koa" falls back to the koa_default column, or else one
	/// containing "gog" falls back to gog_default. Those columns must exist, or the indexer throws.
	/// With neither match, TryGetValue has left productId null.
	/// </summary>
	public string GetProductID(string project)
	{
		string platform = project + "_" + GetPlatform ();
		string productId = string.Empty;
		if(!PlatformDic.TryGetValue(platform, out productId))
		{
			//默认
			if(project.Contains(KOA))
			{
				productId = PlatformDic [KOA_DEFAULT];
			}
			else if(project.Contains(GOG))
			{
				productId = PlatformDic [GOG_DEFAULT];
			}
		}
		return productId;
	}

	/// <summary>
	/// Uses the same runtime-platform mapping as the old table. Other platforms give an empty
	/// string, which turns the column name into project + "_".
	/// </summary>
	private string GetPlatform()
	{
		string platform = string.Empty;
		switch (Application.platform) 
		{
		case RuntimePlatform.Android:
			platform = "cn37";
			break;
		case RuntimePlatform.IPhonePlayer:
			platform = CustomDefine.GetIAPChannel (); 
			break;
		}
		return platform;
	}
}

public class ConfigIAP_PlatformNew
{
	private Dictionary<string, IAPPlatformInfoNew> m_DataByID = new Dictionary<string, IAPPlatformInfoNew>();
	private Dictionary<long, IAPPlatformInfoNew> m_DataByInternalID = new Dictionary<long, IAPPlatformInfoNew>();

	public void BuildDB(object result)
	{
		Hashtable hashResUpdateData = result as Hashtable;
		// The "headers" entry lists column names in the same order as each row's values.
		ArrayList headers = hashResUpdateData["headers"] as ArrayList;

		foreach (string raw_key in hashResUpdateData.Keys)
		{
			if (raw_key == "headers")
			{ 
				continue; 
			}

			// Keys that are not numeric are skipped; a numeric key becomes the row's internal id.
			long key = 0;
			if (!long.TryParse(raw_key, out key))
			{
				continue;
			}

			ArrayList colArray = hashResUpdateData[raw_key] as ArrayList;
			IAPPlatformInfoNew info = new IAPPlatformInfoNew();
			info.internalID = key;
			// Columns 0 and 1 are taken as id and pay_id. The header loop skips those two names,
			// so PlatformDic holds only the other columns.
			info.id = colArray[0] as string;
			info.pay_id = colArray[1] as string;
			for(int i = 0; i < headers.Count; i++)
			{
				string header = ConfigManager.GetRawData (headers, i) as string;
				if (header == "id" || header == "pay_id") 
				{
					continue;
				}
				string value = ConfigManager.GetRawData(colArray, i) as string;
				info.PlatformDic.Add (header, value);
			}
			// The by-ID index is keyed by pay_id. A repeated pay_id, or a second BuildDB without
			// Clear, makes Add throw ArgumentException.
			m_DataByID.Add (info.pay_id, info);
			m_DataByInternalID.Add(key, info);
		}
	}

	public IAPPlatformInfoNew Get(string id)
	{
		IAPPlatformInfoNew info;
		m_DataByID.TryGetValue(id, out info);
		return info;
	}

	/// <summary>
	/// Scans every row without stopping, so when several rows share a pay_id the last one in
	/// enumeration order decides. An empty or null project returns an empty string.
	/// </summary>
	public string GetProductID(string project, string pay_id)
	{
		string productId = string.Empty;
		if(!string.IsNullOrEmpty(project))
		{
			foreach (var p in m_DataByInternalID.Values) 
			{
				if (p.pay_id == pay_id) 
				{
					productId = p.GetProductID (project);
				}
			}
		}
		return productId;
	}

	public string GetProductID(string pay_id)
	{
		string project = PaymentManager.Instance.Project;
		return GetProductID (project, pay_id);
	}

	/// <summary>
	/// Keeps only rows that yield a non-empty product id for the current project. The list is empty
	/// when no project is set.
	/// </summary>
	public List<IAPPlatformInfoNew> GetAll()
	{
		string project = PaymentManager.Instance.Project;
		List<IAPPlatformInfoNew> list = new List<IAPPlatformInfoNew> ();
		if(!string.IsNullOrEmpty(project))
		{
			foreach (var v in m_DataByID.Values) 
			{
				string productId = v.GetProductID (project);
				if(!string.IsNullOrEmpty(productId))
				{
					list.Add (v);
				}
			}
		}

		return list;
	}

	public IAPPlatformInfoNew Get(long internalID)
	{
		IAPPlatformInfoNew info;
		m_DataByInternalID.TryGetValue(internalID, out info);
		return info;
	}

	/// <summary>
	/// Like the field initializers, Clear leaves the indexes empty, so BuildDB can run again after Clear.
	/// </summary>
	public void Clear()
	{
		m_DataByID = new Dictionary<string, IAPPlatformInfoNew>();
		m_DataByInternalID = new Dictionary<long, IAPPlatformInfoNew>();
	}
}
