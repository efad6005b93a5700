using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A tower around a kingdom's wonder ("wonder_tower"): its holder, state and the marches in it.
	/// </summary>
	public class WonderTowerData : BaseData
	{
		public struct Params
		{
			public const string WORLD_ID = "world_id";
			public const string NAME = "name";
			public const string STATE = "state";
			public const string STATE_CHANGE_TIME = "state_change_time";
			public const string OWNER_UID = "owner_uid";
			public const string OWNER_ALLIANCE_ID = "owner_alliance_id";
			public const string TROOPS = "troops";
			public const string MAX_TROOPS_COUNT = "max_troops_count";
			public const string LEADER_TROOPS_COUNT = "leader_troops_count";
			public const string TOWER_ID = "tower_id";
		}

		public long WORLD_ID;
		public string Name = string.Empty;
		/// <summary>
		/// "unOpen", "protected" or "fighting".
		/// </summary>
		public string State = string.Empty;
		public long StateChangeTime;
		public long OWNER_UID;
		public long OWNER_ALLIANCE_ID;
		/// <summary>
		/// Marches stationed here: owner uid to march id.
		/// </summary>
		public Dictionary<long, long> Troops = new Dictionary<long, long>();
		public long MaxTroopsCount;
		public long LeaderTroopsCount;
		public long TOWER_ID;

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

		/// <summary>
		/// Troops of all the stationed marches.
		/// </summary>
		public long CurrentTroopsCount
		{
			get { return AllianceBuildingTroops.Count(Troops, 0); }
		}

		/// <summary>
		/// Troops of the stationed marches other than the holder's.
		/// </summary>
		public long CurrentTroopsCountExcludeLeader
		{
			get { return AllianceBuildingTroops.Count(Troops, OWNER_UID); }
		}

		/// <summary>
		/// The peace shield shows while the building is protected.
		/// </summary>
		public bool CanShowPeaceShield
		{
			get { return State == "protected"; }
		}

		public static long GetKey(object orgData)
		{
			Hashtable data = orgData as Hashtable;
			long worldId = 0;
			long towerId = 0;
			DatabaseTools.UpdateData(data, Params.WORLD_ID, ref worldId);
			DatabaseTools.UpdateData(data, Params.TOWER_ID, ref towerId);
			return towerId == 0 ? 0 : WonderTowerDB.GetKey(towerId, worldId);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.WORLD_ID, ref WORLD_ID);
			changed |= DatabaseTools.UpdateData(data, Params.NAME, ref Name);
			changed |= DatabaseTools.UpdateData(data, Params.STATE, ref State);
			changed |= DatabaseTools.UpdateData(data, Params.STATE_CHANGE_TIME, ref StateChangeTime);
			changed |= DatabaseTools.UpdateData(data, Params.OWNER_UID, ref OWNER_UID);
			changed |= DatabaseTools.UpdateData(data, Params.OWNER_ALLIANCE_ID, ref OWNER_ALLIANCE_ID);
			changed |= DatabaseTools.UpdateDictionary(data, Params.TROOPS, Troops);
			changed |= DatabaseTools.UpdateData(data, Params.MAX_TROOPS_COUNT, ref MaxTroopsCount);
			changed |= DatabaseTools.UpdateData(data, Params.LEADER_TROOPS_COUNT, ref LeaderTroopsCount);
			changed |= DatabaseTools.UpdateData(data, Params.TOWER_ID, ref TOWER_ID);
			return changed;
		}
	}
}
