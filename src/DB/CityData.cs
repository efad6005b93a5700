/*
 * Holds one city row from the server and rebuilds it in place through Decode. Decode first asks
 * BaseData to accept the update time, then reads every field it finds and returns whether anything
 * changed. Keys missing from the payload leave their fields as they were, so partial updates work.
 * Decode also sets the TroopsChanged flag, and CityDB.Update reads that flag straight after the
 * call to fire onCityTroopChanged; the next Decode clears it again. The artifact helpers join the
 * city's artifact ids with the artifact config, the lord's HeroData and the world's ArtifactData
 * rows.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One city as the server sends it in "city"/"user_city": where it stands, its level,
	/// resources, troops, wounded, saved armies, artifacts and shields.
	/// </summary>
	public class CityData : BaseData
	{
		public struct Params
		{
			public const string KEY = "city";
			public const string CITY_ID = "city_id";
			public const string UID = "uid";
			public const string NAME = "name";
			public const string LOCATION = "location";
			public const string LAST_LOCATION = "last_location";
			public const string LEVEL = "level";
			public const string STATE = "state";
			public const string MARCH_SLOT = "march_slot";
			public const string SET_MARCH_SLOT = "set_march_slot";
			/// <summary>
			/// The saved-army table; its inner "troops" key is MARCH_SET_TROOPS, read only inside
			/// each saved army and never confused with the city's own TROOPS.
			/// </summary>
			public const string MARCH_SET = "troop_marshalling";
			public const string MARCH_SET_TROOPS = "troops";
			public const string MARCH_SET_DRAGON = "is_dragon_in";
			public const string ALERT_SHIELD_START_TIME = "alert_shield_start_time";
			public const string BLOCK_INFO = "block_info";
			public const string PLOTS_INFO = "plots_info";
			public const string RESOURCES = "resources";
			public const string TROOPS = "troops";
			public const string TOTAL_TROOPS = "total_troops";
			public const string CHAPEL_TROOPS = "chapel_troops";
			public const string HOSPITAL_TROOPS = "hospital_troops";
			public const string KINGDOM_TROOPS = "kingdom_troops";
			public const string BUILDINGS = "buildings";
			public const string LEVEL_STRONGHOLD = "level_stronghold";
			public const string LEVEL_EMBASSY = "level_embassy";
			public const string ARTIFACTS = "artifacts";
			public const string ARTIFACTS_LIMITED = "artifacts_limited";
			public const string KILL_SKILL_END_TIME = "kill_skill_end_time";
			public const string PEACE_SHIELD_JOB_ID = "peace_shield_job_id";
			public const string ALERT_SHIELD_JOB_ID = "alert_shield_job_id";
			public const string PEACE_SHIELD_CD_TIME = "peace_shield_cd_time";
			public const string ALERT_SHIELD_CD_TIME = "alert_shield_cd_time";
			public const string BLESSING = "blessing";
			public const string BLESSING_UTIME = "blessing_utime";
			public const string DEFENSE_VALUE = "defense_value";
			public const string CLEAR_AWAY = "clear_away";
			public const string TRIGGER_CLEAR_AWAY = "trigger_clear_away";
			public const string TRIGGER_ANTI_CLEAR_AWAY = "trigger_anti_clear_away";
			public const string IN_FORTRESS_ID = "in_fortress_id";
			public const string KINGDOM_HOSPITAL_HEAL_JOB = "kingdom_hospital_heal_job";
			public const string DECORATION = "decoration";
		}

		/// <summary>
		/// How the city looks on the map after fights.
		/// </summary>
		public enum State
		{
			normal,
			smoke,
			onfire
		}

		/// <summary>
		/// A saved army: the troops and whether the dragon goes along.
		/// </summary>
		public class MarchSetData
		{
			public Dictionary<string, int> troops = new Dictionary<string, int>();
			public bool isDragonIn;
			/// <summary>
			/// Set to the received hashtable itself at decode time, so GetOrginData hands out that
			/// same object and a caller who edits it edits the stored one.
			/// </summary>
			internal Hashtable orgData;

			/// <summary>
			/// The saved army as the server sent it, to send it back unchanged.
			/// </summary>
			public Hashtable GetOrginData()
			{
				return orgData;
			}
		}

		/// <summary>
		/// Levels of the buildings other players' screens show.
		/// </summary>
		public class BuildingLevels
		{
			public long level_stronghold;
			public long level_embassy;
		}

		public long cityId;
		public long uid;
		public string cityName = string.Empty;
		/// <summary>
		/// A zero location means the city has not been placed yet; Decode uses this to tell a first
		/// placement from a move.
		/// </summary>
		public Coordinate cityLocation;
		public Coordinate lastCityLocation;
		public long level;
		public State state = State.normal;
		public int marchSlot;
		public CityResourceInfo resources = new CityResourceInfo();
		public CityTroopsInfo cityTroops = new CityTroopsInfo();
		public CityTroopsInfo totalTroops = new CityTroopsInfo();
		public CityTroopsInfo chapelTroops = new CityTroopsInfo();
		public CityHealingTroopsInfo hospitalTroops = new CityHealingTroopsInfo();
		public CityHealingTroopsInfo kingdomTroops = new CityHealingTroopsInfo();
		public BuildingLevels buildings = new BuildingLevels();
		public List<int> Artifacts = new List<int>();
		public Dictionary<long, ArtifactLimitedData> ArtifactsLimited = new Dictionary<long, ArtifactLimitedData>();
		public Dictionary<int, long> KillSkillEndTime = new Dictionary<int, long>();
		public long peaceShieldJobId;
		public long alertShieldJobId;
		public long alertShieldStartTime;
		/// <summary>
		/// Flags of the city's blocked features, e.g. {"key": "1"}.
		/// </summary>
		public Hashtable blockInfo;
		/// <summary>
		/// The unlocked super plots: slot id to "1".
		/// </summary>
		public Hashtable plotsInfo;
		/// <summary>
		/// Set when the city moved; the teleport effect clears it once played.
		/// </summary>
		public bool isLocationChanged;
		public long peaceShieldCdTime;
		public long alertShieldCdTime;
		public double blessing;
		public double blessingUTime;
		public double defenseValue;
		public long clearAway;
		public bool triggerClearAway;
		public bool triggerAntiClearAway;
		public long in_fortress_id;
		public long kingdomHospitalHealJob;
		public string decoration = string.Empty;
		/// <summary>
		/// Set by the client while the city's teleport plays on the map.
		/// </summary>
		public bool teleporting;

		/// <summary>
		/// _setMarchSlot comes from "set_march_slot"; _marchSets is keyed by the slot numbers the
		/// server uses as keys, not by position.
		/// </summary>
		int _setMarchSlot;
		Dictionary<int, MarchSetData> _marchSets = new Dictionary<int, MarchSetData>();
		/// <summary>
		/// Cleared at the start of every Decode, so it only ever describes the most recent accepted
		/// payload.
		/// </summary>
		bool _troopsChanged;

		/// <summary>
		/// Whether the last decode changed the troops in the city.
		/// </summary>
		internal bool TroopsChanged
		{
			get { return _troopsChanged; }
		}

		public long LeftPeaceShieldCdTime
		{
			get
			{
				// The cooldown field is an absolute server timestamp, so the remaining time is the
				// difference clamped at zero: cd 1000 and now 940 give 60, while now 1010 gives 0.
				long left = peaceShieldCdTime - NetServerTime.inst.ServerTimestamp;
				return left > 0 ? left : 0;
			}
		}

		public long LeftPeaceShieldAlertCdTime
		{
			get
			{
				long left = alertShieldCdTime - NetServerTime.inst.ServerTimestamp;
				return left > 0 ? left : 0;
			}
		}

		/// <summary>
		/// How many saved armies the city may keep.
		/// </summary>
		public int GetSetMarchSlot()
		{
			return _setMarchSlot;
		}

		/// <summary>
		/// The saved army in slot index (from 1), or null when the slot is empty.
		/// </summary>
		public MarchSetData GetMarchSetData(int index)
		{
			MarchSetData data;
			_marchSets.TryGetValue(index, out data);
			return data;
		}

		/// <summary>
		/// The city's artifacts for the given slot that its lord does not wear.
		/// </summary>
		public List<int> GetAllUnequipedArtifacts(int slotIndex)
		{
			List<int> result = new List<int>();
			// With no HeroData for the city's uid, nothing counts as worn, so every artifact
			// matching the slot is returned.
			HeroData hero = DBManager.inst.DB_hero.Get(uid);
			for (int i = 0; i < Artifacts.Count; ++i)
			{
				ArtifactInfo info = ConfigManager.inst.DB_Artifact.Get(Artifacts[i]);
				// Ids missing from the artifact config and artifacts for other slots are skipped.
				if (info == null || info.position != slotIndex)
					continue;
				if (hero != null && hero.IsArtifactEquiped(Artifacts[i]))
					continue;
				result.Add(Artifacts[i]);
			}
			return result;
		}

		/// <summary>
		/// The id of the city's artifact with the given effect, or 0.
		/// </summary>
		public long GetSpecificArtifact(string effect)
		{
			for (int i = 0; i < Artifacts.Count; ++i)
			{
				ArtifactInfo info = ConfigManager.inst.DB_Artifact.Get(Artifacts[i]);
				// The argument may be either an active effect name or a config id string; the
				// first artifact in list order that matches wins.
				if (info != null && (info.activeEffect == effect || info.id == effect))
					return Artifacts[i];
			}
			return 0;
		}

		/// <summary>
		/// The city owns the artifact and it is not cooling down.
		/// </summary>
		public bool HasAvailableArtifact(long artifactId)
		{
			// Artifacts stores ints, so the id is narrowed before the lookup; id 0 is never
			// available.
			if (artifactId == 0 || !Artifacts.Contains((int)artifactId))
				return false;
			UserData user = DBManager.inst.DB_User.Get(uid);
			ArtifactData data = user != null ? DBManager.inst.DB_Artifact.Get(user.world_id, (int)artifactId) : null;
			// A missing user or a missing ArtifactData row both count as not cooling down, so in
			// that case owning the artifact is enough.
			return data == null || !data.IsCooldown;
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.CITY_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// A stale payload is refused outright; an accepted one records its time before any
			// field is read, so an older message arriving later is refused even if this one
			// changed nothing.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			_troopsChanged = false;
			changed |= DatabaseTools.UpdateData(data, Params.CITY_ID, ref cityId);
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref uid);
			changed |= DatabaseTools.UpdateData(data, Params.NAME, ref cityName);
			if (data.ContainsKey(Params.LOCATION))
			{
				Coordinate old = cityLocation;
				if (cityLocation.Decode(data[Params.LOCATION]))
				{
					// Only a real move is recorded: a change from zero (first placement) leaves
					// lastCityLocation and the flag untouched, while a change from (1,100,200) to
					// (1,105,210) stores (1,100,200) and sets isLocationChanged.
					if (!old.Equals(Coordinate.zero))
					{
						lastCityLocation = old;
						isLocationChanged = true;
					}
					changed = true;
				}
			}
			// Decoded after the move logic, so a "last_location" sent in the same payload
			// overrides the location just saved from the old value.
			changed |= lastCityLocation.Decode(data[Params.LAST_LOCATION]);
			changed |= DatabaseTools.UpdateData(data, Params.LEVEL, ref level);
			State newState;
			// The state counts as changed only when a parsed value differs; a missing or
			// unparsable key leaves the current state alone.
			if (DatabaseTools.UpdateData(data, Params.STATE, out newState) && newState != state)
			{
				state = newState;
				changed = true;
			}
			changed |= DatabaseTools.UpdateData(data, Params.MARCH_SLOT, ref marchSlot);
			changed |= DatabaseTools.UpdateData(data, Params.SET_MARCH_SLOT, ref _setMarchSlot);
			// Saved armies are merged slot by slot: slots absent from the payload keep their old
			// data.
			changed |= DecodeMarchSets(data[Params.MARCH_SET] as Hashtable);
			changed |= resources.Decode(data[Params.RESOURCES]);
			// Only the city's own "troops" part raises TroopsChanged; total, chapel, hospital and
			// kingdom troops change only the return value.
			if (cityTroops.Decode(data[Params.TROOPS]))
			{
				_troopsChanged = true;
				changed = true;
			}
			changed |= totalTroops.Decode(data[Params.TOTAL_TROOPS]);
			changed |= chapelTroops.Decode(data[Params.CHAPEL_TROOPS]);
			changed |= hospitalTroops.Decode(data[Params.HOSPITAL_TROOPS]);
			changed |= kingdomTroops.Decode(data[Params.KINGDOM_TROOPS]);
			Hashtable buildingLevels = data[Params.BUILDINGS] as Hashtable;
			if (buildingLevels != null)
			{
				changed |= DatabaseTools.UpdateData(buildingLevels, Params.LEVEL_STRONGHOLD, ref buildings.level_stronghold);
				changed |= DatabaseTools.UpdateData(buildingLevels, Params.LEVEL_EMBASSY, ref buildings.level_embassy);
			}
			// When the list is present it replaces the artifacts wholesale, dropping entries that
			// do not parse as ints, and reports a change even if the content is identical.
			ArrayList artifacts = data[Params.ARTIFACTS] as ArrayList;
			if (artifacts != null)
			{
				Artifacts.Clear();
				for (int i = 0; i < artifacts.Count; ++i)
				{
					int artifactId;
					if (DatabaseTools.UpdateData(artifacts[i], out artifactId))
						Artifacts.Add(artifactId);
				}
				changed = true;
			}
			ArrayList limited = data[Params.ARTIFACTS_LIMITED] as ArrayList;
			if (limited != null)
			{
				ArtifactsLimited.Clear();
				for (int i = 0; i < limited.Count; ++i)
				{
					Hashtable item = limited[i] as Hashtable;
					if (item == null)
						continue;
					ArtifactLimitedData artifact = new ArtifactLimitedData();
					artifact.Decode(item);
					// Keyed by PurchasedIndex, so if two entries share an index the later one
					// wins.
					ArtifactsLimited[artifact.PurchasedIndex] = artifact;
				}
				changed = true;
			}
			Hashtable killSkills = data[Params.KILL_SKILL_END_TIME] as Hashtable;
			if (killSkills != null)
			{
				KillSkillEndTime.Clear();
				foreach (DictionaryEntry entry in killSkills)
				{
					int skillId;
					long endTime;
					// An entry is dropped when either its key or its value fails to parse, so no
					// partial pair is stored.
					if (DatabaseTools.UpdateData(entry.Key, out skillId) && DatabaseTools.UpdateData(entry.Value, out endTime))
						KillSkillEndTime[skillId] = endTime;
				}
				changed = true;
			}
			changed |= DatabaseTools.UpdateData(data, Params.PEACE_SHIELD_JOB_ID, ref peaceShieldJobId);
			changed |= DatabaseTools.UpdateData(data, Params.ALERT_SHIELD_JOB_ID, ref alertShieldJobId);
			changed |= DatabaseTools.UpdateData(data, Params.ALERT_SHIELD_START_TIME, ref alertShieldStartTime);
			changed |= DatabaseTools.UpdateData(data, Params.BLOCK_INFO, ref blockInfo);
			changed |= DatabaseTools.UpdateData(data, Params.PLOTS_INFO, ref plotsInfo);
			changed |= DatabaseTools.UpdateData(data, Params.PEACE_SHIELD_CD_TIME, ref peaceShieldCdTime);
			changed |= DatabaseTools.UpdateData(data, Params.ALERT_SHIELD_CD_TIME, ref alertShieldCdTime);
			changed |= DatabaseTools.UpdateData(data, Params.BLESSING, ref blessing);
			changed |= DatabaseTools.UpdateData(data, Params.BLESSING_UTIME, ref blessingUTime);
			changed |= DatabaseTools.UpdateData(data, Params.DEFENSE_VALUE, ref defenseValue);
			changed |= DatabaseTools.UpdateData(data, Params.CLEAR_AWAY, ref clearAway);
			changed |= DatabaseTools.UpdateData(data, Params.TRIGGER_CLEAR_AWAY, ref triggerClearAway);
			changed |= DatabaseTools.UpdateData(data, Params.TRIGGER_ANTI_CLEAR_AWAY, ref triggerAntiClearAway);
			changed |= DatabaseTools.UpdateData(data, Params.IN_FORTRESS_ID, ref in_fortress_id);
			changed |= DatabaseTools.UpdateData(data, Params.KINGDOM_HOSPITAL_HEAL_JOB, ref kingdomHospitalHealJob);
			changed |= DatabaseTools.UpdateData(data, Params.DECORATION, ref decoration);
			return changed;
		}

		/// <summary>
		/// Reads {"1": {"troops": {unit id: count}, "is_dragon_in": bool}, ...}; a slot sent as null is
		/// emptied.
		/// </summary>
		bool DecodeMarchSets(Hashtable sets)
		{
			// Returns true whenever a table is present, even if every slot ends up as before, so
			// Decode then reports a change.
			if (sets == null)
				return false;
			foreach (DictionaryEntry entry in sets)
			{
				int index;
				if (!DatabaseTools.UpdateData(entry.Key, out index))
					continue;
				Hashtable setData = entry.Value as Hashtable;
				if (setData == null)
				{
					// A null value empties the slot, so GetMarchSetData then returns null for it.
					_marchSets.Remove(index);
					continue;
				}
				// A fresh object per slot means a MarchSetData fetched earlier keeps the old
				// troops instead of seeing the new ones.
				MarchSetData marchSet = new MarchSetData();
				marchSet.orgData = setData;
				Hashtable troops = setData[Params.MARCH_SET_TROOPS] as Hashtable;
				if (troops != null)
				{
					foreach (DictionaryEntry troop in troops)
					{
						int count;
						// Counts that fail to parse are skipped, so the unit is left out of the
						// saved army.
						if (DatabaseTools.UpdateData(troop.Value, out count))
							marchSet.troops[troop.Key.ToString()] = count;
					}
				}
				// Without "is_dragon_in" the new object keeps the default false, not the slot's
				// previous value.
				DatabaseTools.UpdateData(setData, Params.MARCH_SET_DRAGON, ref marchSet.isDragonIn);
				_marchSets[index] = marchSet;
			}
			return true;
		}
	}
}
