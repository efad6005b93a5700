using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The equipment worn, one item id per equipment slot type.
	/// </summary>
	public class HeroEquipments
	{

		Dictionary<int, long> _slots = new Dictionary<int, long>();

		/// <summary>
		/// The id of the item worn in the slot, or 0.
		/// </summary>
		public long GetSlotEquipID(int slotType)
		{
			long itemId;
			return _slots.TryGetValue(slotType, out itemId) ? itemId : 0;
		}

		public List<long> GetAllEquipments()
		{
			List<long> result = new List<long>();
			foreach (long itemId in _slots.Values)
			{
				if (itemId != 0)
					result.Add(itemId);
			}
			return result;
		}

		internal bool Decode(Hashtable data)
		{
			if (data == null)
				return false;

			bool changed = false;
			changed = true;
			_slots.Clear();
			foreach (DictionaryEntry entry in data)
			{
				int slot;
				long itemId;
				if (DatabaseTools.UpdateData(entry.Key, out slot) && DatabaseTools.UpdateData(entry.Value, out itemId))
					_slots[slot] = itemId;
			}
			return changed;
		}
	}
}
