using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DB
{
	/// <summary>
	/// One march on the world map as the server sends it in "march": who sends it where, its
	/// troops, dragon and legends, its type and state, and the times of its current leg.
	/// </summary>
	public class MarchData : BaseData
	{
		public struct Params
		{
			public const string KEY = "march";
			public const string MARCH_ID = "march_id";
			public const string TYPE = "type";
			public const string STATE = "state";
			public const string OWNER_UID = "owner_uid";
			public const string OWNER_ALLIANCE_ID = "owner_alliance_id";
			public const string OWNER_NAME = "owner_name";
			public const string OWNER_LOCATION = "owner_location";
			public const string START_LOCATION = "start_location";
			public const string END_LOCATION = "end_location";
			public const string TARGET_LOCATION = "target_location";
			public const string TARGET_UID = "target_uid";
			public const string TARGET_ALLIANCE_ID = "target_alliance_id";
			public const string TARGET_CITY_ID = "target_city_id";
			public const string START_TIME = "start_time";
			public const string END_TIME = "end_time";
			public const string JOB_ID = "job_id";
			public const string RALLY_ID = "rally_id";
			public const string TROOPS = "troops";
			public const string DRAGON_ID = "dragon_id";
			public const string DRAGON = "dragon";
			public const string WITH_DRAGON = "with_dragon";
			public const string LEGENDS = "legends";
			public const string BATTLE_LOG = "battle_log";
			public const string IS_AC = "is_ac";
			public const string SUPER_DEFEND = "super_defend";
		}

		public enum MarchType
		{
			none,
			attack,
			city_attack,
			encamp,
			encamp_attack,
			gather,
			gather_attack,
			monster_attack,
			world_boss_attack,
			scout,
			trade,
			reinforce,
			rally,
			rally_attack,
			gve_rally,
			gve_rally_attack,
			rab_rally_attack,
			fortress_attack,
			fortress_reinforce,
			temple_attack,
			temple_reinforce,
			wonder_attack,
			wonder_reinforce,
			alliance_city_build
		}

		/// <summary>
		/// Bit flags, so screens can test a march against a set of states.
		/// </summary>
		[Flags]
		public enum MarchState
		{
			invalid = 0,
			marching = 1 << 0,
			returning = 1 << 1,
			attacking = 1 << 2,
			fighting = 1 << 3,
			gathering = 1 << 4,
			encamping = 1 << 5,
			reinforcing = 1 << 6,
			defending = 1 << 7,
			scouting = 1 << 8,
			trading = 1 << 9,
			rallying = 1 << 10,
			rally_waiting = 1 << 11,
			retreat = 1 << 12,
			done = 1 << 13,
			ON_RETREAT_WAIT = 1 << 14,
			ON_RETREAT_MARCH = 1 << 15,
			ON_STAY = 1 << 16
		}

		/// <summary>
		/// Tiles a unit of speed 1 covers in a minute; march speeds are tiles per minute.
		/// </summary>
		const float SECONDS_PER_MINUTE = 60f;
		/// <summary>
		/// Speed of a trade caravan, in tiles per minute.
		/// </summary>
		const float TRADE_SPEED = 10f;

		public long marchId;
		public MarchType type = MarchType.none;
		public MarchState state = MarchState.invalid;
		public long ownerUid;
		public long ownerAllianceId;
		public string ownerUserName = string.Empty;
		public Coordinate ownerLocation;
		public Coordinate startLocation;
		public Coordinate endLocation;
		public Coordinate targetLocation;
		public long targetUid;
		public long targetAllianceId;
		public long targetCityId;
		public long startTime;
		public long endTime;
		public TimeDuration timeDuration = new TimeDuration();
		public long jobId;
		public long rallyId;
		public TroopsInfo troopsInfo = new TroopsInfo();
		public long dragonId;
		public DragonInfo dragon;
		public bool withDragon;
		public ArrayList legends;
		public Hashtable battleLog;
		public bool IsAcMarch;
		/// <summary>The march leads a paid stronger defense of the building it holds.</summary>
		public bool superDefend;

		/// <summary>
		/// Seconds a march at speed takes between two tiles.
		/// </summary>
		public static int CalcMarchTime(Coordinate from, Coordinate to, float speed, bool targetIsCity)
		{
			if (speed <= 0)
				return 0;
			// A city covers its tile and the row below; marches to a city stop at that bottom row.
			long targetY = targetIsCity ? to.Y + 1 : to.Y;
			float dx = to.X - from.X;
			float dy = targetY - from.Y;
			float distance = Mathf.Sqrt(dx * dx + dy * dy);
			return Mathf.CeilToInt(distance / speed * SECONDS_PER_MINUTE);
		}

		/// <summary>
		/// Seconds a trade caravan takes between two cities.
		/// </summary>
		public static int CalcTradeTime(Coordinate from, Coordinate to)
		{
			return CalcMarchTime(from, to, TRADE_SPEED, true);
		}

		public bool IsReturn
		{
			get { return state == MarchState.returning; }
		}

		/// <summary>
		/// On the way out to its target.
		/// </summary>
		public bool IsExpedition
		{
			get { return state == MarchState.marching; }
		}

		public bool IsNpcMarch
		{
			get { return ConfigManager.inst.DB_NPC != null && ConfigManager.inst.DB_NPC.GetDataByUid(ownerUid) != null; }
		}

		/// <summary>
		/// A plain attack on a player's city, camp or gathering troops.
		/// </summary>
		public bool isNormalAttack
		{
			get
			{
				return type == MarchType.attack || type == MarchType.city_attack || type == MarchType.encamp_attack
					|| type == MarchType.gather_attack;
			}
		}

		public string loc_marchState
		{
			get { return Utils.XLAT("march_state_" + state.ToString()); }
		}

		/// <summary>
		/// The map the march moves on.
		/// </summary>
		public DynamicMapData MapData
		{
			get { return MapUtils.IsPitWorld(startLocation.K) ? PitMapData.MapData : PVPMapData.MapData; }
		}

		/// <summary>
		/// Aimed at a wonder or one of its towers.
		/// </summary>
		public bool IsWonderOrTower
		{
			get
			{
				TileData tile = MapData == null ? null : MapData.GetReferenceAt(targetLocation);
				return tile != null && (tile.TileType == TileType.Wonder || tile.TileType == TileType.WonderTower);
			}
		}

		public bool IsSuperRally()
		{
			if (rallyId == 0)
				return false;
			RallyData rally = DBManager.inst.DB_Rally.Get(rallyId);
			return rally != null && rally.IsSuperRally();
		}

		public bool IsSuperDefend()
		{
			return superDefend;
		}

		public bool HasPhantomDragon()
		{
			return withDragon && dragon != null && dragon.phantomEndTime > NetServerTime.inst.ServerTimestamp;
		}

		public bool HasRealDragon()
		{
			return withDragon && !HasPhantomDragon();
		}

		/// <summary>
		/// What the march's troops can carry.
		/// </summary>
		public long CalculateTroopLoad()
		{
			long load = 0;
			if (troopsInfo.troops == null)
				return 0;
			foreach (Unit unit in troopsInfo.troops.Values)
				load += unit.GatherCapacity();
			return load;
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.MARCH_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.MARCH_ID, ref marchId);
			MarchType newType;
			if (DatabaseTools.UpdateData(data, Params.TYPE, out newType) && newType != type)
			{
				type = newType;
				changed = true;
			}
			MarchState newState;
			if (DatabaseTools.UpdateData(data, Params.STATE, out newState) && newState != state)
			{
				state = newState;
				changed = true;
			}
			changed |= DatabaseTools.UpdateData(data, Params.OWNER_UID, ref ownerUid);
			changed |= DatabaseTools.UpdateData(data, Params.OWNER_ALLIANCE_ID, ref ownerAllianceId);
			changed |= DatabaseTools.UpdateData(data, Params.OWNER_NAME, ref ownerUserName);
			changed |= ownerLocation.Decode(data[Params.OWNER_LOCATION]);
			changed |= startLocation.Decode(data[Params.START_LOCATION]);
			changed |= endLocation.Decode(data[Params.END_LOCATION]);
			changed |= targetLocation.Decode(data[Params.TARGET_LOCATION]);
			changed |= DatabaseTools.UpdateData(data, Params.TARGET_UID, ref targetUid);
			changed |= DatabaseTools.UpdateData(data, Params.TARGET_ALLIANCE_ID, ref targetAllianceId);
			changed |= DatabaseTools.UpdateData(data, Params.TARGET_CITY_ID, ref targetCityId);
			changed |= DatabaseTools.UpdateData(data, Params.START_TIME, ref startTime);
			changed |= DatabaseTools.UpdateData(data, Params.END_TIME, ref endTime);
			timeDuration.Set(startTime, endTime);
			changed |= DatabaseTools.UpdateData(data, Params.JOB_ID, ref jobId);
			changed |= DatabaseTools.UpdateData(data, Params.RALLY_ID, ref rallyId);
			if (data.ContainsKey(Params.TROOPS))
				changed |= troopsInfo.Decode(data[Params.TROOPS]);
			changed |= DatabaseTools.UpdateData(data, Params.DRAGON_ID, ref dragonId);
			changed |= DatabaseTools.UpdateData(data, Params.WITH_DRAGON, ref withDragon);
			if (data[Params.DRAGON] is Hashtable)
			{
				if (dragon == null)
					dragon = new DragonInfo();
				changed |= dragon.Decode(data[Params.DRAGON]);
			}
			changed |= DatabaseTools.UpdateData(data, Params.LEGENDS, ref legends);
			changed |= DatabaseTools.UpdateData(data, Params.BATTLE_LOG, ref battleLog);
			changed |= DatabaseTools.UpdateData(data, Params.IS_AC, ref IsAcMarch);
			changed |= DatabaseTools.UpdateData(data, Params.SUPER_DEFEND, ref superDefend);
			return changed;
		}
	}
}
