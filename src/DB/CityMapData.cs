/*
 * Holds one city building decoded field by field from a server Hashtable. The static GetKey reads
 * only the three key fields, so the store can find a row before decoding it. The key property
 * builds the same struct from the decoded fields. Decode first calls BaseData's
 * CheckAndResetUpdateTime, then ORs together each field's update result, so one changed field is
 * enough to report a change.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One building of a city ("city_map"): its slot, type and level, its state and what it holds.
	/// </summary>
	public class CityMapData : BaseData
	{
		public struct Params
		{
			public const string UID = "uid";
			public const string CITY_ID = "city_id";
			public const string BUILDING_ID = "building_id";
			public const string TYPE = "type";
			public const string LEVEL = "level";
			public const string STATUS = "status";
			public const string JOB_ID = "job_id";
			public const string IN_BUILDING = "in_building";
			public const string SLOT_ID = "slot_id";
			public const string GLORY_LEVEL = "glory_level";
		}

		public long uid;
		public long cityId;
		public long buildingId;
		public string type = string.Empty;
		public long level;
		public long status;
		public long jobId;
		public long slotId;
		public long gloryLevel;

		public List<InBuildingData> inBuildingData = new List<InBuildingData>();

		/// <summary>
		/// Built fresh on each read. If the key fields change after the row is stored, this key no
		/// longer matches the dictionary key the row sits under.
		/// </summary>
		public CityMapKey key
		{
			get
			{
				CityMapKey k = new CityMapKey();
				k.uid = uid;
				k.cityId = cityId;
				k.buildingId = buildingId;
				return k;
			}
		}

		/// <summary>
		/// The building's config id: its type and level, e.g. "barracks_5".
		/// </summary>
		public string typeId
		{
			// For example, type "hospital" at level 3 gives "hospital_3".
			get { return type + "_" + level; }
		}

		/// <summary>
		/// Reads only the key fields, so callers can locate a stored row before decoding into it.
		/// </summary>
		public static CityMapKey GetKey(object orgData)
		{
			Hashtable data = orgData as Hashtable;
			CityMapKey k = new CityMapKey();
			DatabaseTools.UpdateData(data, Params.UID, ref k.uid);
			DatabaseTools.UpdateData(data, Params.CITY_ID, ref k.cityId);
			DatabaseTools.UpdateData(data, Params.BUILDING_ID, ref k.buildingId);
			return k;
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// When the update time is refused, decoding stops before any field is written.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref uid);
			changed |= DatabaseTools.UpdateData(data, Params.CITY_ID, ref cityId);
			changed |= DatabaseTools.UpdateData(data, Params.BUILDING_ID, ref buildingId);
			changed |= DatabaseTools.UpdateData(data, Params.TYPE, ref type);
			changed |= DatabaseTools.UpdateData(data, Params.LEVEL, ref level);
			changed |= DatabaseTools.UpdateData(data, Params.STATUS, ref status);
			changed |= DatabaseTools.UpdateData(data, Params.JOB_ID, ref jobId);
			changed |= DatabaseTools.UpdateData(data, Params.SLOT_ID, ref slotId);
			changed |= DatabaseTools.UpdateData(data, Params.GLORY_LEVEL, ref gloryLevel);
			// The list is replaced only when the row carries in_building. If the key is absent,
			// the old items stay. An empty list clears them.
			ArrayList inBuilding = data[Params.IN_BUILDING] as ArrayList;
			if (inBuilding != null)
			{
				inBuildingData.Clear();
				for (int i = 0; i < inBuilding.Count; ++i)
				{
					InBuildingData item = new InBuildingData();
					// Items that are not Hashtables, or that fail to decode, are left out, so the
					// list can be shorter than the payload's.
					if (item.Decode(inBuilding[i] as Hashtable))
						inBuildingData.Add(item);
				}
				// Counts as a change whenever the list is present, even if its items match the old
				// ones.
				changed = true;
			}
			return changed;
		}
	}
}
