using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The lord of a player ("user_hero"): level and experience, spirit, skill points and talent tree,
	/// the equipment and artifacts worn, and the active skills.
	/// </summary>
	public class HeroData : BaseData
	{
		public struct Params
		{
			public const string KEY = "user_hero";
			public const string UID = "uid";
			public const string LEVEL = "level";
			public const string XP = "xp";
			public const string SPIRIT = "spirit";
			public const string SPIRIT_RECOVER_TIME = "spirit_recover_time";
			public const string SKILL_POINTS = "skill_points";
			public const string SKILL_GROUP_ID = "skill_group_id";
			public const string EQUIP_SWITCH_INDEX = "equip_switch_index";
			public const string EQUIPMENTS = "equipments";
			public const string ARTIFACTS = "artifacts";
			public const string ARTIFACTS_LIMITED = "artifacts_limited";
			public const string SKILLS = "skills";
		}

		/// <summary>
		/// One active skill's state: its running job and when it may be used again.
		/// </summary>
		public class SkillData
		{
			public long jobId;
			public long activeTime;
		}

		/// <summary>
		/// The lord's active skills by skill id.
		/// </summary>
		public class SkillList
		{
			internal Dictionary<long, SkillData> datas = new Dictionary<long, SkillData>();

			public SkillData GetSkill(long skillId)
			{
				SkillData data;
				datas.TryGetValue(skillId, out data);
				return data;
			}
		}

		public long uid;
		public long level;
		public long xp;
		public long spirit;
		public long spirit_recover_time;
		public long skill_points;
		public long skillGroupId;
		public long EquipSwitchIndex;
		/// <summary>
		/// Artifacts worn: slot index to artifact id.
		/// </summary>
		public Dictionary<int, int> Artifacts = new Dictionary<int, int>();
		/// <summary>
		/// Time-limited artifacts worn: slot index to purchase index.
		/// </summary>
		public Dictionary<int, long> ArtifactsLimited = new Dictionary<int, long>();

		public HeroEquipments equipments = new HeroEquipments();
		public SkillList skills = new SkillList();

		/// <summary>
		/// The lord of the player heroId as the table holds it, or null.
		/// </summary>
		/// <summary>
		/// The lord's id, which is its player's uid.
		/// </summary>
		public long ID
		{
			get { return uid; }
		}

		public static HeroData CreateHeroData(long heroId)
		{
			return DBManager.inst.DB_hero.Get(heroId);
		}

		public bool IsArtifactEquiped(long artifactId)
		{
			foreach (int id in Artifacts.Values)
			{
				if (id == artifactId)
					return true;
			}
			return false;
		}

		public bool IsArtifactLimitedEquiped()
		{
			return ArtifactsLimited.Count > 0;
		}

		/// <summary>
		/// The artifact worn in the slot, from the lord's kingdom's artifacts, or null.
		/// </summary>
		public ArtifactData GetArtifactBySlotIndex(int slotIndex)
		{
			int artifactId;
			if (!Artifacts.TryGetValue(slotIndex, out artifactId))
				return null;
			UserData user = DBManager.inst.DB_User.Get(uid);
			long worldId = user != null ? user.world_id : PlayerData.inst.userData.world_id;
			return DBManager.inst.DB_Artifact.Get(worldId, artifactId);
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
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref uid);
			changed |= DatabaseTools.UpdateData(data, Params.LEVEL, ref level);
			changed |= DatabaseTools.UpdateData(data, Params.XP, ref xp);
			changed |= DatabaseTools.UpdateData(data, Params.SPIRIT, ref spirit);
			changed |= DatabaseTools.UpdateData(data, Params.SPIRIT_RECOVER_TIME, ref spirit_recover_time);
			changed |= DatabaseTools.UpdateData(data, Params.SKILL_POINTS, ref skill_points);
			changed |= DatabaseTools.UpdateData(data, Params.SKILL_GROUP_ID, ref skillGroupId);
			changed |= DatabaseTools.UpdateData(data, Params.EQUIP_SWITCH_INDEX, ref EquipSwitchIndex);
			changed |= DatabaseTools.UpdateDictionary(data, Params.ARTIFACTS, Artifacts);
			changed |= DatabaseTools.UpdateDictionary(data, Params.ARTIFACTS_LIMITED, ArtifactsLimited);
			Hashtable equipped = data[Params.EQUIPMENTS] as Hashtable;
			if (equipped != null)
				changed |= equipments.Decode(equipped);
			Hashtable skillTable = data[Params.SKILLS] as Hashtable;
			if (skillTable != null)
			{
				skills.datas.Clear();
				foreach (DictionaryEntry entry in skillTable)
				{
					long skillId;
					Hashtable skill = entry.Value as Hashtable;
					if (skill == null || !DatabaseTools.UpdateData(entry.Key, out skillId))
						continue;
					SkillData skillData = new SkillData();
					DatabaseTools.UpdateData(skill, "job_id", ref skillData.jobId);
					DatabaseTools.UpdateData(skill, "active_time", ref skillData.activeTime);
					skills.datas[skillId] = skillData;
				}
				changed = true;
			}
			return changed;
		}
	}
}
