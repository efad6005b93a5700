/*
 * Holds one counter row and refreshes it from a Hashtable payload, reporting whether any field
 * changed.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One counter of the player ("user_stats"): its name, count ("value") and last change time.
	/// </summary>
	public class StatsData : BaseData
	{
		public struct Params
		{
			public const string NAME = "name";
			public const string VALUE = "value";
			public const string MTIME = "mtime";
		}

		public string name = string.Empty;
		public long count;
		public long mtime;

		/// <summary>
		/// Accepts either a row or a bare key. A Hashtable gives its "name" entry, any other
		/// non-null value gives its ToString text, and null gives null.
		/// </summary>
		public static string GetKey(object orgData)
		{
			Hashtable data = orgData as Hashtable;
			string name = null;
			if (data != null)
				DatabaseTools.UpdateData(data, Params.NAME, ref name);
			else if (orgData != null)
				name = orgData.ToString();
			return name;
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			// A refused update time returns false before any field is read. After that, the result
			// is true only when at least one field update reported a change.
			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.NAME, ref name);
			changed |= DatabaseTools.UpdateData(data, Params.VALUE, ref count);
			changed |= DatabaseTools.UpdateData(data, Params.MTIME, ref mtime);
			return changed;
		}
	}
}
