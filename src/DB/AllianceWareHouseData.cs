using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// An alliance warehouse on the world map ("alliance_warehouse"): its state and durability, the
	/// marches building it, and the resources each member stored in it.
	/// </summary>
	public class AllianceWareHouseData : BaseData
	{
		public struct Params
		{
			public const string KEY = "alliance_warehouse";
			public const string WAREHOUSE_ID = "warehouse_id";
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
			public const string CLEAR_AWAY = "clear_away";
			public const string TOTAL_PEOPLE_STORED = "total_people_stored";
			public const string TROOPS = "troops";
			public const string TROOPS_SORT = "troops_sort";
			public const string MAX_TROOPS_COUNT = "max_troops_count";
			public const string LEADER_TROOPS_COUNT = "leader_troops_count";
			public const string TROOPS_CAPACITY = "troops_capacity";
			public const string RESOURCE = "resource";
		}

		public enum State
		{
			UnComplete,
			Building,
			Complete,
			Freeze
		}

		/// <summary>
		/// One member's stored resources.
		/// </summary>
		public class ResourceData
		{
			public long food;
			public long wood;
			public long ore;
			public long sliver;

			/// <summary>
			/// Storage weight of the resources, silver weighing as per the game's rule.
			/// </summary>
			public long TotalWeight
			{
				get { return food + wood + ore + sliver * SILVER_WEIGHT; }
			}

			internal void Decode(Hashtable data)
			{
				DatabaseTools.UpdateData(data, "food", ref food);
				DatabaseTools.UpdateData(data, "wood", ref wood);
				DatabaseTools.UpdateData(data, "ore", ref ore);
				DatabaseTools.UpdateData(data, "silver", ref sliver);
			}
		}

		/// <summary>
		/// One unit of silver weighs as much as this many units of other resources.
		/// </summary>
		const long SILVER_WEIGHT = 4;

		public long WarehouseId;
		public long AllianceId;
		public long WorldId;
		public long ConfigId;
		public string Name = string.Empty;
		public Coordinate Location;
		public State CurrentState;
		public long OwnerUid;
		public long Durability;
		public long TimerEnd;
		public long Utime;
		public long ClearAway;
		public long TotalPeopleStored;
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

		/// <summary>
		/// What each member stored: uid to resources.
		/// </summary>
		public Dictionary<long, ResourceData> Resource = new Dictionary<long, ResourceData>();

		public long MapX
		{
			get { return Location.X; }
		}

		public long MapY
		{
			get { return Location.Y; }
		}

		/// <summary>
		/// The local player's march stationed here, or 0.
		/// </summary>
		public long MyTroopId
		{
			get
			{
				long marchId;
				return Troops.TryGetValue(PlayerData.inst.uid, out marchId) ? marchId : 0;
			}
		}

		public long TotalResourceWeightStored
		{
			get
			{
				long weight = 0;
				foreach (ResourceData data in Resource.Values)
					weight += data.TotalWeight;
				return weight;
			}
		}

		/// <summary>
		/// What member uid stored; an empty record when nothing.
		/// </summary>
		public ResourceData getResourceDataByUserId(long uid)
		{
			ResourceData data;
			return Resource.TryGetValue(uid, out data) ? data : new ResourceData();
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.WAREHOUSE_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.WAREHOUSE_ID, ref WarehouseId);
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref AllianceId);
			changed |= DatabaseTools.UpdateData(data, Params.WORLD_ID, ref WorldId);
			changed |= DatabaseTools.UpdateData(data, Params.CONFIG_ID, ref ConfigId);
			changed |= DatabaseTools.UpdateData(data, Params.NAME, ref Name);
			changed |= Location.Decode(data[Params.LOCATION]);
			changed |= DatabaseTools.UpdateEnum(data, Params.STATE, ref CurrentState);
			changed |= DatabaseTools.UpdateData(data, Params.OWNER_UID, ref OwnerUid);
			changed |= DatabaseTools.UpdateData(data, Params.DURABILITY, ref Durability);
			changed |= DatabaseTools.UpdateData(data, Params.TIMER_END, ref TimerEnd);
			changed |= DatabaseTools.UpdateData(data, Params.UTIME, ref Utime);
			changed |= DatabaseTools.UpdateData(data, Params.CLEAR_AWAY, ref ClearAway);
			changed |= DatabaseTools.UpdateData(data, Params.TOTAL_PEOPLE_STORED, ref TotalPeopleStored);
			changed |= DatabaseTools.UpdateDictionary(data, Params.TROOPS, Troops);
			changed |= DatabaseTools.UpdateList(data, Params.TROOPS_SORT, TroopsSort);
			changed |= DatabaseTools.UpdateData(data, Params.MAX_TROOPS_COUNT, ref MaxTroopsCount);
			changed |= DatabaseTools.UpdateData(data, Params.LEADER_TROOPS_COUNT, ref LeaderTroopsCount);
			changed |= DatabaseTools.UpdateData(data, Params.TROOPS_CAPACITY, ref BuildingTroopsCapacity);
			Hashtable resource = data[Params.RESOURCE] as Hashtable;
			if (resource != null)
			{
				Resource.Clear();
				foreach (DictionaryEntry entry in resource)
				{
					long uid;
					Hashtable stored = entry.Value as Hashtable;
					if (stored == null || !DatabaseTools.UpdateData(entry.Key, out uid))
						continue;
					ResourceData item = new ResourceData();
					item.Decode(stored);
					Resource[uid] = item;
				}
				changed = true;
			}
			return changed;
		}
	}
}
