using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A treasure dig site on the map ("dig_site"): which treasure map, when digging started and how
	/// long it takes.
	/// </summary>
	public class DigSiteData : BaseData
	{
		public struct Params
		{
			public const string DIG_SITE_ID = "dig_site_id";
			public const string CONFIG_ID = "config_id";
			public const string LOCATION = "location";
			public const string OWNER_UID = "owner_uid";
			public const string DIG_START_TIME = "dig_start_time";
			public const string DIG_TIME = "dig_time";
		}

		public long DigSiteId;
		public long ConfigId;
		public Coordinate Location;
		public long OwnerUid;
		public long DigStartTime;
		public long DigTime;

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.DIG_SITE_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.DIG_SITE_ID, ref DigSiteId);
			changed |= DatabaseTools.UpdateData(data, Params.CONFIG_ID, ref ConfigId);
			changed |= Location.Decode(data[Params.LOCATION]);
			changed |= DatabaseTools.UpdateData(data, Params.OWNER_UID, ref OwnerUid);
			changed |= DatabaseTools.UpdateData(data, Params.DIG_START_TIME, ref DigStartTime);
			changed |= DatabaseTools.UpdateData(data, Params.DIG_TIME, ref DigTime);
			return changed;
		}
	}
}
