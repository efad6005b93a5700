/*
 * Holds one learned talent of the dragon knight, decoded from a server row keyed by "talent_id".
 * Decode merges the id, level and tree once CheckAndResetUpdateTime accepts the time. It returns
 * true when any field reports a change.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A talent the dragon knight learned ("dragon_knight_talent"): which talent, its level and tree.
	/// </summary>
	public class DragonKnightTalentData : BaseData
	{
		public struct Params
		{
			public const string TALENT_ID = "talent_id";
			public const string LEVEL = "level";
			public const string TREE = "tree";
		}

		public long talentId;
		public long level;
		public int tree;

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.TALENT_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			// Results are OR-ed, so one changed field is enough for Decode to return true.
			changed |= DatabaseTools.UpdateData(data, Params.TALENT_ID, ref talentId);
			changed |= DatabaseTools.UpdateData(data, Params.LEVEL, ref level);
			changed |= DatabaseTools.UpdateData(data, Params.TREE, ref tree);
			return changed;
		}
	}
}
