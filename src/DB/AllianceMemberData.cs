using System.Collections;

namespace DB
{
	/// <summary>
	/// One member (or candidate) of an alliance roster ("alliance_roster").
	/// </summary>
	public class AllianceMemberData : BaseData
	{
		public struct Params
		{
			public const string UID = "uid";
			public const string ALLIANCE_ID = "alliance_id";
			public const string TITLE = "title";
			public const string JOIN_TIME = "join_time";
			public const string STATUS = "status";
		}

		public long uid;
		public long allianceId;
		public int title;
		public long joinTime;
		/// <summary>
		/// 0 for a member in good standing, -1 for a blocked player.
		/// </summary>
		public long status;

		/// <summary>
		/// Dukes and the Highlord may spend the alliance's funds in its store.
		/// </summary>
		public bool HasAllianceStoreAccess()
		{
			return status == 0 && title >= AllianceTitle.Duke;
		}

		public bool Decode(Hashtable data, long updateTime)
		{
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;
			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref uid);
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref allianceId);
			changed |= DatabaseTools.UpdateData(data, Params.TITLE, ref title);
			changed |= DatabaseTools.UpdateData(data, Params.JOIN_TIME, ref joinTime);
			changed |= DatabaseTools.UpdateData(data, Params.STATUS, ref status);
			return changed;
		}
	}
}
