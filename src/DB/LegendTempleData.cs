using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The player's hero summoning record ("legend_temple"): how many special summons were done.
	/// </summary>
	public class LegendTempleData : BaseData
	{
		public struct Params
		{
			public const string UID = "uid";
			public const string SPECIAL_SUMMON_COUNT = "special_summon_count";
			public const string FREE_CD = "free_cd";
		}

		public long Uid;
		public long SpecialSummonCount;
		/// <summary>
		/// When each summon kind is free again: summon kind to server time.
		/// </summary>
		public Dictionary<string, long> FreeCD = new Dictionary<string, long>();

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
			changed |= DatabaseTools.UpdateData(data, Params.SPECIAL_SUMMON_COUNT, ref SpecialSummonCount);
			changed |= DatabaseTools.UpdateDictionary(data, Params.FREE_CD, FreeCD);
			return changed;
		}
	}
}
