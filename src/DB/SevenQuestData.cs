/*
 * Holds one seven-day task row and refreshes it from a Hashtable payload. The owning store finds
 * rows through GetKey, and the derived flags read Status and endTime directly.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One task of the seven-day event ("seven_days_quest"): its day and status (0 in progress, 1
	/// finished, 2 claimed).
	/// </summary>
	public class SevenQuestData : BaseData
	{
		public struct Params
		{
			public const string QUEST_ID = "quest_id";
			public const string DAY = "day";
			public const string STATUS = "status";
			public const string END_TIME = "end_time";
		}

		public long questId;
		public int day;
		public long Status;
		public long endTime;

		/// <summary>
		/// Status only counts upward, so a claimed task (2) also reads as finished.
		/// </summary>
		public bool IsFinish
		{
			get { return Status >= 1; }
		}

		public bool IsClaim
		{
			get { return Status >= 2; }
		}

		public bool IsExpired
		{
			// An endTime of 0 or less never expires. Otherwise the task expires at that exact
			// timestamp: endTime 1000 is expired once server time reaches 1000.
			get { return endTime > 0 && NetServerTime.inst.ServerTimestamp >= endTime; }
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.QUEST_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.QUEST_ID, ref questId);
			changed |= DatabaseTools.UpdateData(data, Params.DAY, ref day);
			changed |= DatabaseTools.UpdateData(data, Params.STATUS, ref Status);
			changed |= DatabaseTools.UpdateData(data, Params.END_TIME, ref endTime);
			return changed;
		}
	}
}
