/*
 * Decodes a month card row from a server hashtable, keyed by uid, applying it only when the base
 * timestamp check accepts updateTime.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The player's month card ("user_card"): until when it runs and when its daily award was last
	/// taken.
	/// </summary>
	public class MonthCardData : BaseData
	{
		public struct Params
		{
			public const string UID = "uid";
			public const string EXPIRATION_DATE = "expiration_date";
			public const string LAST_AWARD_TIME = "last_award_time";
		}

		public long uid;
		public long expiration_date;
		public long last_award_time;

		/// <summary>
		/// Reads the uid from a row through the shared key helper, for the DB's lookups and
		/// removals.
		/// </summary>
		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.UID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			// Each field's result is OR-ed, so true means at least one field reported a change.
			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref uid);
			changed |= DatabaseTools.UpdateData(data, Params.EXPIRATION_DATE, ref expiration_date);
			changed |= DatabaseTools.UpdateData(data, Params.LAST_AWARD_TIME, ref last_award_time);
			return changed;
		}
	}
}
