/*
 * Decodes one NPC store offer from a server hashtable, keyed by slot id, applying it only when the
 * base timestamp check accepts updateTime.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One offer of the player's NPC store ("user_npc_store").
	/// </summary>
	public class NpcStoreData : BaseData
	{
		public struct Params
		{
			public const string SLOT_ID = "slot_id";
			public const string ITEM_ID = "item_id";
			public const string PRICE = "price";
			public const string BOUGHT = "bought";
		}

		public long SlotId;
		public long ItemId;
		public long Price;
		public bool Bought;

		/// <summary>
		/// The slot id is the key NpcStoreLocalDB files offers under; 0 counts there as no key.
		/// </summary>
		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.SLOT_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			// True when any of the four fields reported a change.
			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.SLOT_ID, ref SlotId);
			changed |= DatabaseTools.UpdateData(data, Params.ITEM_ID, ref ItemId);
			changed |= DatabaseTools.UpdateData(data, Params.PRICE, ref Price);
			changed |= DatabaseTools.UpdateData(data, Params.BOUGHT, ref Bought);
			return changed;
		}
	}
}
