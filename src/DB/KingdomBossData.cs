/*
 * Holds one boss placed on a kingdom map, decoded from a server row keyed by "boss_id". Decode
 * merges the ids once CheckAndResetUpdateTime accepts the time. Location then decodes itself from
 * the "location" entry, and its result joins the change flag.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A boss standing on a kingdom's map ("world_boss").
	/// </summary>
	public class KingdomBossData : BaseData
	{
		public struct Params
		{
			public const string BOSS_ID = "boss_id";
			public const string CONFIG_ID = "config_id";
			public const string KINGDOM_ID = "kingdom_id";
			public const string LOCATION = "location";
		}

		public long bossId;
		public long configId;
		public long kingdomId;
		/// <summary>
		/// Filled by its own Decode from the "location" entry.
		/// </summary>
		public Coordinate Location;

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.BOSS_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.BOSS_ID, ref bossId);
			changed |= DatabaseTools.UpdateData(data, Params.CONFIG_ID, ref configId);
			changed |= DatabaseTools.UpdateData(data, Params.KINGDOM_ID, ref kingdomId);
			// Its result is OR-ed with the others, so a moved boss alone makes Decode return true.
			changed |= Location.Decode(data[Params.LOCATION]);
			return changed;
		}
	}
}
