/*
 * Holds one player's arena row decoded from a server Hashtable keyed by uid. It has plain counters
 * for fights and results, plus two lists: string ids of claimed titles and reward ids. The
 * win-rate properties derive from the counters, IsClaim and GetRewardCount read the lists, and
 * Decode refreshes everything on each push.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A player's record in the dragon knight arena ("user_dk_arena"): score, the current opponent,
	/// fights today, this stage's and all-time wins and losses, and the rewards waiting.
	/// </summary>
	public class UserDKArenaData : BaseData
	{
		public struct Params
		{
			public const string UID = "uid";
			public const string SCORE = "score";
			public const string OLD_SCORE = "old_score";
			public const string MAX_SCORE = "max_score";
			public const string CLAIMED = "claimed";
			public const string OPP_UID = "opp_uid";
			public const string TODAY_PVP_TIMES = "today_pvp_times";
			public const string STAGE_JOIN_TIMES = "stage_join_times";
			public const string STAGE_WIN_TIMES = "stage_win_times";
			public const string STAGE_LOSE_TIMES = "stage_lose_times";
			public const string TOTAL_JOIN_TIMES = "total_join_times";
			public const string TOTAL_WIN_TIMES = "total_win_times";
			public const string TOTAL_LOSE_TIMES = "total_lose_times";
			public const string REWARDS = "rewards";
		}

		public long uid;
		public long score;
		/// <summary>
		/// The score before the last fight.
		/// </summary>
		public long oldSocre;
		public long maxScore;
		/// <summary>
		/// Kept as strings so that IsClaim can compare an id of any type through ToString.
		/// </summary>
		List<string> _claimed = new List<string>();
		public long oppUid;
		public long todayPvpTimes;
		public long stageJoinTimes;
		public long stageWinTimes;
		public long stageLoseTimes;
		public long totalJoinTimes;
		public long totalWinTimes;
		public long totalLoseTimes;
		List<long> _rewards = new List<long>();

		public float StageWinPrecent
		{
			// Casts before dividing, so 3 wins of 4 joins gives 0.75 rather than integer 0. With
			// no joins it returns 0 instead of dividing by zero.
			get { return stageJoinTimes > 0 ? (float)stageWinTimes / stageJoinTimes : 0f; }
		}

		public float TotalWinPrecent
		{
			// Same rule over the all-time counters: 0 joins yields 0f, and 7 wins of 10 joins
			// yields 0.7.
			get { return totalJoinTimes > 0 ? (float)totalWinTimes / totalJoinTimes : 0f; }
		}

		/// <summary>
		/// Rewards waiting to be collected.
		/// </summary>
		/// <summary>
		/// Whether the title reward was claimed.
		/// </summary>
		public bool IsClaim(object rewardId)
		{
			// Matches by the id's text, so the number 5 and the string "5" find the same entry;
			// null is never claimed.
			return rewardId != null && _claimed.Contains(rewardId.ToString());
		}

		public int GetRewardCount()
		{
			return _rewards.Count;
		}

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
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref uid);
			changed |= DatabaseTools.UpdateData(data, Params.SCORE, ref score);
			changed |= DatabaseTools.UpdateData(data, Params.OLD_SCORE, ref oldSocre);
			changed |= DatabaseTools.UpdateData(data, Params.MAX_SCORE, ref maxScore);
			// UpdateList receives the list itself rather than a ref, so it can only refresh its
			// contents; the field keeps the same list object.
			changed |= DatabaseTools.UpdateList(data, Params.CLAIMED, _claimed);
			changed |= DatabaseTools.UpdateData(data, Params.OPP_UID, ref oppUid);
			changed |= DatabaseTools.UpdateData(data, Params.TODAY_PVP_TIMES, ref todayPvpTimes);
			changed |= DatabaseTools.UpdateData(data, Params.STAGE_JOIN_TIMES, ref stageJoinTimes);
			changed |= DatabaseTools.UpdateData(data, Params.STAGE_WIN_TIMES, ref stageWinTimes);
			changed |= DatabaseTools.UpdateData(data, Params.STAGE_LOSE_TIMES, ref stageLoseTimes);
			changed |= DatabaseTools.UpdateData(data, Params.TOTAL_JOIN_TIMES, ref totalJoinTimes);
			changed |= DatabaseTools.UpdateData(data, Params.TOTAL_WIN_TIMES, ref totalWinTimes);
			changed |= DatabaseTools.UpdateData(data, Params.TOTAL_LOSE_TIMES, ref totalLoseTimes);
			changed |= DatabaseTools.UpdateList(data, Params.REWARDS, _rewards);
			return changed;
		}
	}
}
