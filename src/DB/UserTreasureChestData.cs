/*
 * Holds one treasure chest row keyed by chest id, with its owner uid, config id and the sent and
 * opened flags. Decode refreshes them from a server Hashtable and reports whether any changed.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A treasure chest of the player ("user_treasure_chest"): which chest, whether it was sent to the
	/// alliance and whether it was opened.
	/// </summary>
	public class UserTreasureChestData : BaseData
	{
		public struct Params
		{
			public const string CHEST_ID = "chest_id";
			public const string UID = "uid";
			public const string CONFIG_ID = "config_id";
			public const string SENT = "sent";
			public const string OPENED = "opened";
		}

		public long ChestId;
		public long Uid;
		public long ConfigId;
		public bool Sent;
		public bool Opened;

		public static long GetKey(object orgData)
		{
			// Keyed by chest id rather than uid because one uid can own several chests, as the
			// store's per-uid count relies on.
			return DatabaseTools.GetKey(orgData, Params.CHEST_ID);
		}

		/// <summary>
		/// Rejects payloads that are not a Hashtable, and updateTimes that CheckAndResetUpdateTime
		/// refuses, before touching any field.
		/// </summary>
		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.CHEST_ID, ref ChestId);
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref Uid);
			changed |= DatabaseTools.UpdateData(data, Params.CONFIG_ID, ref ConfigId);
			changed |= DatabaseTools.UpdateData(data, Params.SENT, ref Sent);
			changed |= DatabaseTools.UpdateData(data, Params.OPENED, ref Opened);
			return changed;
		}
	}
}
