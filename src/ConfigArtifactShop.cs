/*
 * Describes artifact shop entries and loads them from config. BuildDB parses rows into lookups by
 * string id and by internal id. It then keeps a list of entries with non-empty ids, sorted by the
 * long value DB.DatabaseTools.UpdateData yields for each id. The public list hides special-price
 * entries, but those can still be reached through Get.
 */
using System.Collections.Generic;
using System.Collections;

public class ArtifactShopInfo
{
	public long internalId;
	[Config(Name = "id")]
	public string id;
	[Config(Name = "artifact_id")]
	public long artifactId;
	[Config(Name = "price")]
	public long price;
	[Config(Name = "priority")]
	public int priority;
	[Config(Name = "limit_start")]
	public float limitStartTime;
	[Config(Name = "limit_end")]
	public float limitEndTime;
	[Config(Name = "limit_num")]
	public int limitNum;
	[Config(Name = "initial_price")]
	public long initialPrice;
	[Config(Name = "is_limit")]
	public int isLimit;

	#region Helper
	/// <summary>
	/// Any is_limit of 1 or more marks a special-price entry.
	/// </summary>
	public bool IsSpecialPriceArtifact
	{
		get
		{
			return isLimit >= 1;
		}
	}
	#endregion
}

public class ConfigArtifactShop
{
	private Dictionary<string, ArtifactShopInfo> datas;
	private Dictionary<long, ArtifactShopInfo> dicByUniqueId;
	private List<ArtifactShopInfo> artifactShopInfoList = new List<ArtifactShopInfo>();

	public void BuildDB(object res)
	{
		ConfigParse parser = new ConfigParse();
		parser.Parse<ArtifactShopInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);

		var it = datas.Values.GetEnumerator();
		while (it.MoveNext())
		{
			if (it.Current == null)
				continue;
			if (string.IsNullOrEmpty(it.Current.id))
				continue;
			artifactShopInfoList.Add(it.Current);
		}

		artifactShopInfoList.Sort((ArtifactShopInfo a, ArtifactShopInfo b) =>
		{
			long aId = 0;
			long bId = 0;
			DB.DatabaseTools.UpdateData(a.id, ref aId);
			DB.DatabaseTools.UpdateData(b.id, ref bId);
			return aId.CompareTo(bId);
		});
	}

	public List<ArtifactShopInfo> GetArtifactShopInfoList()
	{
		// FindAll returns a new list in id order without special-price entries, so callers can
		// change it without affecting the stored list.
		return artifactShopInfoList.FindAll(x => !x.IsSpecialPriceArtifact);
	}

	public ArtifactShopInfo Get(long interalId)
	{
		if (dicByUniqueId.ContainsKey(interalId))
			return dicByUniqueId[interalId];

		return null;
	}

	public ArtifactShopInfo Get(string id)
	{
		if (datas.ContainsKey(id))
			return datas[id];

		return null;
	}
}
