using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One achievement of the player ("user_achievement"): its config, how many stars are earned out of
	/// how many, and whether the reward is claimed.
	/// </summary>
	public class AchievementData : BaseData
	{
		public struct Params
		{
			public const string ACHIEVEMENT_ID = "achievement_id";
			public const string STAR = "star";
			public const string MAX_STAR = "max_star";
			public const string STATE = "state";
		}

		public long AchievementId;
		public int CurrentStarCount;
		public int MaxStarCount;
		/// <summary>
		/// 0 in progress, 1 completed, 2 claimed.
		/// </summary>
		public int State;

		public const int STATE_PROGRESS = 0;
		public const int STATE_COMPLETE = 1;
		public const int STATE_CLAIM = 2;

		BasePresent _present;

		/// <summary>
		/// The achievement's group in the config.
		/// </summary>
		public long GroupId
		{
			get
			{
				var info = ConfigManager.inst.DB_Achievement.GetData(AchievementId);
				return info != null ? info.GroupID : 0;
			}
		}

		public bool IsClaim
		{
			get { return State == STATE_CLAIM; }
		}

		/// <summary>
		/// How the list orders a state: completed ones first, then those in progress, claimed last.
		/// </summary>
		public int GetAchievementPriority(int state)
		{
			switch (state)
			{
				case STATE_COMPLETE:
					return 0;
				case STATE_PROGRESS:
					return 1;
				default:
					return 2;
			}
		}

		/// <summary>
		/// Shows the achievement's progress; built on first use.
		/// </summary>
		public BasePresent Present
		{
			get
			{
				if (_present == null)
					_present = Utils.GetBasePresentByID(AchievementId);
				return _present;
			}
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.ACHIEVEMENT_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.ACHIEVEMENT_ID, ref AchievementId);
			changed |= DatabaseTools.UpdateData(data, Params.STAR, ref CurrentStarCount);
			changed |= DatabaseTools.UpdateData(data, Params.MAX_STAR, ref MaxStarCount);
			changed |= DatabaseTools.UpdateData(data, Params.STATE, ref State);
			return changed;
		}
	}
}
