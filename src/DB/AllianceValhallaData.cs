/*
 * Holds one hall of valor row decoded from a server Hashtable. Decode copies each payload field
 * into the public fields and reports whether any changed. The troop views answer from Troops and
 * OwnerUID. AllianceValhallaDB creates and re-decodes these objects and keys them by BuildingID.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// An alliance hall of valor on the world map ("alliance_hallvalor"): its state and durability and
	/// the marches building it.
	/// </summary>
	public class AllianceValhallaData : BaseData
	{
		/// <summary>
		/// Payload keys that Decode reads; KEY names the table the rows come from.
		/// </summary>
		public struct Params
		{
			public const string KEY = "alliance_hallvalor";
			public const string BUILDING_ID = "building_id";
			public const string ALLIANCE_ID = "alliance_id";
			public const string CONFIG_ID = "config_id";
			public const string NAME = "name";
			public const string LOCATION = "location";
			public const string STATE = "state";
			public const string OWNER_UID = "owner_uid";
			public const string DURABILITY = "durability";
			public const string TIMER_END = "timer_end";
			public const string UTIME = "utime";
			public const string CLEAR_AWAY = "clear_away";
			public const string TROOPS = "troops";
			public const string MAX_TROOPS_COUNT = "max_troops_count";
			public const string LEADER_TROOPS_COUNT = "leader_troops_count";
			public const string TROOPS_CAPACITY = "troops_capacity";
		}

		/// <summary>
		/// Filled from "state" through DatabaseTools.UpdateEnum, so the payload's value must map
		/// onto one of these members.
		/// </summary>
		public enum State
		{
			UNCOMPLETE,
			BUILDING,
			COMPLETE,
			FREEZE
		}

		/// <summary>
		/// Row key; AllianceValhallaDB refuses to store a row whose BuildingID decodes to 0.
		/// </summary>
		public long BuildingID;
		public long AllianceID;
		public long ConfigId;
		public string Name = string.Empty;
		public Coordinate Location;
		public State CurrentState;
		public long OwnerUID;
		public long Durability;
		public long TimerEND;
		public long Utime;
		public long ClearAway;
		/// <summary>
		/// Marches stationed here: owner uid to march id.
		/// </summary>
		public Dictionary<long, long> Troops = new Dictionary<long, long>();
		public long MaxTroopsCount;
		public long LeaderTroopsCount;
		public long BuildingTroopsCapacity;

		/// <summary>
		/// Troops of the stationed marches other than the leader's.
		/// </summary>
		public long CurrentTroopsCountExcludeLeader
		{
			// The leader excluded is OwnerUID as last decoded.
			get { return AllianceBuildingTroops.Count(Troops, OwnerUID); }
		}

		/// <summary>
		/// The local player's march stationed here, or 0.
		/// </summary>
		public long MyTroopId
		{
			get
			{
				long marchId;
				// A player with no march here gets 0 rather than an error.
				return Troops.TryGetValue(PlayerData.inst.uid, out marchId) ? marchId : 0;
			}
		}

		public static long GetKey(object orgData)
		{
			// A payload without "building_id" gives 0, which the callers treat as no key.
			return DatabaseTools.GetKey(orgData, Params.BUILDING_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// A rejected update time or a non-Hashtable payload leaves the fields untouched and
			// returns false.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			// |= keeps decoding every field after the first change.
			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.BUILDING_ID, ref BuildingID);
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref AllianceID);
			changed |= DatabaseTools.UpdateData(data, Params.CONFIG_ID, ref ConfigId);
			changed |= DatabaseTools.UpdateData(data, Params.NAME, ref Name);
			changed |= Location.Decode(data[Params.LOCATION]);
			// CurrentState is decoded as an enum, unlike the temple, which keeps its state as a
			// string.
			changed |= DatabaseTools.UpdateEnum(data, Params.STATE, ref CurrentState);
			changed |= DatabaseTools.UpdateData(data, Params.OWNER_UID, ref OwnerUID);
			changed |= DatabaseTools.UpdateData(data, Params.DURABILITY, ref Durability);
			changed |= DatabaseTools.UpdateData(data, Params.TIMER_END, ref TimerEND);
			changed |= DatabaseTools.UpdateData(data, Params.UTIME, ref Utime);
			changed |= DatabaseTools.UpdateData(data, Params.CLEAR_AWAY, ref ClearAway);
			changed |= DatabaseTools.UpdateDictionary(data, Params.TROOPS, Troops);
			changed |= DatabaseTools.UpdateData(data, Params.MAX_TROOPS_COUNT, ref MaxTroopsCount);
			changed |= DatabaseTools.UpdateData(data, Params.LEADER_TROOPS_COUNT, ref LeaderTroopsCount);
			changed |= DatabaseTools.UpdateData(data, Params.TROOPS_CAPACITY, ref BuildingTroopsCapacity);
			// True when at least one field changed, so the DB raises its update event only then.
			return changed;
		}
	}
}
