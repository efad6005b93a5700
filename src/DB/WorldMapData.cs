/*
 * Holds one world map record and refreshes it from a server hashtable. GetKey reads the world_id
 * key from raw data, and Decode copies the three fields when the update time passes the base
 * check.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A kingdom of the world map ("world_map"): its state ("unOpen" until it opens) and when it
	/// opened.
	/// </summary>
	public class WorldMapData : BaseData
	{
		public struct Params
		{
			public const string WORLD_ID = "world_id";
			public const string STATE = "state";
			public const string OPEN_TIME = "open_time";
		}

		public long WorldId;
		public string State = string.Empty;
		public long OpenTime;

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.WORLD_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			// The non-short-circuit |= runs every update even after one reports a change, so all
			// three fields stay current; the result is true if any of them changed.
			changed |= DatabaseTools.UpdateData(data, Params.WORLD_ID, ref WorldId);
			changed |= DatabaseTools.UpdateData(data, Params.STATE, ref State);
			changed |= DatabaseTools.UpdateData(data, Params.OPEN_TIME, ref OpenTime);
			return changed;
		}
	}
}
