/*
 * Decodes one sacrifice row from a server hashtable. Its string key comes from the row's
 * sacrifice_key, or from the object itself when a bare key arrives, which lets the DB's remove
 * path accept either form.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A member's sacrifice at the hall of valor ("alliance_sacrifice"): which sacrifice, when it
	/// started, and how far the alliance's help has come.
	/// </summary>
	public class AllianceSacrificeData : BaseData
	{
		public struct Params
		{
			public const string SACRIFICE_KEY = "sacrifice_key";
			public const string UID = "uid";
			public const string ALLIANCE_ID = "alliance_id";
			public const string SACRIFICE_ID = "sacrifice_id";
			public const string CTIME = "ctime";
			public const string TIMES = "times";
			public const string HELP_TIMES = "help_times";
			public const string HELP_TOTAL_NEED = "help_total_need";
		}

		public string SacrificeKey = string.Empty;
		public long UID;
		public long AllianceId;
		public long SacrificeID;
		public long CTime;
		public long Times;
		public long HelpTimes;
		public long HelpTotalNeed;

		public static string GetKey(object orgData)
		{
			// A Hashtable yields its sacrifice_key and any other non-null object yields its
			// ToString text. Null input stays null, and so does a Hashtable without the field; the
			// DB then treats the row as having no key.
			Hashtable data = orgData as Hashtable;
			string key = null;
			if (data != null)
				DatabaseTools.UpdateData(data, Params.SACRIFICE_KEY, ref key);
			else if (orgData != null)
				key = orgData.ToString();
			return key;
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// Rejects the payload before any field changes if it is not a Hashtable or if
			// CheckAndResetUpdateTime refuses this updateTime.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.SACRIFICE_KEY, ref SacrificeKey);
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref UID);
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref AllianceId);
			changed |= DatabaseTools.UpdateData(data, Params.SACRIFICE_ID, ref SacrificeID);
			changed |= DatabaseTools.UpdateData(data, Params.CTIME, ref CTime);
			changed |= DatabaseTools.UpdateData(data, Params.TIMES, ref Times);
			changed |= DatabaseTools.UpdateData(data, Params.HELP_TIMES, ref HelpTimes);
			changed |= DatabaseTools.UpdateData(data, Params.HELP_TOTAL_NEED, ref HelpTotalNeed);
			// Returns true when any field changed. The operator |= does not short-circuit, so all
			// eight fields are read even after the first change.
			return changed;
		}
	}
}
