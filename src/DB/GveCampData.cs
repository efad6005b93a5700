using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A monster camp of the alliance boss event: when the camp runs, the bosses in it, how many
	/// knights are in and the job fighting them.
	/// </summary>
	public class GveCampData : BaseData
	{
		public struct Params
		{
			public const string CAMP_ID = "camp_id";
			public const string START_TIME = "start_time";
			public const string END_TIME = "end_time";
			public const string KNIGHT_AMOUNT = "knight_amount";
			public const string JOB_ID = "job_id";
			public const string BOSS_LIST = "boss_list";
		}

		public long campId;
		public long startTime;
		public long endTime;
		public long knightAmount;
		public long jobId;
		public List<BossInfo> bossList = new List<BossInfo>();

		/// <summary>
		/// A boss of the camp: its config id (DB_GveBoss) and its place in the camp, from 1, which
		/// a rally on it names.
		/// </summary>
		public class BossInfo
		{
			public long bossId;
			public int index;
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.CAMP_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.CAMP_ID, ref campId);
			changed |= DatabaseTools.UpdateData(data, Params.START_TIME, ref startTime);
			changed |= DatabaseTools.UpdateData(data, Params.END_TIME, ref endTime);
			changed |= DatabaseTools.UpdateData(data, Params.KNIGHT_AMOUNT, ref knightAmount);
			changed |= DatabaseTools.UpdateData(data, Params.JOB_ID, ref jobId);
			ArrayList bosses = data[Params.BOSS_LIST] as ArrayList;
			if (bosses != null)
			{
				bossList.Clear();
				for (int i = 0; i < bosses.Count; ++i)
				{
					BossInfo boss = new BossInfo();
					boss.index = i + 1;
					if (DatabaseTools.UpdateData(bosses[i], ref boss.bossId))
						bossList.Add(boss);
				}
				changed = true;
			}
			return changed;
		}
	}
}
