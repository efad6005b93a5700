/*
 * Decodes one alliance super mine row from the server's hashtable. The row covers identity, map
 * location, build state, durability, the resource left and the marches stationed there. Decode
 * refreshes every field in one fixed pass and reports whether any changed, which the DB uses to
 * decide on an update event. Troops and TroopsSort keep their instances across decodes, so
 * references held elsewhere stay current.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// An alliance super mine on the world map ("alliance_super_ore"): its state and durability, the
	/// resource left in it and the march gathering it.
	/// </summary>
	public class AllianceSuperMineData : BaseData
	{
		public struct Params
		{
			public const string KEY = "alliance_super_ore";
			public const string SUPER_MINE_ID = "super_mine_id";
			public const string ALLIANCE_ID = "alliance_id";
			public const string CONFIG_ID = "config_id";
			public const string NAME = "name";
			public const string LOCATION = "location";
			public const string STATE = "state";
			public const string OWNER_UID = "owner_uid";
			public const string DURABILITY = "durability";
			public const string TIMER_END = "timer_end";
			public const string UTIME = "utime";
			public const string AMOUNT = "amount";
			public const string GATHER_RATE = "gather_rate";
			public const string MTIME = "mtime";
			public const string CURRENT_TROOP_ID = "current_troop_id";
			public const string TROOPS = "troops";
			public const string TROOPS_SORT = "troops_sort";
			public const string MAX_TROOPS_COUNT = "max_troops_count";
			public const string LEADER_TROOPS_COUNT = "leader_troops_count";
			public const string TROOPS_CAPACITY = "troops_capacity";
		}

		public enum State
		{
			UNCOMPLETE,
			BUILDING,
			COMPLETE,
			FREEZE
		}

		public long SuperMineId;
		public long AllianceId;
		public long ConfigId;
		public string Name = string.Empty;
		public Coordinate Location;
		public State CurrentState;
		public long OwnerUid;
		public long Durability;
		public long TimerEnd;
		public long Utime;
		/// <summary>
		/// Resource left at Mtime.
		/// </summary>
		public long Amount;
		/// <summary>
		/// Resource gathered per second.
		/// </summary>
		public double GatherRate;
		public long Mtime;
		/// <summary>
		/// The march gathering now, or 0.
		/// </summary>
		public long CurrentTroopId;
		/// <summary>
		/// Marches stationed here: owner uid to march id.
		/// </summary>
		public Dictionary<long, long> Troops = new Dictionary<long, long>();
		/// <summary>
		/// Owner uids in the order their marches arrived.
		/// </summary>
		public List<long> TroopsSort = new List<long>();
		public long MaxTroopsCount;
		public long LeaderTroopsCount;
		/// <summary>
		/// Filled from the payload's troops_capacity field.
		/// </summary>
		public long BuildingTroopsCapacity;

		/// <summary>
		/// Troops of the stationed marches other than the leader's.
		/// </summary>
		public long CurrentTroopsCountExcludeLeader
		{
			// Recomputed on every read from the current Troops and OwnerUid, so it follows each
			// decode without being stored.
			get { return AllianceBuildingTroops.Count(Troops, OwnerUid); }
		}

		public static long GetKey(object orgData)
		{
			// Reads super_mine_id through DatabaseTools.GetKey, the same path RemoveDatas uses for
			// its list entries.
			return DatabaseTools.GetKey(orgData, Params.SUPER_MINE_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// Rejects the payload before any field changes if it is not a Hashtable or if
			// CheckAndResetUpdateTime refuses this updateTime.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.SUPER_MINE_ID, ref SuperMineId);
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref AllianceId);
			changed |= DatabaseTools.UpdateData(data, Params.CONFIG_ID, ref ConfigId);
			changed |= DatabaseTools.UpdateData(data, Params.NAME, ref Name);
			// The Hashtable indexer yields null when the row has no location. The result of
			// Coordinate.Decode joins the change flag like the other fields.
			changed |= Location.Decode(data[Params.LOCATION]);
			changed |= DatabaseTools.UpdateEnum(data, Params.STATE, ref CurrentState);
			changed |= DatabaseTools.UpdateData(data, Params.OWNER_UID, ref OwnerUid);
			changed |= DatabaseTools.UpdateData(data, Params.DURABILITY, ref Durability);
			changed |= DatabaseTools.UpdateData(data, Params.TIMER_END, ref TimerEnd);
			changed |= DatabaseTools.UpdateData(data, Params.UTIME, ref Utime);
			changed |= DatabaseTools.UpdateData(data, Params.AMOUNT, ref Amount);
			changed |= DatabaseTools.UpdateData(data, Params.GATHER_RATE, ref GatherRate);
			changed |= DatabaseTools.UpdateData(data, Params.MTIME, ref Mtime);
			changed |= DatabaseTools.UpdateData(data, Params.CURRENT_TROOP_ID, ref CurrentTroopId);
			// The collections are passed without ref, so Troops and TroopsSort keep their
			// instances and only their contents can change.
			changed |= DatabaseTools.UpdateDictionary(data, Params.TROOPS, Troops);
			changed |= DatabaseTools.UpdateList(data, Params.TROOPS_SORT, TroopsSort);
			changed |= DatabaseTools.UpdateData(data, Params.MAX_TROOPS_COUNT, ref MaxTroopsCount);
			changed |= DatabaseTools.UpdateData(data, Params.LEADER_TROOPS_COUNT, ref LeaderTroopsCount);
			changed |= DatabaseTools.UpdateData(data, Params.TROOPS_CAPACITY, ref BuildingTroopsCapacity);
			// Returns true when any field changed. Each |= runs its call, so every field is read
			// even after the first change.
			return changed;
		}
	}
}
