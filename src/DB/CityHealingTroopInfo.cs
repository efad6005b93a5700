using System.Collections;

namespace DB
{
	/// <summary>
	/// Wounded troops of one unit: how many lie in the hospital and how many of them are healing.
	/// </summary>
	public class CityHealingTroopInfo
	{
		public struct Params
		{
			public const string TOTAL = "total";
			public const string HEALING = "healing";
		}

		public long totalCount;
		public long healingCount;

		/// <summary>
		/// Reads {"total": n, "healing": m}, or a plain number of wounded.
		/// </summary>
		public bool Decode(object orgData)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null)
				return DatabaseTools.UpdateData(orgData, ref totalCount);
			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.TOTAL, ref totalCount);
			changed |= DatabaseTools.UpdateData(data, Params.HEALING, ref healingCount);
			return changed;
		}
	}
}
