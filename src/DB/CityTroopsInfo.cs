using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Troop counts by unit id, with the totals split into troops and traps and their food upkeep.
	/// </summary>
	public class CityTroopsInfo
	{
		public Dictionary<string, long> troops = new Dictionary<string, long>();
		public long totalTroopsCount;
		public long totalTrapsCount;
		/// <summary>
		/// Food all the troops eat per hour.
		/// </summary>
		public long totalUpkeep;

		public long GetTroopsCount(string troopId)
		{
			long count;
			return troopId != null && troops.TryGetValue(troopId, out count) ? count : 0;
		}

		/// <summary>
		/// Reads {unit id: count}; the previous counts are replaced.
		/// </summary>
		public bool Decode(object orgData)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null)
				return false;

			troops.Clear();
			foreach (DictionaryEntry entry in data)
			{
				long count = 0;
				DatabaseTools.UpdateData(entry.Value, ref count);
				troops[entry.Key.ToString()] = count;
			}
			Recount();
			return true;
		}

		/// <summary>
		/// Totals from the counts: traps are the units configured as traps, upkeep comes from each
		/// unit's config.
		/// </summary>
		public void Recount()
		{
			totalTroopsCount = 0;
			totalTrapsCount = 0;
			totalUpkeep = 0;
			foreach (KeyValuePair<string, long> pair in troops)
			{
				Unit_StatisticsInfo info = ConfigManager.inst.DB_Unit_Statistics.GetData(pair.Key);
				if (info != null && info.Type == "trap")
					totalTrapsCount += pair.Value;
				else
					totalTroopsCount += pair.Value;
				if (info != null)
					totalUpkeep += (long)(info.Upkeep * pair.Value);
			}
		}
	}
}
