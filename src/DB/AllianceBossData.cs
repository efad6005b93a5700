/*
 * Decodes one server row about a summoned alliance boss into public fields, which AllianceBossDB
 * keys by alliance id.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The boss an alliance summoned at its portal ("alliance_boss"): which boss and when.
	/// </summary>
	public class AllianceBossData : BaseData
	{
		public struct Params
		{
			public const string ALLIANCE_ID = "alliance_id";
			public const string BOSS_ID = "boss_id";
			public const string CTIME = "ctime";
			public const string TROOPS_COUNT = "troops_count";
			public const string START_TROOPS_COUNT = "start_troops_count";
		}

		public long AllianceId;
		public long BossId;
		public long CTime;
		/// <summary>
		/// The boss's troops left, and at the start.
		/// </summary>
		public long troopsCount;
		public long startTroopsCount;

		/// <summary>
		/// Reads the alliance id from the payload, which is the key AllianceBossDB files the row
		/// under.
		/// </summary>
		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.ALLIANCE_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// The update-time check runs before any field is read, so a refused time leaves every
			// field as it was.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			// Using |= rather than || means every field is still read after an earlier one reports
			// a change. The result is true if any field changed.
			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref AllianceId);
			changed |= DatabaseTools.UpdateData(data, Params.BOSS_ID, ref BossId);
			changed |= DatabaseTools.UpdateData(data, Params.CTIME, ref CTime);
			changed |= DatabaseTools.UpdateData(data, Params.TROOPS_COUNT, ref troopsCount);
			changed |= DatabaseTools.UpdateData(data, Params.START_TROOPS_COUNT, ref startTroopsCount);
			return changed;
		}
	}
}
