/*
 * Holds one learned dragon skill decoded from a server row keyed by "skill_id". GroupId maps the
 * skill to its group through the dragon skill config. That group is the key DragonData's star
 * lookups use.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A dragon skill the player learned ("dragon_skill").
	/// </summary>
	public class DragonSkillData : BaseData
	{
		public struct Params
		{
			public const string SKILL_ID = "skill_id";
			public const string UID = "uid";
		}

		public long skillId;
		public long uid;

		/// <summary>
		/// The skill group the skill belongs to.
		/// </summary>
		public long GroupId
		{
			get
			{
				// Read from config on every access; a skill missing from the config gives group 0.
				ConfigDragonSkillMainInfo info = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfo(skillId);
				return info != null ? info.group_id : 0;
			}
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.SKILL_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// A non-table payload or a refused update time changes nothing and returns false.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.SKILL_ID, ref skillId);
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref uid);
			return changed;
		}
	}
}
