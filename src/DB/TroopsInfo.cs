using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The troops of a march: unit id to the unit group, with the total head count.
	/// </summary>
	public class TroopsInfo
	{
		public Dictionary<string, Unit> troops = new Dictionary<string, Unit>();
		public long totalCount;

		/// <summary>
		/// Reads {unit id: count}; the previous troops are replaced.
		/// </summary>
		public bool Decode(object orgData)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null)
				return false;

			troops = new Dictionary<string, Unit>();
			totalCount = 0;
			foreach (DictionaryEntry entry in data)
			{
				int count = 0;
				DatabaseTools.UpdateData(entry.Value, ref count);
				if (count <= 0)
					continue;
				string id = entry.Key.ToString();
				troops[id] = new Unit(id, count);
				totalCount += count;
			}
			return true;
		}
	}
}
