/*
 * Holds one player's points and claimed chests in an alliance celebration and refreshes them from
 * a Hashtable payload. Its string key joins uid and alliance id.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A player's share in an alliance celebration ("user_alliance_celebration"): the points given and
	/// the chests taken.
	/// </summary>
	public class UserAllianceCelebrationData : BaseData
	{
		public struct Params
		{
			public const string UID = "uid";
			public const string ALLIANCE_ID = "alliance_id";
			public const string POINT = "point";
			public const string CLAIMED_CHEST = "claimed_chest";
		}

		public long Uid;
		public long AllianceId;
		public long Point;
		/// <summary>
		/// DatabaseTools.UpdateList fills this list in place during Decode, so anyone holding the
		/// list sees the change.
		/// </summary>
		public List<int> ClaimedChest = new List<int>();

		/// <summary>
		/// Joins the two ids with an underscore: uid 1001 and alliance 7 give "1001_7".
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
			// A uid of 0 yields null, so callers treat the row as keyless. An alliance id of 0
			// still forms a key.
			return uid == 0 ? null : GetKey(uid, allianceId);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref Uid);
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref AllianceId);
			changed |= DatabaseTools.UpdateData(data, Params.POINT, ref Point);
			changed |= DatabaseTools.UpdateList(data, Params.CLAIMED_CHEST, ClaimedChest);
			return changed;
		}
	}
}
