/*
 * Holds one named counter of an alliance and builds the string key that the stores use to find it.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One counter of an alliance ("alliance_info_stats"), e.g. how often its tag was changed.
	/// </summary>
	public class AllianceInfoStatsData : BaseData
	{
		public struct Params
		{
			public const string ALLIANCE_ID = "alliance_id";
			public const string NAME = "name";
			public const string VALUE = "value";
		}

		public long allianceId;
		public string name = string.Empty;
		public long value;

		public static string GetKey(long allianceId, string name)
		{
			// Joins id and name with an underscore: alliance 42 and name "n" give "42_n".
			return allianceId + "_" + name;
		}

		public static string GetKey(object orgData)
		{
			Hashtable data = orgData as Hashtable;
			long allianceId = 0;
			string name = null;
			DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref allianceId);
			DatabaseTools.UpdateData(data, Params.NAME, ref name);
			// Without a name the key is null, which the stores reject. A missing alliance id falls
			// back to 0, giving "0_n" for name "n".
			return name == null ? null : GetKey(allianceId, name);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref allianceId);
			changed |= DatabaseTools.UpdateData(data, Params.NAME, ref name);
			changed |= DatabaseTools.UpdateData(data, Params.VALUE, ref value);
			return changed;
		}
	}
}
