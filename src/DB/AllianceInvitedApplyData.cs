/*
 * Decodes one alliance application or invitation row from a server hashtable. Both GetKey
 * overloads build the same composite string from uid and alliance id, so a payload and a stored
 * object map to the same key.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// An application to an alliance, or an alliance's invitation to a player
	/// ("alliance_invite_apply").
	/// </summary>
	public class AllianceInvitedApplyData : BaseData
	{
		public struct Params
		{
			public const string UID = "uid";
			public const string ALLIANCE_ID = "alliance_id";
			public const string STATUS = "status";
			public const string COMMENT = "comment";
		}

		public enum Status
		{
			pending,
			asking,
			inviting
		}

		public long uid;
		public long allianceId;
		public Status status;
		public string comment = string.Empty;

		/// <summary>
		/// Joins the two ids with an underscore, so uid 42 and alliance 7 give "42_7".
		/// </summary>
		public static string GetKey(long uid, long allianceId)
		{
			return uid + "_" + allianceId;
		}

		public static string GetKey(object orgData)
		{
			Hashtable data = orgData as Hashtable;
			long uid = 0;
			long allianceId = 0;
			DatabaseTools.UpdateData(data, Params.UID, ref uid);
			DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref allianceId);
			// Returns null when either id is missing or 0, so a row never gets a partial key.
			return uid == 0 || allianceId == 0 ? null : GetKey(uid, allianceId);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// Rejects the payload before any field changes if it is not a Hashtable or if
			// CheckAndResetUpdateTime refuses this updateTime.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref uid);
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref allianceId);
			changed |= DatabaseTools.UpdateEnum(data, Params.STATUS, ref status);
			changed |= DatabaseTools.UpdateData(data, Params.COMMENT, ref comment);
			// Returns true when any field reports a change. Each |= runs its call, so all four
			// fields are always read.
			return changed;
		}
	}
}
