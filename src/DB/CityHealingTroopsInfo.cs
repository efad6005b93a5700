using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A hospital's wounded troops by unit id, with the totals of wounded and of those healing.
	/// </summary>
	public class CityHealingTroopsInfo
	{
		public Dictionary<string, CityHealingTroopInfo> healingTroops = new Dictionary<string, CityHealingTroopInfo>();
		public long totalTroopsCount;
		public long healingTroopsCount;

		public long GetTotalCount()
		{
			return totalTroopsCount;
		}

		/// <summary>Wounded troops of one unit id (0 when the hospital holds none).</summary>
		public long GetTotalCount(string unitId)
		{
			CityHealingTroopInfo info;
			return unitId != null && healingTroops.TryGetValue(unitId, out info) ? info.totalCount : 0;
		}

		/// <summary>
		/// Reads {unit id: {"total": n, "healing": m}}; the previous entries are replaced.
		/// </summary>
		public bool Decode(object orgData)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null)
				return false;

			healingTroops.Clear();
			totalTroopsCount = 0;
			healingTroopsCount = 0;
			foreach (DictionaryEntry entry in data)
			{
				CityHealingTroopInfo info = new CityHealingTroopInfo();
				info.Decode(entry.Value);
				healingTroops[entry.Key.ToString()] = info;
				totalTroopsCount += info.totalCount;
				healingTroopsCount += info.healingCount;
			}
			return true;
		}
	}
}
