using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The talent skills the dragon knight took into a dungeon run, by skill slot (from 1).
	/// </summary>
	public class DragonKnightAssignedSkill
	{
		public Dictionary<int, long> talentSkills = new Dictionary<int, long>();

		/// <summary>
		/// The talent skill in the slot, or 0.
		/// </summary>
		public long GetTalentSkill(int slot)
		{
			long talentId;
			return talentSkills.TryGetValue(slot, out talentId) ? talentId : 0;
		}

		/// <summary>
		/// Reads {slot: talent id}, or a list of talent ids for the slots from 1.
		/// </summary>
		internal bool Decode(object orgData)
		{
			Hashtable table = orgData as Hashtable;
			ArrayList list = orgData as ArrayList;
			if (table == null && list == null)
				return false;
			talentSkills.Clear();
			if (table != null)
			{
				foreach (DictionaryEntry entry in table)
				{
					int slot;
					long talentId;
					if (DatabaseTools.UpdateData(entry.Key, out slot) && DatabaseTools.UpdateData(entry.Value, out talentId))
						talentSkills[slot] = talentId;
				}
			}
			else
			{
				for (int i = 0; i < list.Count; ++i)
				{
					long talentId;
					if (DatabaseTools.UpdateData(list[i], out talentId))
						talentSkills[i + 1] = talentId;
				}
			}
			return true;
		}
	}
}
