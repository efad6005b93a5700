using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The player's dragon knight ("dragon_knight"): name, gender, level, spirit, talent points,
	/// attributes and bonuses, the equipment worn and waiting, the active talents, and the dungeon run
	/// times.
	/// </summary>
	public class DragonKnightData : BaseData
	{
		public struct Params
		{
			public const string UID = "uid";
			public const string NAME = "name";
			public const string GENDER = "gender";
			public const string LEVEL = "level";
			public const string SPIRIT = "spirit";
			public const string TALENT_POINT = "talent_point";
			public const string CAPACITY = "capacity";
			public const string BAG_AMOUNT = "bag_amount";
			public const string FORGE_JOB_ID = "forge_job_id";
			public const string MAX_DUNGEON_LEVEL = "max_dungeon_level";
			public const string DUNGEON_END_TIME = "dungeon_end_time";
			public const string DUNGEON_OPEN_TIME = "dungeon_open_time";
			public const string BENEFITS = "benefits";
			public const string ATTRIBUTES = "attributes";
			public const string UNCOLLECTED_EQUIPMENTS = "uncollected_equipments";
			public const string EQUIPMENTS = "equipments";
			public const string ACTIVE_TALENTS = "active_talents";
		}

		/// <summary>
		/// An active talent in use: its job and when it may be used again.
		/// </summary>
		public class ActiveTalent
		{
			public long JobId;
			public long ActiveTime;
		}

		/// <summary>
		/// The knight's active talents by talent id.
		/// </summary>
		public class ActiveTalents
		{
			internal Dictionary<long, ActiveTalent> datas = new Dictionary<long, ActiveTalent>();

			public ActiveTalent GetTalent(long talentId)
			{
				ActiveTalent talent;
				datas.TryGetValue(talentId, out talent);
				return talent;
			}
		}

		public long UserId;
		public string Name = string.Empty;
		public DragonKnightGender Gender;
		public long Level;
		public long Spirit;
		public long TalentPoint;
		/// <summary>
		/// The weight the dungeon bag carries.
		/// </summary>
		public long Capacity;
		/// <summary>
		/// The stacks the dungeon bag holds.
		/// </summary>
		public long BagAmount;
		public long ForgeJobId;
		public long MaxDungeonLevel;
		public long CurrentDungeonEndTime;
		public long LastOpenDungeonTime;
		/// <summary>
		/// Bonuses by short property key.
		/// </summary>
		public Dictionary<string, float> Benefits = new Dictionary<string, float>();
		Dictionary<string, int> _attributes = new Dictionary<string, int>();
		public List<long> UncollectedEquipments = new List<long>();

		public HeroEquipments equipments = new HeroEquipments();
		public ActiveTalents activeTalents = new ActiveTalents();

		/// <summary>
		/// Set when an update raised the level; the screen that shows it clears it.
		/// </summary>
		public bool IsLevelUp;

		public bool IsInDungeon
		{
			get { return CurrentDungeonEndTime > NetServerTime.inst.ServerTimestamp; }
		}

		/// <summary>
		/// The attribute's value (attributes arrive by their names in lower case).
		/// </summary>
		public int GetAttibute(DragonKnightAttibute.Type type)
		{
			int value;
			return _attributes.TryGetValue(type.ToString().ToLowerInvariant(), out value) ? value : 0;
		}

		/// <summary>
		/// A base value with the knight's bonus for the property added, run through the benefit
		/// calculation.
		/// </summary>
		/// <summary>
		/// The knight's bonus for a property (by its id), 0 when it has none.
		/// </summary>
		public float GetBenefitValue(string propertyId)
		{
			PropertyDefinition property = ConfigManager.inst.DB_Properties[propertyId];
			float value;
			return property != null && Benefits.TryGetValue(property.ShortKey, out value) ? value : 0f;
		}

		public int GetFinalData(string propertyId, int baseValue, string calcId)
		{
			float bonus = 0;
			PropertyDefinition property = ConfigManager.inst.DB_Properties[propertyId];
			if (property != null)
				Benefits.TryGetValue(property.ShortKey, out bonus);
			return ConfigManager.inst.DB_BenefitCalc.GetFinalData(baseValue + (int)bonus, calcId);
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
			changed |= DatabaseTools.UpdateData(data, Params.NAME, ref Name);
			changed |= DatabaseTools.UpdateEnum(data, Params.GENDER, ref Gender);
			long oldLevel = Level;
			changed |= DatabaseTools.UpdateData(data, Params.LEVEL, ref Level);
			if (oldLevel != 0 && Level > oldLevel)
				IsLevelUp = true;
			changed |= DatabaseTools.UpdateData(data, Params.SPIRIT, ref Spirit);
			changed |= DatabaseTools.UpdateData(data, Params.TALENT_POINT, ref TalentPoint);
			changed |= DatabaseTools.UpdateData(data, Params.CAPACITY, ref Capacity);
			changed |= DatabaseTools.UpdateData(data, Params.BAG_AMOUNT, ref BagAmount);
			changed |= DatabaseTools.UpdateData(data, Params.FORGE_JOB_ID, ref ForgeJobId);
			changed |= DatabaseTools.UpdateData(data, Params.MAX_DUNGEON_LEVEL, ref MaxDungeonLevel);
			changed |= DatabaseTools.UpdateData(data, Params.DUNGEON_END_TIME, ref CurrentDungeonEndTime);
			changed |= DatabaseTools.UpdateData(data, Params.DUNGEON_OPEN_TIME, ref LastOpenDungeonTime);
			changed |= DatabaseTools.UpdateDictionary(data, Params.BENEFITS, Benefits);
			changed |= DatabaseTools.UpdateDictionary(data, Params.ATTRIBUTES, _attributes);
			changed |= DatabaseTools.UpdateList(data, Params.UNCOLLECTED_EQUIPMENTS, UncollectedEquipments);
			Hashtable equipped = data[Params.EQUIPMENTS] as Hashtable;
			if (equipped != null)
				changed |= equipments.Decode(equipped);
			Hashtable talents = data[Params.ACTIVE_TALENTS] as Hashtable;
			if (talents != null)
			{
				activeTalents.datas.Clear();
				foreach (DictionaryEntry entry in talents)
				{
					long talentId;
					Hashtable talent = entry.Value as Hashtable;
					if (talent == null || !DatabaseTools.UpdateData(entry.Key, out talentId))
						continue;
					ActiveTalent active = new ActiveTalent();
					DatabaseTools.UpdateData(talent, "job_id", ref active.JobId);
					DatabaseTools.UpdateData(talent, "active_time", ref active.ActiveTime);
					activeTalents.datas[talentId] = active;
				}
				changed = true;
			}
			return changed;
		}
	}
}
