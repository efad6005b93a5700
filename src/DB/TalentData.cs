using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A talent the lord learned ("hero_skill"): which talent, its level and the talent trees (groups)
	/// it belongs to.
	/// </summary>
	public class TalentData : BaseData
	{
		public struct Params
		{
			public const string TALENT_ID = "talent_id";
			public const string LEVEL = "level";
			public const string TREE = "tree";
			public const string GROUPS = "groups";
		}

		public long talentId;
		public long level;
		public int tree;
		public List<long> groups = new List<long>();

		/// <summary>
		/// Whether the talent belongs to the given talent group.
		/// </summary>
		public bool InCurrentGroup(long groupId)
		{
			return groups.Count == 0 || groups.Contains(groupId);
		}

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
			changed |= DatabaseTools.UpdateData(data, Params.TALENT_ID, ref talentId);
			changed |= DatabaseTools.UpdateData(data, Params.LEVEL, ref level);
			changed |= DatabaseTools.UpdateData(data, Params.TREE, ref tree);
			changed |= DatabaseTools.UpdateList(data, Params.GROUPS, groups);
			return changed;
		}
	}
}
