/*
 * Holds two kingdom training counters as one row keyed by uid. Decode refreshes them from each
 * server Hashtable and reports whether either changed.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The player's counters behind kingdom buffs ("user_benefit_param"), e.g. the troops still to
	/// train under the after-war training buff.
	/// </summary>
	public class UserBenefitParamData : BaseData
	{
		public struct Params
		{
			public const string UID = "uid";
			public const string KINGDOM_TRAIN_TOTAL = "kingdom_train_total";
			public const string KINGDOM_TRAIN_LEFT = "kingdom_train_left";
		}

		public long Uid;
		public long KingdomTrainTotal;
		public long KingdomTrainLeft;

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.UID);
		}

		/// <summary>
		/// Each UpdateData result is ORed into changed with |=, which evaluates every call, so all
		/// present fields are applied even after the first one reports a change.
		/// </summary>
		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref Uid);
			changed |= DatabaseTools.UpdateData(data, Params.KINGDOM_TRAIN_TOTAL, ref KingdomTrainTotal);
			changed |= DatabaseTools.UpdateData(data, Params.KINGDOM_TRAIN_LEFT, ref KingdomTrainLeft);
			return changed;
		}
	}
}
