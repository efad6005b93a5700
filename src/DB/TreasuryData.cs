using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The player's vault ("user_bank"): the gold deposited in which slot and for how long, and which
	/// slots are unlocked.
	/// </summary>
	public class TreasuryData : BaseData
	{
		public struct Params
		{
			public const string UID = "uid";
			public const string SLOT_ID = "slot_id";
			public const string GOLD = "gold";
			public const string START_TIME = "start_time";
			public const string END_TIME = "end_time";
			public const string SLOTS = "slots";
		}

		public long Uid;
		public long SlotId;
		public long GoldCount;
		public long StartTime;
		public long EndTime;
		/// <summary>
		/// Slot config id to whether the slot can take a deposit.
		/// </summary>
		public Dictionary<long, bool> VaultLockInfo = new Dictionary<long, bool>();

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.UID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref Uid);
			changed |= DatabaseTools.UpdateData(data, Params.SLOT_ID, ref SlotId);
			changed |= DatabaseTools.UpdateData(data, Params.GOLD, ref GoldCount);
			changed |= DatabaseTools.UpdateData(data, Params.START_TIME, ref StartTime);
			changed |= DatabaseTools.UpdateData(data, Params.END_TIME, ref EndTime);
			changed |= DatabaseTools.UpdateDictionary(data, Params.SLOTS, VaultLockInfo);
			return changed;
		}
	}
}
