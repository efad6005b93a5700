/*
 * Holds the player's alliance gift points as one row decoded from a server Hashtable. GetKey reads
 * the uid that a store would index it by, and Decode copies in the fields that are present.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The player's own record of alliance gifts ("user_alliance_gift"): how many points the player
	/// gave its alliance.
	/// </summary>
	public class UserAllianceGiftData : BaseData
	{
		public struct Params
		{
			public const string UID = "uid";
			public const string ALLIANCE_ID = "alliance_id";
			public const string POINTS = "points";
		}

		public long Uid;
		public long AllianceId;
		public long Points;

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.UID);
		}

		/// <summary>
		/// Returns false for a payload that is not a Hashtable, or for an updateTime that
		/// CheckAndResetUpdateTime rejects. Otherwise it returns true when any field's UpdateData
		/// reported a change.
		/// </summary>
		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref Uid);
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref AllianceId);
			changed |= DatabaseTools.UpdateData(data, Params.POINTS, ref Points);
			return changed;
		}
	}
}
