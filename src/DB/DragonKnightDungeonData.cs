using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The dragon knight's dungeon run ("dragon_knight_dungeon"): the floor reached, the bag, the
	/// skills taken in, the job that ends a forced quit, and the results of the floors swept.
	/// </summary>
	public class DragonKnightDungeonData : BaseData
	{
		public struct Params
		{
			public const string UID = "uid";
			public const string LEVEL_ID = "level_id";
			public const string CURRENT_LEVEL = "current_level";
			public const string FORCE_QUIT_JOB_ID = "force_quit_job_id";
			public const string BAG = "bag";
			public const string SKILLS = "skills";
			public const string RAID_INFO = "raid_info";
			public const string MAZE = "maze";
		}

		/// <summary>
		/// One stack in the dungeon bag.
		/// </summary>
		public class BagInfo
		{
			public long itemId;
			public long count;
		}

		/// <summary>
		/// The result of one floor swept: the floor, the name of its stored duel history (see
		/// DragonKnightUtils.SaveMopupHistory) and what it gave (item id: count).
		/// </summary>
		public class RaidInfo
		{
			public int level;
			public string pvp_time;
			public Dictionary<long, int> reward = new Dictionary<long, int>();
		}

		public long UserId;
		public long LevelId;
		public long CurrentLevel;
		public long ForceQuitJobId;

		public Dictionary<long, BagInfo> BagData = new Dictionary<long, BagInfo>();
		public DragonKnightAssignedSkill AssignedSkill = new DragonKnightAssignedSkill();
		public List<RaidInfo> RaidInfoList = new List<RaidInfo>();
		/// <summary>
		/// The dungeon's rooms as the server sends them (read by RoomManager).
		/// </summary>
		public Hashtable Maze;

		/// <summary>
		/// The weight of what the bag holds.
		/// </summary>
		public long CurrentBagCapacity
		{
			get
			{
				long weight = 0;
				foreach (BagInfo bag in BagData.Values)
				{
					ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(bag.itemId);
					weight += (info != null ? info.DungeonWeight : 1) * bag.count;
				}
				return weight;
			}
		}

		/// <summary>
		/// Whether the item fits in the bag: it already has a stack, or a bag slot is free.
		/// </summary>
		public bool HasSlotFor(long itemId)
		{
			if (BagData.ContainsKey(itemId))
				return true;
			DragonKnightData knight = DBManager.inst.DB_DragonKnight.Get(UserId);
			return knight == null || BagData.Count < knight.BagAmount;
		}

		/// <summary>
		/// The stacks in the bag.
		/// </summary>
		public int CurrentBagCount
		{
			get { return BagData.Count; }
		}

		/// <summary>
		/// Sets up a run against an arena opponent: the opponent, the skills and talents it brings and the
		/// arena floor.
		/// </summary>
		public void InitWithArenaData(long uid, ArrayList skills, Hashtable talents, long levelId)
		{
			UserId = uid;
			LevelId = levelId;
			CurrentLevel = 0;
			BagData.Clear();
			RaidInfoList.Clear();
			AssignedSkill.talentSkills.Clear();
			if (skills != null)
				AssignedSkill.Decode(skills);
			else if (talents != null)
				AssignedSkill.Decode(talents);
		}

		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.UID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref UserId);
			changed |= DatabaseTools.UpdateData(data, Params.LEVEL_ID, ref LevelId);
			changed |= DatabaseTools.UpdateData(data, Params.CURRENT_LEVEL, ref CurrentLevel);
			changed |= DatabaseTools.UpdateData(data, Params.FORCE_QUIT_JOB_ID, ref ForceQuitJobId);
			Hashtable bag = data[Params.BAG] as Hashtable;
			if (bag != null)
			{
				BagData.Clear();
				foreach (DictionaryEntry entry in bag)
				{
					BagInfo info = new BagInfo();
					if (DatabaseTools.UpdateData(entry.Key, out info.itemId) && DatabaseTools.UpdateData(entry.Value, out info.count))
						BagData[info.itemId] = info;
				}
				changed = true;
			}
			changed |= DatabaseTools.UpdateData(data, Params.MAZE, ref Maze);
			if (data.ContainsKey(Params.SKILLS))
				changed |= AssignedSkill.Decode(data[Params.SKILLS]);
			ArrayList raids = data[Params.RAID_INFO] as ArrayList;
			if (raids != null)
			{
				RaidInfoList.Clear();
				for (int i = 0; i < raids.Count; ++i)
				{
					Hashtable raid = raids[i] as Hashtable;
					if (raid == null)
						continue;
					RaidInfo info = new RaidInfo();
					DatabaseTools.UpdateData(raid, "level", ref info.level);
					DatabaseTools.UpdateData(raid, "pvp_time", ref info.pvp_time);
					DatabaseTools.UpdateDictionary(raid, "reward", info.reward);
					RaidInfoList.Add(info);
				}
				changed = true;
			}
			return changed;
		}
	}
}
