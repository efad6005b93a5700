/*
 * Decodes a phone verification row from a server hashtable, keyed by uid, applying it only when
 * the base timestamp check accepts updateTime.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The phone verification asked of the player ("suspect"): the country calling code and number.
	/// </summary>
	public class OfflineVerificationData : BaseData
	{
		public struct Params
		{
			public const string UID = "uid";
			public const string CSC = "csc";
			public const string PHONE = "phone";
		}

		public long uid;
		/// <summary>
		/// Both strings start empty rather than null, so readers get a string before any decode.
		/// </summary>
		public string csc = string.Empty;
		public string phone = string.Empty;

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.UID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			// True when uid, csc or phone reported a change.
			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref uid);
			changed |= DatabaseTools.UpdateData(data, Params.CSC, ref csc);
			changed |= DatabaseTools.UpdateData(data, Params.PHONE, ref phone);
			return changed;
		}
	}
}
