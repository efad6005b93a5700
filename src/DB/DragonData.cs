/*
 * Holds one player dragon decoded from a server table, and answers questions about its skills,
 * skill-group stars and bonuses. Decode runs only after CheckAndResetUpdateTime accepts the update
 * time. It then merges the scalar fields and the star table one key at a time. The skills and
 * benefits tables are instead cleared and rebuilt whenever they are present. The lookups read what
 * the last Decode left. Star levels by skill id also need the dragon skill config from
 * ConfigManager to find the skill's group.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// A player's dragon ("user_dragon"): name, level and experience, tendency and its light and dark
	/// points, the skills set up per usage, the star levels of its skill groups, the bonuses it grants
	/// and its phantom jobs.
	/// </summary>
	public class DragonData : BaseData
	{
		/// <summary>
		/// Payload keys that Decode reads; KEY is the table name.
		/// </summary>
		public struct Params
		{
			public const string KEY = "user_dragon";
			public const string UID = "uid";
			public const string NAME = "name";
			public const string LEVEL = "level";
			public const string XP = "xp";
			public const string TENDENCY = "tendency";
			public const string LIGHT_POINT = "light_point";
			public const string DARK_POINT = "dark_point";
			public const string TENDENCY_BONUS = "tendency_bonus";
			public const string MARCH_ID = "march_id";
			public const string PHANTOM_JOB_ID = "phantom_job_id";
			public const string PREV_PHANTOM_JOB_ID = "prev_phantom_job_id";
			public const string SKILL_COST = "skill_cost";
			public const string SKILLS = "skills";
			public const string SKILL_STARS = "skill_stars";
			public const string BENEFITS = "benefits";
		}

		public enum Tendency
		{
			/// <summary>
			/// NONE is -1, so the named tendencies count from 0 (normal) upward.
			/// </summary>
			NONE = -1,
			normal,
			pure,
			shine,
			swift,
			ferocious
		}

		/// <summary>
		/// The light and dark points spent on tendency skills.
		/// </summary>
		public class SkillCost
		{
			public long totalLightPoint;
			public long totalDarkPoint;
		}

		/// <summary>
		/// The skills set up for each usage (e.g. attack, defend, gather): usage to skill ids in bar order.
		/// </summary>
		public class DragonSkillInfo
		{
			/// <summary>
			/// Usage name to skill ids; Decode rebuilds it as a whole.
			/// </summary>
			public Dictionary<string, List<long>> datas = new Dictionary<string, List<long>>();

			/// <summary>
			/// A stored bar is returned as the same list, so changing it changes datas. A missing
			/// usage gives a new empty list each call, and that list is never stored.
			/// </summary>
			public List<long> GetSkillBar(string usability)
			{
				List<long> bar;
				return datas.TryGetValue(usability, out bar) ? bar : new List<long>();
			}

			public bool IsSetupSkill(string usability, long skillId)
			{
				return GetSkillBar(usability).Contains(skillId);
			}

			/// <summary>
			/// Whether the skill is set up for any usage.
			/// </summary>
			public bool IsSetupSkill(long skillId)
			{
				// Stops at the first usage whose bar holds the id; with no usages set up it
				// returns false.
				foreach (List<long> bar in datas.Values)
				{
					if (bar.Contains(skillId))
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// The bonuses the dragon grants per usage ("attack", "defend", "gather", ...): benefit id to value.
		/// </summary>
		public class DragonBenfitsInfo
		{
			public Dictionary<string, Dictionary<long, float>> datas = new Dictionary<string, Dictionary<long, float>>();

			/// <summary>
			/// The benefit's value summed over all usages.
			/// </summary>
			public float GetBenefit(long benefitId)
			{
				// Sums the id across usages: attack {5: 0.1} and defend {5: 0.2} give 0.3 for id
				// 5, and an id found nowhere gives 0.
				float value = 0;
				foreach (Dictionary<long, float> benefits in datas.Values)
				{
					float v;
					// A usage mapped to null is skipped rather than throwing.
					if (benefits != null && benefits.TryGetValue(benefitId, out v))
						value += v;
				}
				return value;
			}
		}

		public long Uid;
		public string Name = string.Empty;
		public long Level;
		public long Xp;
		public Tendency tendency;
		public long LightPoint;
		public long DarkPoint;
		public float TendencyBonus;
		public long MarchId;
		public long PhantomJobID;
		public long PrevPhantomJobID;
		/// <summary>
		/// Skill group id to star level, filled from "skill_stars"; a group absent here counts as 0
		/// stars.
		/// </summary>
		Dictionary<long, int> _skillStars = new Dictionary<long, int>();

		public SkillCost Skill_cost = new SkillCost();
		public DragonSkillInfo Skills = new DragonSkillInfo();
		public DragonBenfitsInfo benefits = new DragonBenfitsInfo();

		/// <summary>
		/// The star level of a skill group, 0 when never enhanced.
		/// </summary>
		public int GetSkillGroupStarLevel(long groupId)
		{
			int star;
			return _skillStars.TryGetValue(groupId, out star) ? star : 0;
		}

		public int GetSkillGroupStarLevelBySkillId(long skillId)
		{
			ConfigDragonSkillMainInfo info = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfo(skillId);
			// A skill missing from the config gives 0, the same as a group never enhanced.
			return info != null ? GetSkillGroupStarLevel(info.group_id) : 0;
		}

		public bool HaveSkillGroupEnhanced()
		{
			// True as soon as any group has more than 0 stars; an empty table gives false.
			foreach (int star in _skillStars.Values)
			{
				if (star > 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Rows are keyed by "uid", the same field Decode writes to Uid.
		/// </summary>
		public static long GetKey(object orgData)
		{
			return DatabaseTools.GetKey(orgData, Params.UID);
		}

		public bool Decode(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// A non-table payload, or an update time that CheckAndResetUpdateTime refuses, leaves
			// every field untouched.
			if (data == null || !CheckAndResetUpdateTime(updateTime))
				return false;

			// Each update result is OR-ed in, so Decode returns true if any single field reports a
			// change.
			bool changed = false;
			changed |= DatabaseTools.UpdateData(data, Params.UID, ref Uid);
			changed |= DatabaseTools.UpdateData(data, Params.NAME, ref Name);
			changed |= DatabaseTools.UpdateData(data, Params.LEVEL, ref Level);
			changed |= DatabaseTools.UpdateData(data, Params.XP, ref Xp);
			changed |= DatabaseTools.UpdateEnum(data, Params.TENDENCY, ref tendency);
			changed |= DatabaseTools.UpdateData(data, Params.LIGHT_POINT, ref LightPoint);
			changed |= DatabaseTools.UpdateData(data, Params.DARK_POINT, ref DarkPoint);
			changed |= DatabaseTools.UpdateData(data, Params.TENDENCY_BONUS, ref TendencyBonus);
			changed |= DatabaseTools.UpdateData(data, Params.MARCH_ID, ref MarchId);
			changed |= DatabaseTools.UpdateData(data, Params.PHANTOM_JOB_ID, ref PhantomJobID);
			changed |= DatabaseTools.UpdateData(data, Params.PREV_PHANTOM_JOB_ID, ref PrevPhantomJobID);
			changed |= DatabaseTools.UpdateDictionary(data, Params.SKILL_STARS, _skillStars);
			// A missing or non-table "skill_cost" keeps the previous totals.
			Hashtable cost = data[Params.SKILL_COST] as Hashtable;
			if (cost != null)
			{
				changed |= DatabaseTools.UpdateData(cost, "total_light_point", ref Skill_cost.totalLightPoint);
				changed |= DatabaseTools.UpdateData(cost, "total_dark_point", ref Skill_cost.totalDarkPoint);
			}
			Hashtable skills = data[Params.SKILLS] as Hashtable;
			if (skills != null)
			{
				// Cleared first, so usages that are absent from this payload disappear instead of
				// lingering.
				Skills.datas.Clear();
				foreach (DictionaryEntry entry in skills)
				{
					List<long> bar = new List<long>();
					ArrayList ids = entry.Value as ArrayList;
					// A value that is not a list yields an empty bar. Ids that fail to convert are
					// dropped, so the bar keeps only the valid ids, in order.
					for (int i = 0; ids != null && i < ids.Count; ++i)
					{
						long skillId;
						if (DatabaseTools.UpdateData(ids[i], out skillId))
							bar.Add(skillId);
					}
					Skills.datas[entry.Key.ToString()] = bar;
				}
				// Any skills table present counts as a change, even if it matches what was held.
				changed = true;
			}
			Hashtable benefitTable = data[Params.BENEFITS] as Hashtable;
			if (benefitTable != null)
			{
				benefits.datas.Clear();
				foreach (DictionaryEntry entry in benefitTable)
				{
					Hashtable values = entry.Value as Hashtable;
					// A usage whose value is not a table is skipped, and after the Clear that
					// usage is gone.
					if (values == null)
						continue;
					Dictionary<long, float> dict = new Dictionary<long, float>();
					foreach (DictionaryEntry benefit in values)
					{
						long benefitId;
						float value;
						// A benefit enters only when both its id and its value convert; a repeated
						// id keeps the last value.
						if (DatabaseTools.UpdateData(benefit.Key, out benefitId) && DatabaseTools.UpdateData(benefit.Value, out value))
							dict[benefitId] = value;
					}
					benefits.datas[entry.Key.ToString()] = dict;
				}
				// As with skills, a benefits table present always counts as a change.
				changed = true;
			}
			return changed;
		}
	}
}
