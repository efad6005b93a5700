/*
 * Holds alliance quest rows keyed by internal id and lets a placeholder row be inserted for an id
 * that config lacks. GetQuestInfo converts a row to a QuestInfo on first request and caches it by
 * quest id. Every lookup goes through Contains, so a converted result exists only for ids present
 * in datas.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigAllianceQuest
{
	public Dictionary<long, AllianceQuestInfo> datas;

	private Dictionary<string, AllianceQuestInfo> dicByUniqueId;

	private ConfigParse parse = new ConfigParse();

	private Dictionary<long, QuestInfo> cache = new Dictionary<long, QuestInfo>();

	public void BuildDB(object res)
	{
		// Note the out order: the string map comes first, so datas receives the internal-id map.
		parse.Parse<AllianceQuestInfo, string>(res as Hashtable, "ID", out dicByUniqueId, out datas);
	}

	public bool Contains(long questId)
	{
		return datas.ContainsKey(questId);
	}

	public AllianceQuestInfo Get(long questId)
	{
		if (!Contains(questId))
		{
			return null;
		}
		return datas[questId];
	}

	public void CreateFakeData(long questId)
	{
		AllianceQuestInfo allianceQuestInfo = new AllianceQuestInfo();
		allianceQuestInfo.internalId = questId;
		allianceQuestInfo.ID = "quest_empire_legend_recruit_1";
		allianceQuestInfo.Description = "quest_empire_legend_recruit_1_name";
		allianceQuestInfo.Image = "icon_legend";
		allianceQuestInfo.Ore_Payout = 1000;
		allianceQuestInfo.Duration_Time = 36000;
		allianceQuestInfo.Image = "icon_quest_alliance";
		allianceQuestInfo.Hero_XP = 1000;
		allianceQuestInfo.Alliance_XP = 1000;
		allianceQuestInfo.Alliance_Fund = 1000;
		allianceQuestInfo.Alliance_Honor = 1000;
		if (datas == null)
		{
			datas = new Dictionary<long, AllianceQuestInfo>();
		}
		// An existing row, whether from config or from an earlier call, is kept and the new object
		// is dropped.
		if (!datas.ContainsKey(questId))
		{
			datas.Add(questId, allianceQuestInfo);
		}
	}

	public QuestInfo GetQuestInfo(long questId)
	{
		if (!Contains(questId))
		{
			return null;
		}
		// Repeated calls return the same QuestInfo instance, so changes a caller makes to it are
		// seen by later callers.
		if (cache.ContainsKey(questId))
		{
			return cache[questId];
		}
		AllianceQuestInfo allianceQuestInfo = datas[questId];
		QuestInfo questInfo = new QuestInfo();
		questInfo.Description = allianceQuestInfo.Description;
		questInfo.ID = allianceQuestInfo.ID;
		questInfo.internalId = allianceQuestInfo.internalId;
		questInfo.Image = allianceQuestInfo.Image;
		questInfo.Food_Payout = allianceQuestInfo.Food_Payout;
		questInfo.Wood_Payout = allianceQuestInfo.Wood_Payout;
		questInfo.Ore_Payout = allianceQuestInfo.Ore_Payout;
		questInfo.Silver_Payout = allianceQuestInfo.Silver_Payout;
		questInfo.Reward_ID_1 = allianceQuestInfo.Reward_ID_1;
		questInfo.Reward_Value_1 = allianceQuestInfo.Reward_Value_1;
		questInfo.Hero_XP = allianceQuestInfo.Hero_XP;
		questInfo.Alliance_XP = allianceQuestInfo.Alliance_XP;
		// Alliance_Honor goes to QuestInfo.Honor, and Category is always set to "legend_quest".
		questInfo.Honor = allianceQuestInfo.Alliance_Honor;
		questInfo.Alliance_Fund = allianceQuestInfo.Alliance_Fund;
		questInfo.Duration_Time = allianceQuestInfo.Duration_Time;
		questInfo.Category = "legend_quest";
		cache[questId] = questInfo;
		return questInfo;
	}
}
