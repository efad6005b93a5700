using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One day of the seven-day event ("seven_days"): when it starts and ends, whether its tasks are
	/// finished and its reward claimed, and what was bought in its store.
	/// </summary>
	public class SevenDaysData : BaseData
	{
		public struct Params
		{
			public const string DAY = "day";
			public const string START_TIME = "start_time";
			public const string END_TIME = "end_time";
			public const string FINISH = "finish";
			public const string CLAIM = "claim";
			public const string BOUGHT = "bought";
		}

		public int day;
		public long startTime;
		public long endTime;
		public bool finished;
		public bool claimed;
		Dictionary<long, long> _bought = new Dictionary<long, long>();

		public bool IsStart
		{
			get { return NetServerTime.inst.ServerTimestamp >= startTime; }
		}

		public bool IsExpired
		{
			get { return NetServerTime.inst.ServerTimestamp >= endTime; }
		}

		public bool IsFinish
		{
			get { return finished; }
		}

		public bool IsClaim
		{
			get { return claimed; }
		}

		/// <summary>
		/// Seconds until the day ends.
		/// </summary>
		public int RemainTime
		{
			get
			{
				long left = endTime - NetServerTime.inst.ServerTimestamp;
				return left > 0 ? (int)left : 0;
			}
		}

		/// <summary>
		/// How many of the store item were bought on this day.
		/// </summary>
		internal long GetBought(long itemId)
		{
			long count;
			return _bought.TryGetValue(itemId, out count) ? count : 0;
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.DAY);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.DAY, ref day);
			changed |= DatabaseTools.UpdateData(data, Params.START_TIME, ref startTime);
			changed |= DatabaseTools.UpdateData(data, Params.END_TIME, ref endTime);
			changed |= DatabaseTools.UpdateData(data, Params.FINISH, ref finished);
			changed |= DatabaseTools.UpdateData(data, Params.CLAIM, ref claimed);
			changed |= DatabaseTools.UpdateDictionary(data, Params.BOUGHT, _bought);
			return changed;
		}
	}
}
