/*
 * Decodes one relation between two alliances and reads its status bits.
 */
using System.Collections;

namespace DB
{
	/// <summary>
	/// An alliance's relation to another alliance ("alliance_diplomacy"). status is a bit field: 1
	/// friend, 2 enemy, 4 a friendship invitation is pending.
	/// </summary>
	public class AllianceDiplomacyData : BaseData
	{
		public struct Params
		{
			public const string ALLIANCE_ID = "alliance_id";
			public const string OPP_ALLIANCE_ID = "opp_alliance_id";
			public const string STATUS = "status";
		}

		public const long FRIEND = 1;
		public const long ENEMY = 2;
		public const long INVITED = 4;

		public long allianceId;
		public long oppAllianceId;
		public long status;

		/// <summary>
		/// Each flag tests its own bit, so several can hold at once: status 5 makes isFriends and
		/// isInvited true and isEnemy false.
		/// </summary>
		public bool isFriends
		{
			get { return (status & FRIEND) != 0; }
		}

		public bool isEnemy
		{
			get { return (status & ENEMY) != 0; }
		}

		public bool isInvited
		{
			get { return (status & INVITED) != 0; }
		}

		public bool Decode(Hashtable data, long updateTime)
		{
			// A null row or a refused update time leaves every field unchanged and returns false.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;
			// |= keeps reading all three fields after one changes, and the result is true if any
			// did.
			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref allianceId);
			changed |= DatabaseTools.UpdateData(data, Params.OPP_ALLIANCE_ID, ref oppAllianceId);
			changed |= DatabaseTools.UpdateData(data, Params.STATUS, ref status);
			return changed;
		}
	}
}
