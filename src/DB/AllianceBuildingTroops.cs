using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Counts the troops of the marches stationed in an alliance building.
	/// </summary>
	internal static class AllianceBuildingTroops
	{
		/// <summary>
		/// Troops of the marches in troops (owner uid to march id), leaving out the leader's.
		/// </summary>
		internal static long Count(Dictionary<long, long> troops, long leaderUid)
		{
			long count = 0;
			if (troops == null)
				return 0;
			foreach (KeyValuePair<long, long> pair in troops)
			{
				if (pair.Key == leaderUid)
					continue;
				MarchData march = DBManager.inst.DB_March.Get(pair.Value);
				if (march != null)
					count += march.troopsInfo.totalCount;
			}
			return count;
		}
	}
}
