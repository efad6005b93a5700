/*
 * Holds one timed-chest row and refreshes it from a Hashtable payload. The owning store keys it by
 * "chest_id".
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A timed chest of the player ("user_timer_chest"): which chest and when it opens.
	/// </summary>
	public class TimerChestData : BaseData
	{
		public struct Params
		{
			public const string CHEST_ID = "chest_id";
			public const string CONFIG_ID = "config_id";
			public const string END_TIME = "end_time";
		}

		public long ChestId;
		public long ConfigId;
		public long EndTime;

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.CHEST_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// A refused update time returns false before any field is read.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			// Because |= always runs the update on its right, all three fields are read even after
			// one changes. The result says whether any of them did.
			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.CHEST_ID, ref ChestId);
			changed |= DatabaseTools.UpdateData(data, Params.CONFIG_ID, ref ConfigId);
			changed |= DatabaseTools.UpdateData(data, Params.END_TIME, ref EndTime);
			return changed;
		}
	}
}
