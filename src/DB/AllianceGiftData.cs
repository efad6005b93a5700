/*
 * Holds one alliance gift row. GetKey reads just its gift id from a payload, and Decode copies
 * every field present. Decode returns whether any field changed, or false when the payload is not
 * a Hashtable or the update time is rejected.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A gift the player can open from an alliance member's purchase ("alliance_gift").
	/// </summary>
	public class AllianceGiftData : BaseData
	{
		public struct Params
		{
			public const string GIFT_ID = "gift_id";
			public const string UID = "uid";
			public const string CONFIG_ID = "config_id";
			public const string END_TIME = "end_time";
		}

		public long GiftId;
		public long Uid;
		public long ConfigId;
		public long EndTime;

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.GIFT_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			// Each field decodes even if an earlier one changed, because |= does not
			// short-circuit.
			changed |= DatabaseTools.UpdateData(data, Params.GIFT_ID, ref GiftId);
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref Uid);
			changed |= DatabaseTools.UpdateData(data, Params.CONFIG_ID, ref ConfigId);
			changed |= DatabaseTools.UpdateData(data, Params.END_TIME, ref EndTime);
			return changed;
		}
	}
}
