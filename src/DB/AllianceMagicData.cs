using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A temple spell of an alliance ("magic"): which skill, its state ("charging", "releasing",
	/// "interrupted", "cooling"), the mana donated, and when its phase and cooldown end.
	/// </summary>
	public class AllianceMagicData : BaseData
	{
		public struct Params
		{
			public const string KEY = "magic";
			public const string MAGIC_ID = "magic_id";
			public const string ALLIANCE_ID = "alliance_id";
			public const string CONFIG_ID = "config_id";
			public const string STATE = "state";
			public const string DONATION = "donation";
			public const string TIMER_END = "timer_end";
			public const string CD_TIME = "cd_time";
			public const string INTERRUPT = "interrupt";
		}

		public long MagicId;
		public long AllianceId;
		public long ConfigId;
		public string CurrentState = string.Empty;
		public long Donation;
		public long TimerEnd;
		/// <summary>
		/// Server time the skill can be cast again.
		/// </summary>
		internal long CdTime;
		/// <summary>
		/// Set when the spell was interrupted; the altar shows it once and clears it.
		/// </summary>
		public bool Interrupt;

		/// <summary>
		/// The skill's config row.
		/// </summary>
		internal TempleSkillInfo SkillInfo
		{
			get { return ConfigManager.inst.DB_TempleSkill.GetById(ConfigId); }
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.MAGIC_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.MAGIC_ID, ref MagicId);
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref AllianceId);
			changed |= DatabaseTools.UpdateData(data, Params.CONFIG_ID, ref ConfigId);
			changed |= DatabaseTools.UpdateData(data, Params.STATE, ref CurrentState);
			changed |= DatabaseTools.UpdateData(data, Params.DONATION, ref Donation);
			changed |= DatabaseTools.UpdateData(data, Params.TIMER_END, ref TimerEnd);
			changed |= DatabaseTools.UpdateData(data, Params.CD_TIME, ref CdTime);
			changed |= DatabaseTools.UpdateData(data, Params.INTERRUPT, ref Interrupt);
			return changed;
		}
	}
}
