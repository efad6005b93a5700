using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// An alliance portal on the world map ("alliance_portal"): its state and durability, the marches
	/// building it, and the energy members donated to summon the alliance boss.
	/// </summary>
	public class AlliancePortalData : BaseData
	{
		public struct Params
		{
			public const string KEY = "alliance_portal";
			public const string PORTAL_ID = "portal_id";
			public const string ALLIANCE_ID = "alliance_id";
			public const string WORLD_ID = "world_id";
			public const string CONFIG_ID = "config_id";
			public const string NAME = "name";
			public const string LOCATION = "location";
			public const string STATE = "state";
			public const string OWNER_UID = "owner_uid";
			public const string DURABILITY = "durability";
			public const string TIMER_END = "timer_end";
			public const string UTIME = "utime";
			public const string CURRENT_ENERGY = "current_energy";
			public const string CD_TIME = "cd_time";
			public const string BOSS_ID = "boss_id";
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

		/// <summary>
		/// Where the alliance boss summon stands; worked out from the portal and the boss.
		/// </summary>
		public enum BossSummonState
		{
			INVALID,
			COOLING_DOWN,
			COOLING_DOWN_OVER,
			CAN_ACTIVATE,
			ACTIVATED,
			ACTIVATED_TO_RALLY
		}

		public long PortalId;
		public long AllianceId;
		public long WorldId;
		public long ConfigId;
		public string Name = string.Empty;
		public Coordinate Location;
		public State CurrentState;
		public long OwnerUid;
		public long Durability;
		public long TimerEnd;
		public long UTime;
		public long CurrentEnergy;
		/// <summary>
		/// Server time the boss summon cools down until.
		/// </summary>
		public long CDTime;
		public long BossId;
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
		public long BuildingTroopsCapacity;

		/// <summary>
		/// Troops of the stationed marches other than the leader's.
		/// </summary>
		public long CurrentTroopsCountExcludeLeader
		{
			get { return AllianceBuildingTroops.Count(Troops, OwnerUid); }
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.PORTAL_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.PORTAL_ID, ref PortalId);
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref AllianceId);
			changed |= DatabaseTools.UpdateData(data, Params.WORLD_ID, ref WorldId);
			changed |= DatabaseTools.UpdateData(data, Params.CONFIG_ID, ref ConfigId);
			changed |= DatabaseTools.UpdateData(data, Params.NAME, ref Name);
			changed |= Location.Decode(data[Params.LOCATION]);
			changed |= DatabaseTools.UpdateEnum(data, Params.STATE, ref CurrentState);
			changed |= DatabaseTools.UpdateData(data, Params.OWNER_UID, ref OwnerUid);
			changed |= DatabaseTools.UpdateData(data, Params.DURABILITY, ref Durability);
			changed |= DatabaseTools.UpdateData(data, Params.TIMER_END, ref TimerEnd);
			changed |= DatabaseTools.UpdateData(data, Params.UTIME, ref UTime);
			changed |= DatabaseTools.UpdateData(data, Params.CURRENT_ENERGY, ref CurrentEnergy);
			changed |= DatabaseTools.UpdateData(data, Params.CD_TIME, ref CDTime);
			changed |= DatabaseTools.UpdateData(data, Params.BOSS_ID, ref BossId);
			changed |= DatabaseTools.UpdateDictionary(data, Params.TROOPS, Troops);
			changed |= DatabaseTools.UpdateList(data, Params.TROOPS_SORT, TroopsSort);
			changed |= DatabaseTools.UpdateData(data, Params.MAX_TROOPS_COUNT, ref MaxTroopsCount);
			changed |= DatabaseTools.UpdateData(data, Params.LEADER_TROOPS_COUNT, ref LeaderTroopsCount);
			changed |= DatabaseTools.UpdateData(data, Params.TROOPS_CAPACITY, ref BuildingTroopsCapacity);
			return changed;
		}
	}
}
