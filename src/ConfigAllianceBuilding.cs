/*
 * Indexes alliance building rows by string ID and by internal id after BuildDB parses the config
 * Hashtable. Type-based lookups scan the internal-id map. GetOneFortress and AllianceHospitalInfo
 * return the first match in dictionary order, or null. The ConfigId properties keep the key of the
 * last match, or 0 when nothing matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ConfigAllianceBuilding
{
	private Dictionary<long, AllianceBuildingStaticInfo> internalId2Data;

	private Dictionary<string, AllianceBuildingStaticInfo> id2Data;

	private ConfigParse pare = new ConfigParse();

	public void BuildDB(object org)
	{
		// An argument that is not a Hashtable becomes null through the as cast before it reaches
		// Parse.
		pare.Parse<AllianceBuildingStaticInfo, string>(org as Hashtable, "ID", out id2Data, out internalId2Data);
	}

	public AllianceBuildingStaticInfo GetOneFortress()
	{
		// This guard makes the call return null if BuildDB has not run yet.
		if (internalId2Data != null)
		{
			Dictionary<long, AllianceBuildingStaticInfo>.ValueCollection.Enumerator enumerator = internalId2Data.Values.GetEnumerator();
			while (enumerator.MoveNext())
			{
				if (enumerator.Current.type == 0)
				{
					return enumerator.Current;
				}
			}
		}
		return null;
	}

	public AllianceBuildingStaticInfo Get(long interalId)
	{
		if (internalId2Data.ContainsKey(interalId))
		{
			return internalId2Data[interalId];
		}
		return null;
	}

	public AllianceBuildingStaticInfo Get(string id)
	{
		if (id2Data.ContainsKey(id))
		{
			return id2Data[id];
		}
		return null;
	}

	/// <summary>
	/// Builds a new list on each call, so callers can change it without touching the map; an
	/// unknown type gives an empty list.
	/// </summary>
	public List<AllianceBuildingStaticInfo> GetTotalBuildings(int type)
	{
		List<AllianceBuildingStaticInfo> list = new List<AllianceBuildingStaticInfo>();
		Dictionary<long, AllianceBuildingStaticInfo>.ValueCollection.Enumerator enumerator = internalId2Data.Values.GetEnumerator();
		while (enumerator.MoveNext())
		{
			if (enumerator.Current.type == type)
			{
				list.Add(enumerator.Current);
			}
		}
		return list;
	}

	private int Compare(AllianceBuildingStaticInfo a, AllianceBuildingStaticInfo b)
	{
		return a.ReqAllianceLev.CompareTo(b.ReqAllianceLev);
	}

	public long AllianceWarehouseConfigId
	{
		get
		{
			// The loop does not stop at the first match: with two type 2 rows, the later one in
			// enumeration order wins.
			long result = 0L;
			foreach (KeyValuePair<long, AllianceBuildingStaticInfo> internalId2Datum in internalId2Data)
			{
				if (internalId2Datum.Value.type == 2)
				{
					result = internalId2Datum.Key;
				}
			}
			return result;
		}
	}

	public long AllianceHospitalConfigId
	{
		get
		{
			long result = 0L;
			foreach (KeyValuePair<long, AllianceBuildingStaticInfo> internalId2Datum in internalId2Data)
			{
				if (internalId2Datum.Value.type == 8)
				{
					result = internalId2Datum.Key;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Returns the row itself. AllianceHospitalConfigId returns a key instead, and may pick a
	/// different row when several rows have type 8.
	/// </summary>
	public AllianceBuildingStaticInfo AllianceHospitalInfo
	{
		get
		{
			foreach (KeyValuePair<long, AllianceBuildingStaticInfo> internalId2Datum in internalId2Data)
			{
				if (internalId2Datum.Value.type == 8)
				{
					return internalId2Datum.Value;
				}
			}
			return null;
		}
	}

	public long AllianceValhallaConfigId
	{
		get
		{
			long result = 0L;
			foreach (KeyValuePair<long, AllianceBuildingStaticInfo> internalId2Datum in internalId2Data)
			{
				if (internalId2Datum.Value.type == 10)
				{
					result = internalId2Datum.Key;
				}
			}
			return result;
		}
	}

	public long AlliancePortalConfigId
	{
		get
		{
			long result = 0L;
			foreach (KeyValuePair<long, AllianceBuildingStaticInfo> internalId2Datum in internalId2Data)
			{
				if (internalId2Datum.Value.type == 7)
				{
					result = internalId2Datum.Key;
				}
			}
			return result;
		}
	}
}
