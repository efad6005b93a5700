/*
 * Holds the client copy of one alliance fortress row and refreshes it from server hashtables. A
 * store calls GetKey to find the row's fortress id, then calls Decode to copy each field present
 * in the payload, and Decode reports whether anything changed. The derived properties read only
 * decoded fields: garrison counts come from Troops or AcTroops with the leader's uid left out, and
 * the ore loss rate depends on who holds the fortress in alliance war.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// An alliance fortress on the world map ("alliance_fortress"): its owner, durability and state,
	/// the marches defending it and, during alliance war, the ore and troops of the alliance holding
	/// it.
	/// </summary>
	public class AllianceFortressData : BaseData
	{
		/// <summary>
		/// Payload keys read by Decode; each constant names one field in the server hashtable.
		/// </summary>
		public struct Params
		{
			public const string KEY = "alliance_fortress";
			public const string FORTRESS_ID = "fortress_id";
			public const string ALLIANCE_ID = "alliance_id";
			public const string CONFIG_ID = "config_id";
			public const string NAME = "name";
			public const string LOCATION = "location";
			public const string STATE = "state";
			public const string OWNER_UID = "owner_uid";
			public const string OWNER_ALLIANCE_ID = "owner_alliance_id";
			public const string DURABILITY = "durability";
			public const string UPDATE_DURATION_TIME = "update_duration_time";
			public const string FINISH_TIME = "finish_time";
			public const string CREATE_TIME = "create_time";
			public const string TROOPS = "troops";
			public const string TROOPS_SORT = "troops_sort";
			public const string MAX_TROOPS_COUNT = "max_troops_count";
			public const string LEADER_TROOPS_COUNT = "leader_troops_count";
			public const string TROOPS_CAPACITY = "troops_capacity";
			public const string BENEFITS = "benefits";
			public const string AC_OWNER_UID = "ac_owner_uid";
			public const string AC_OWNER_ALLIANCE_ID = "ac_owner_alliance_id";
			public const string AC_TROOPS = "ac_troops";
			public const string AC_ORE = "ac_ore";
			public const string AC_OWNER_LOOT_ORE = "ac_owner_loot_ore";
			public const string ORE_ROB_SPEED = "ore_rob_speed";
		}

		/// <summary>
		/// This is the row key: GetKey reads the same FORTRESS_ID field before Decode runs, so the
		/// two must agree.
		/// </summary>
		public long fortressId;
		/// <summary>
		/// GetOreLostSpeed compares this with AcOwnerAllianceID to tell whether the alliance-war
		/// holder is another alliance.
		/// </summary>
		public long allianceId;
		public long ConfigId;
		public string Name = string.Empty;
		public Coordinate Location;
		/// <summary>
		/// "unComplete", "building", "defending", "unDefend", "repairing", "demolishing" or "broken".
		/// </summary>
		public string State = string.Empty;
		public long OwnerUid;
		public long OwnerAllianceID;
		public long Durability;
		public long UpdateDurationTime;
		public long FinishTime;
		public long CreateTime;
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
		/// Filled from the "troops_capacity" key, not from a key that matches its own name.
		/// </summary>
		public long BuildingTroopsCapacity;
		public Dictionary<long, float> Benefits = new Dictionary<long, float>();
		/// <summary>
		/// The Ac fields describe the alliance-war holder and are kept apart from OwnerUid,
		/// OwnerAllianceID and Troops.
		/// </summary>
		public long AcOwnerUid;
		public long AcOwnerAllianceID;
		public Dictionary<long, long> AcTroops = new Dictionary<long, long>();
		public long AcOre;
		public long AcOwnerLootOre;
		public long OreRobSpeed;

		public bool IsComplete
		{
			// Only the two listed states count as incomplete, so any other string, including one
			// outside the documented states, makes IsComplete true.
			get { return State != "unComplete" && State != "building"; }
		}

		/// <summary>
		/// Troops of the stationed marches other than the leader's.
		/// </summary>
		public long CurrentTroopsCountExcludeLeader
		{
			get { return AllianceBuildingTroops.Count(Troops, OwnerUid); }
		}

		/// <summary>
		/// Troops of the stationed marches other than the leader's.
		/// </summary>
		public long CurrentACTroopsCountExcludeLeader
		{
			// Same count as above, but over AcTroops, with AcOwnerUid's march left out.
			get { return AllianceBuildingTroops.Count(AcTroops, AcOwnerUid); }
		}

		/// <summary>
		/// Ore per second the fortress loses while another alliance holds it in alliance war.
		/// </summary>
		public long GetOreLostSpeed()
		{
			// All three tests must hold. With allianceId 7, AcOwnerAllianceID 9 and two entries in
			// AcTroops, the result is OreRobSpeed. If AcOwnerAllianceID is 7 or 0, or AcTroops is
			// empty, the result is 0.
			return AcTroops.Count > 0 && AcOwnerAllianceID != 0 && AcOwnerAllianceID != allianceId ? OreRobSpeed : 0;
		}

		/// <summary>
		/// Reads only the fortress id, so a store can find the row before decoding the whole
		/// payload.
		/// </summary>
		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.FORTRESS_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			// If the payload is not a Hashtable, or CheckAndResetUpdateTime rejects updateTime,
			// every field stays untouched and Decode returns false.
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			// The |= operator does not short-circuit, so every field decodes even after an earlier
			// one reports a change; changed ends true if any field changed.
			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.FORTRESS_ID, ref fortressId);
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref allianceId);
			changed |= DatabaseTools.UpdateData(data, Params.CONFIG_ID, ref ConfigId);
			changed |= DatabaseTools.UpdateData(data, Params.NAME, ref Name);
			changed |= Location.Decode(data[Params.LOCATION]);
			changed |= DatabaseTools.UpdateData(data, Params.STATE, ref State);
			changed |= DatabaseTools.UpdateData(data, Params.OWNER_UID, ref OwnerUid);
			changed |= DatabaseTools.UpdateData(data, Params.OWNER_ALLIANCE_ID, ref OwnerAllianceID);
			changed |= DatabaseTools.UpdateData(data, Params.DURABILITY, ref Durability);
			changed |= DatabaseTools.UpdateData(data, Params.UPDATE_DURATION_TIME, ref UpdateDurationTime);
			changed |= DatabaseTools.UpdateData(data, Params.FINISH_TIME, ref FinishTime);
			changed |= DatabaseTools.UpdateData(data, Params.CREATE_TIME, ref CreateTime);
			// Collections are passed without ref, so each field keeps the same collection object
			// and outside references to Troops, TroopsSort, Benefits or AcTroops see the decoded
			// contents.
			changed |= DatabaseTools.UpdateDictionary(data, Params.TROOPS, Troops);
			changed |= DatabaseTools.UpdateList(data, Params.TROOPS_SORT, TroopsSort);
			changed |= DatabaseTools.UpdateData(data, Params.MAX_TROOPS_COUNT, ref MaxTroopsCount);
			changed |= DatabaseTools.UpdateData(data, Params.LEADER_TROOPS_COUNT, ref LeaderTroopsCount);
			changed |= DatabaseTools.UpdateData(data, Params.TROOPS_CAPACITY, ref BuildingTroopsCapacity);
			changed |= DatabaseTools.UpdateDictionary(data, Params.BENEFITS, Benefits);
			changed |= DatabaseTools.UpdateData(data, Params.AC_OWNER_UID, ref AcOwnerUid);
			changed |= DatabaseTools.UpdateData(data, Params.AC_OWNER_ALLIANCE_ID, ref AcOwnerAllianceID);
			changed |= DatabaseTools.UpdateDictionary(data, Params.AC_TROOPS, AcTroops);
			changed |= DatabaseTools.UpdateData(data, Params.AC_ORE, ref AcOre);
			changed |= DatabaseTools.UpdateData(data, Params.AC_OWNER_LOOT_ORE, ref AcOwnerLootOre);
			changed |= DatabaseTools.UpdateData(data, Params.ORE_ROB_SPEED, ref OreRobSpeed);
			return changed;
		}
	}
}
