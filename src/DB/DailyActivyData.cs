using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One daily activity of the player ("daily_quest" rows): its progress.
	/// </summary>
	public class DailyActivyData : BaseData
	{
		public struct Params
		{
			public const string ACTIVITY_ID = "activity_id";
			public const string PROGRESS = "progress";
		}

		public long activyId;
		public long Progress;

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.ACTIVITY_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.ACTIVITY_ID, ref activyId);
			changed |= DatabaseTools.UpdateData(data, Params.PROGRESS, ref Progress);
			return changed;
		}
	}
}
