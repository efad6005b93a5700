/*
 * Holds one entry of the hall of kings decoded from a server row. The row is keyed by "id", while
 * uid is only a stored field. Decode merges the world, king, name and reign start and end times
 * once CheckAndResetUpdateTime accepts the update time.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A king of the kingdom's hall of kings ("hall_of_king").
	/// </summary>
	public class HallOfKingData : BaseData
	{
		public struct Params
		{
			public const string ID = "id";
			public const string WORLD_ID = "world_id";
			public const string UID = "uid";
			public const string NAME = "name";
			public const string START_TIME = "start_time";
			public const string END_TIME = "end_time";
		}

		public long Id;
		public long WorldId;
		public long Uid;
		public string Name = string.Empty;
		public long StartTime;
		public long EndTime;

		public static long GetKey(object orgData)
		{
			// Rows are keyed by "id", not by the king's uid.
			return DatabaseTools.GetKey(orgData, Params.ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// A non-table payload or a refused update time leaves the entry unchanged.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			// Results are OR-ed, so a single changed field makes Decode return true.
			changed |= DatabaseTools.UpdateData(data, Params.ID, ref Id);
			changed |= DatabaseTools.UpdateData(data, Params.WORLD_ID, ref WorldId);
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref Uid);
			changed |= DatabaseTools.UpdateData(data, Params.NAME, ref Name);
			changed |= DatabaseTools.UpdateData(data, Params.START_TIME, ref StartTime);
			changed |= DatabaseTools.UpdateData(data, Params.END_TIME, ref EndTime);
			return changed;
		}
	}
}
