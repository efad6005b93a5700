/*
 * Holds one player's kill count at the watch tower, filled from a server row whose "uid" is also
 * its key.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The player's kills at the tower of shame ("user_watch_tower").
	/// </summary>
	public class UserWatchTowerData : BaseData
	{
		public struct Params
		{
			public const string UID = "uid";
			public const string KILL_COUNT = "kill_count";
		}

		public long uid;
		public long killCount;

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.UID);
		}

		/// <summary>
		/// Returns false when the row is not a Hashtable or CheckAndResetUpdateTime refuses
		/// updateTime. Otherwise both fields are read, because the right side of |= is always
		/// evaluated, and the result is true if either changed.
		/// </summary>
		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref uid);
			changed |= DatabaseTools.UpdateData(data, Params.KILL_COUNT, ref killCount);
			return changed;
		}
	}
}
