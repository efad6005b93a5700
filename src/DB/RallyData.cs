/*
 * Decodes one rally from a server hashtable and answers questions about it for the local player.
 * Decode applies a payload only when the base timestamp check accepts updateTime, then reads the
 * ids, the three enums, the location, the waiting window and the joined slots. Its result is true
 * when any of them reported a change. isJoined and IsDefense compare the decoded uids and alliance
 * ids with PlayerData.inst, so their answers also shift when the local player's uid or alliance
 * changes.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// One alliance rally as the server sends it in "rally": its leader, its target, its waiting
	/// time and the marches that joined its slots.
	/// </summary>
	public class RallyData : BaseData
	{
		public struct Params
		{
			public const string KEY = "rally";
			public const string RALLY_ID = "rally_id";
			public const string TYPE = "type";
			public const string SUBTYPE = "subtype";
			public const string STATE = "state";
			public const string OWNER_UID = "owner_uid";
			public const string OWNER_ALLIANCE_ID = "owner_alliance_id";
			public const string OWNER_CITY_ID = "owner_city_id";
			public const string TARGET_UID = "target_uid";
			public const string TARGET_ALLIANCE_ID = "target_alliance_id";
			public const string TARGET_CITY_ID = "target_city_id";
			public const string LOCATION = "location";
			public const string BOSS_ID = "boss_id";
			public const string FORTRESS_ID = "fortress_id";
			public const string RALLY_MARCH_ID = "rally_march_id";
			public const string WAIT_START_TIME = "wait_start_time";
			public const string WAIT_END_TIME = "wait_end_time";
			public const string UNLOCK_SLOT_NUMBER = "unlock_slot_number";
			public const string TOTAL_TROOPS_COUNT = "total_troops_count";
			public const string SLOTS = "slots";
			public const string SLOT_MARCH_ID = "march_id";
			public const string SLOT_UID = "uid";
			public const string IS_AC = "is_ac";
		}

		/// <summary>
		/// Members take implicit values 0, 1, 2 in declared order, as in the other two enums.
		/// </summary>
		public enum RallyType
		{
			TYPE_RALLY_PVP,
			TYPE_RALLY_GVE,
			TYPE_RALLY_RAB
		}

		public enum RallySubType
		{
			TYPE_RALLY,
			TYPE_RALLY_SUPER
		}

		public enum RallyState
		{
			waitRallying,
			waitAttacking,
			attacking,
			done
		}

		/// <summary>
		/// One joined slot: the march in it and its owner.
		/// </summary>
		public class SlotInfo
		{
			public long marchId;
			public long uid;
		}

		public long rallyId;
		public RallyType type = RallyType.TYPE_RALLY_PVP;
		public RallySubType subtype = RallySubType.TYPE_RALLY;
		public RallyState state = RallyState.waitRallying;
		public long ownerUid;
		public long ownerAllianceId;
		public long ownerCityId;
		public long targetUid;
		public long targetAllianceId;
		public long targetCityId;
		public Coordinate location;
		public long bossId;
		public long fortressId;
		public long rallyMarchId;
		public TimeDuration waitTimeDuration = new TimeDuration();
		public int unlockSlotNumber;
		public long totalTroopsCount;
		/// <summary>
		/// Maps a slot index to the march in it; rebuilt whole whenever a payload carries slots.
		/// </summary>
		public Dictionary<int, SlotInfo> slotsInfo_joined = new Dictionary<int, SlotInfo>();
		public bool IsAcRally;

		/// <summary>
		/// The local player has a march in one of the slots.
		/// </summary>
		public bool isJoined
		{
			get
			{
				// Linear scan of the joined slots; false when none belongs to the local player,
				// including when none are joined.
				foreach (SlotInfo slot in slotsInfo_joined.Values)
				{
					if (slot.uid == PlayerData.inst.uid)
						return true;
				}
				return false;
			}
		}

		public bool IsSuperRally()
		{
			return subtype == RallySubType.TYPE_RALLY_SUPER;
		}

		/// <summary>
		/// The rally is aimed at the local player's alliance (or the player), so it is seen from
		/// the defending side.
		/// </summary>
		public bool IsDefense()
		{
			// A target uid of 0 never matches, so only a rally aimed at the local player by uid
			// passes here.
			if (targetUid != 0 && targetUid == PlayerData.inst.uid)
				return true;
			// Example: local alliance 7, target alliance 7, owner alliance 3 gives true; with the
			// owner also in 7 the rally is internal and gives false, and a target alliance of 0
			// never matches.
			return targetAllianceId != 0 && targetAllianceId == PlayerData.inst.allianceId && ownerAllianceId != targetAllianceId;
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.RALLY_ID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.RALLY_ID, ref rallyId);
			// Each enum is assigned only when the helper succeeds and the value differs, so when
			// the helper reports failure the current value stays and no change is counted.
			RallyType newType;
			if (DatabaseTools.UpdateData(data, Params.TYPE, out newType) && newType != type)
			{
				type = newType;
				changed = true;
			}
			RallySubType newSubtype;
			if (DatabaseTools.UpdateData(data, Params.SUBTYPE, out newSubtype) && newSubtype != subtype)
			{
				subtype = newSubtype;
				changed = true;
			}
			RallyState newState;
			if (DatabaseTools.UpdateData(data, Params.STATE, out newState) && newState != state)
			{
				state = newState;
				changed = true;
			}
			changed |= DatabaseTools.UpdateData(data, Params.OWNER_UID, ref ownerUid);
			changed |= DatabaseTools.UpdateData(data, Params.OWNER_ALLIANCE_ID, ref ownerAllianceId);
			changed |= DatabaseTools.UpdateData(data, Params.OWNER_CITY_ID, ref ownerCityId);
			changed |= DatabaseTools.UpdateData(data, Params.TARGET_UID, ref targetUid);
			changed |= DatabaseTools.UpdateData(data, Params.TARGET_ALLIANCE_ID, ref targetAllianceId);
			changed |= DatabaseTools.UpdateData(data, Params.TARGET_CITY_ID, ref targetCityId);
			changed |= location.Decode(data[Params.LOCATION]);
			changed |= DatabaseTools.UpdateData(data, Params.BOSS_ID, ref bossId);
			changed |= DatabaseTools.UpdateData(data, Params.FORTRESS_ID, ref fortressId);
			changed |= DatabaseTools.UpdateData(data, Params.RALLY_MARCH_ID, ref rallyMarchId);
			// The window is edited through locals seeded with its current bounds, so a bound the
			// helper leaves untouched keeps its value; Set runs even when neither bound changed.
			long start = waitTimeDuration.startTime;
			long end = waitTimeDuration.endTime;
			changed |= DatabaseTools.UpdateData(data, Params.WAIT_START_TIME, ref start);
			changed |= DatabaseTools.UpdateData(data, Params.WAIT_END_TIME, ref end);
			waitTimeDuration.Set(start, end);
			changed |= DatabaseTools.UpdateData(data, Params.UNLOCK_SLOT_NUMBER, ref unlockSlotNumber);
			changed |= DatabaseTools.UpdateData(data, Params.TOTAL_TROOPS_COUNT, ref totalTroopsCount);
			changed |= DatabaseTools.UpdateData(data, Params.IS_AC, ref IsAcRally);

			// A missing slots table leaves the joined slots as they were; a present one replaces
			// them entirely.
			Hashtable slots = data[Params.SLOTS] as Hashtable;
			if (slots != null)
			{
				slotsInfo_joined.Clear();
				foreach (DictionaryEntry entry in slots)
				{
					Hashtable slotData = entry.Value as Hashtable;
					int index;
					// Entries whose value is not a hashtable or whose key the helper cannot read
					// as an int are skipped.
					if (slotData == null || !DatabaseTools.UpdateData(entry.Key, out index))
						continue;
					SlotInfo slot = new SlotInfo();
					DatabaseTools.UpdateData(slotData, Params.SLOT_MARCH_ID, ref slot.marchId);
					DatabaseTools.UpdateData(slotData, Params.SLOT_UID, ref slot.uid);
					slotsInfo_joined[index] = slot;
				}
				// Counted as a change whenever slots are present, even if they match what was
				// stored before.
				changed = true;
			}
			return changed;
		}
	}
}
