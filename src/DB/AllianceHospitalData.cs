/*
 * Holds one alliance hospital row and answers questions about wounded troops from it. Decode
 * copies the scalar fields, the stationed marches and the member jobs through DatabaseTools. It
 * then rebuilds the nested healing table by hand, mapping member uid to unit id to an
 * AllianceHospitalHealingData. The count helpers all go through Sum, which adds either the total
 * or the healing field of each unit. The My helpers look up PlayerData.inst.uid in the decoded
 * tables.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// An alliance hospital on the world map ("alliance_hospital"): its state and durability, the
	/// marches building it, and each member's wounded troops and healing job.
	/// </summary>
	public class AllianceHospitalData : BaseData
	{
		public struct Params
		{
			public const string KEY = "alliance_hospital";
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
			public const string TROOPS_SORT = "troops_sort";
			public const string MAX_TROOPS_COUNT = "max_troops_count";
			public const string LEADER_TROOPS_COUNT = "leader_troops_count";
			public const string TROOPS_CAPACITY = "troops_capacity";
			public const string HEALING = "healing";
			public const string JOBS = "jobs";
		}

		/// <summary>
		/// Decode sets CurrentState from the "state" field through DatabaseTools.UpdateEnum.
		/// </summary>
		public enum State
		{
			UNCOMPLETE,
			BUILDING,
			COMPLETE,
			FREEZE
		}

		public long BuildingID;
		public long AllianceID;
		public long ConfigId;
		public string Name = string.Empty;
		public Coordinate Location;
		public State CurrentState;
		public long OwnerUid;
		public long Durability;
		public long TimerEnd;
		public long Utime;
		public long ClearAway;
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
		/// Each member's healing job: uid to job id.
		/// </summary>
		Dictionary<long, long> _jobs = new Dictionary<long, long>();

		/// <summary>
		/// Troops of the stationed marches other than the leader's.
		/// </summary>
		public long CurrentTroopsCountExcludeLeader
		{
			get { return AllianceBuildingTroops.Count(Troops, OwnerUid); }
		}

		/// <summary>
		/// Maps member uid to unit id to wounded-troop record; it is replaced wholesale whenever a
		/// payload carries "healing".
		/// </summary>
		Dictionary<long, Dictionary<string, AllianceHospitalHealingData>> _healing = new Dictionary<long, Dictionary<string, AllianceHospitalHealingData>>();

		/// <summary>
		/// The local player's march stationed here, or 0.
		/// </summary>
		public long MyTroopId
		{
			get
			{
				long marchId;
				// A missing entry gives 0, so callers must treat 0 as meaning no march.
				return Troops.TryGetValue(PlayerData.inst.uid, out marchId) ? marchId : 0;
			}
		}

		/// <summary>
		/// The local player's healing job here, or 0.
		/// </summary>
		public long MyJobId
		{
			get
			{
				long jobId;
				return _jobs.TryGetValue(PlayerData.inst.uid, out jobId) ? jobId : 0;
			}
		}

		/// <summary>
		/// The wounded troops of member uid by unit id, or null when the member has none here.
		/// </summary>
		public Dictionary<string, AllianceHospitalHealingData> GetHealingData(long uid)
		{
			Dictionary<string, AllianceHospitalHealingData> data;
			// An empty inner table is reported as null, so a non-null result always holds at least
			// one unit.
			return _healing.TryGetValue(uid, out data) && data.Count > 0 ? data : null;
		}

		public Dictionary<string, AllianceHospitalHealingData> GetMyHealingData()
		{
			return GetHealingData(PlayerData.inst.uid);
		}

		public long GetMyInjuredTroopCount()
		{
			// Sum maps a null table to 0, so a player without wounded troops here gets 0.
			return Sum(GetMyHealingData(), false);
		}

		public long GetMyHealingTroopCount()
		{
			return Sum(GetMyHealingData(), true);
		}

		/// <summary>
		/// Members with wounded troops here.
		/// </summary>
		public long GetInjuredMemberCount()
		{
			long count = 0;
			foreach (Dictionary<string, AllianceHospitalHealingData> data in _healing.Values)
			{
				// A member counts only if the totals of their units add up to more than 0; a
				// member whose units all total 0 is skipped.
				if (Sum(data, false) > 0)
					++count;
			}
			return count;
		}

		public long GetInjuredTroopCount()
		{
			long count = 0;
			foreach (Dictionary<string, AllianceHospitalHealingData> data in _healing.Values)
				count += Sum(data, false);
			return count;
		}

		/// <summary>
		/// When healing is false it adds each unit's total, and when true it adds its healing
		/// field. For example, units with total 5 and healing 2, and total 3 and healing 0, give 8
		/// and 2.
		/// </summary>
		static long Sum(Dictionary<string, AllianceHospitalHealingData> data, bool healing)
		{
			long count = 0;
			if (data == null)
				return 0;
			foreach (AllianceHospitalHealingData item in data.Values)
				count += healing ? item.healing : item.total;
			return count;
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.BUILDING_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// Decode fails without touching any field when the payload is not a Hashtable or
			// CheckAndResetUpdateTime(updateTime) returns false.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.BUILDING_ID, ref BuildingID);
			changed |= DatabaseTools.UpdateData(data, Params.ALLIANCE_ID, ref AllianceID);
			changed |= DatabaseTools.UpdateData(data, Params.CONFIG_ID, ref ConfigId);
			changed |= DatabaseTools.UpdateData(data, Params.NAME, ref Name);
			changed |= Location.Decode(data[Params.LOCATION]);
			changed |= DatabaseTools.UpdateEnum(data, Params.STATE, ref CurrentState);
			changed |= DatabaseTools.UpdateData(data, Params.OWNER_UID, ref OwnerUid);
			changed |= DatabaseTools.UpdateData(data, Params.DURABILITY, ref Durability);
			changed |= DatabaseTools.UpdateData(data, Params.TIMER_END, ref TimerEnd);
			changed |= DatabaseTools.UpdateData(data, Params.UTIME, ref Utime);
			changed |= DatabaseTools.UpdateData(data, Params.CLEAR_AWAY, ref ClearAway);
			changed |= DatabaseTools.UpdateDictionary(data, Params.TROOPS, Troops);
			changed |= DatabaseTools.UpdateList(data, Params.TROOPS_SORT, TroopsSort);
			changed |= DatabaseTools.UpdateData(data, Params.MAX_TROOPS_COUNT, ref MaxTroopsCount);
			changed |= DatabaseTools.UpdateData(data, Params.LEADER_TROOPS_COUNT, ref LeaderTroopsCount);
			changed |= DatabaseTools.UpdateData(data, Params.TROOPS_CAPACITY, ref BuildingTroopsCapacity);
			changed |= DatabaseTools.UpdateDictionary(data, Params.JOBS, _jobs);
			// A missing or non-Hashtable "healing" leaves _healing as it was. A present one
			// replaces all members, so members absent from it lose their entries.
			Hashtable healing = data[Params.HEALING] as Hashtable;
			if (healing != null)
			{
				_healing.Clear();
				foreach (DictionaryEntry member in healing)
				{
					long uid;
					Hashtable troops = member.Value as Hashtable;
					// A member is skipped when its value is not a Hashtable or
					// DatabaseTools.UpdateData cannot produce a uid from its key.
					if (troops == null || !DatabaseTools.UpdateData(member.Key, out uid))
						continue;
					Dictionary<string, AllianceHospitalHealingData> units = new Dictionary<string, AllianceHospitalHealingData>();
					foreach (DictionaryEntry unit in troops)
					{
						AllianceHospitalHealingData item = new AllianceHospitalHealingData();
						item.Decode(unit.Value as Hashtable);
						// Unit keys are stored in their ToString() form, which is the key type of
						// the inner tables GetHealingData returns.
						units[unit.Key.ToString()] = item;
					}
					_healing[uid] = units;
				}
				// Set whenever "healing" is present, even if the rebuilt table matches the old
				// one.
				changed = true;
			}
			return changed;
		}
	}
}
