using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One timed quest of the alliance quest board ("timer_quest"): which quest, its status and the job
	/// running it.
	/// </summary>
	public class TimerQuestData : BaseData
	{
		public struct Params
		{
			public const string QUEST_ID = "quest_id";
			public const string STATUS = "status";
			public const string JOB_ID = "job_id";
		}

		public enum QuestStatus
		{
			STATUS_INACTIVE,
			STATUS_ACTIVE,
			STATUS_COMPLETED,
			STATUS_COLLECTED
		}

		public long internalId;
		public QuestStatus status;
		public long jobId;

		QuestRewardAgent _agent;
		BasePresent _present;

		/// <summary>
		/// Shows the quest on the alliance quest board; built on first use.
		/// </summary>
		public BasePresent Present
		{
			get
			{
				if (_present == null)
					_present = BasePresent.Create("legend_quest", internalId, internalId);
				return _present;
			}
		}

		/// <summary>
		/// The quest's rewards; built on first use.
		/// </summary>
		public QuestRewardAgent RewardAgent
		{
			get
			{
				if (_agent == null)
					_agent = new QuestRewardAgent(internalId);
				return _agent;
			}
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
			changed |= DatabaseTools.UpdateData(data, Params.QUEST_ID, ref internalId);
			changed |= DatabaseTools.UpdateEnum(data, Params.STATUS, ref status);
			changed |= DatabaseTools.UpdateData(data, Params.JOB_ID, ref jobId);
			return changed;
		}
	}
}
