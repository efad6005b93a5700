/*
 * Builds the PresentData records that describe a quest, achievement or alliance achievement for
 * display, and reports whether a quest or achievement is finished. CreateData chooses a builder by
 * DataType. Each builder copies count, image and formula from the config tables and sets an image
 * folder. CreateData then writes the type and both IDs onto the result. IsFinish reads the
 * player-side record by DataID, so it expects a record that CreateData filled with a real ID.
 */
using DB;
using System;

public class PresentDataFactory
{
	private static PresentDataFactory _instance;

	/// <summary>
	/// Created on first read and reused for every later call.
	/// </summary>
	public static PresentDataFactory Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new PresentDataFactory();
			}
			return _instance;
		}
	}

	public bool IsFinish(PresentData data)
	{
		// AllianceAchievement and any other type match no case, so they always report false.
		bool result = false;
		switch (data.Type)
		{
		case PresentData.DataType.Quest:
		{
			// DataID must name a quest that exists in DB_Quest, because the result is used at
			// once.
			QuestData2 questData = DB.DBManager.inst.DB_Quest.Get(data.DataID);
			result = (questData.Status == QuestData2.QUEST_COMPLETE);
			break;
		}
		case PresentData.DataType.Achievement:
		{
			AchievementData worldAchievementData = DB.DBManager.inst.DB_Achievements.Get(data.DataID);
			result = (worldAchievementData.State == AchievementData.STATE_COMPLETE);
			break;
		}
		}
		return result;
	}

	public PresentData CreateData(PresentData.DataType type, long configId, long dataId)
	{
		PresentData result = null;
		// For a type with no case here, result stays null, the writes below are skipped, and the
		// caller gets null.
		switch (type)
		{
		case PresentData.DataType.Quest:
			result = CreateQuestData(configId);
			// Only quests get a reward icon, and it is looked up by dataId rather than configId.
			result.RewardIcon = GetRewardIcon(dataId);
			break;
		case PresentData.DataType.Achievement:
			result = CreateAchievementData(configId);
			break;
		case PresentData.DataType.AllianceAchievement:
			result = CreateAllianceAchievementData(configId);
			break;
		}
		// Type and both IDs are set after the builder runs, so the builders never need to set
		// them.
		if (result != null)
		{
			result.Type = type;
			result.DataID = dataId;
			result.ConfigID = configId;
		}
		return result;
	}

	private PresentData CreateQuestData(long configId)
	{
		PresentData data = new PresentData();
		QuestInfo questInfo = ConfigManager.inst.DB_Quest.GetData(configId);
		data.Count = questInfo.Value;
		data.Image = questInfo.Image;
		data.Formula = questInfo.Formula;
		// ImageParentPath is the folder that goes in front of Image; achievements use
		// "Texture/Achievement/" instead.
		data.ImageParentPath = "Texture/QuestIcons/";
		return data;
	}

	private string GetRewardIcon(long dataID)
	{
		QuestRewardAgent rewardAgent = Utils.GetRewardAgent(dataID);
		string path = string.Empty;
		// The icon of the first ConsumableReward wins. If there is none, the silver icon is used
		// when the agent has a silver reward, otherwise MaxResouceIcon. Both fallbacks are
		// prefixed with the UI text path.
		foreach (QuestReward reward in rewardAgent.Rewards)
		{
			if (reward is ConsumableReward)
			{
				path = reward.GetRewardIconName();
				break;
			}
		}
		if (string.IsNullOrEmpty(path))
		{
			if (rewardAgent.HadSilverReward())
			{
				path = Utils.GetUITextPath() + rewardAgent.SilverIcon;
				return path;
			}
			path = Utils.GetUITextPath() + rewardAgent.MaxResouceIcon;
		}
		return path;
	}

	private PresentData CreateAchievementData(long configId)
	{
		PresentData data = new PresentData();
		AchievementInfo achievement = ConfigManager.inst.DB_Achievement.GetData(configId);
		// The image comes from the achievement's group entry, found by GroupID, while count and
		// formula come from the achievement entry itself.
		AchievementMainInfo main = ConfigManager.inst.DB_AchievementMain.GetData(achievement.GroupID);
		data.Count = achievement.Value;
		data.Image = main.Image;
		data.Formula = achievement.Formula;
		data.ImageParentPath = "Texture/Achievement/";
		return data;
	}

	private PresentData CreateAllianceAchievementData(long configId)
	{
		PresentData result = new PresentData();
		ValhallaAllianceAchievementInfo valhallaItem = ConfigManager.inst.DB_ValhallaAchievement.Get(configId);
		// If either config lookup misses, an empty PresentData is returned and CreateData still
		// sets its type and IDs on it.
		if (valhallaItem != null)
		{
			AllianceAchievementGroupInfo worldAchievment = ConfigManager.inst.DB_ValhallaAchievementGroup.Get(valhallaItem.groupId);
			if (worldAchievment != null)
			{
				result.Count = valhallaItem.value;
				result.Image = worldAchievment.image;
				result.Formula = valhallaItem.formula;
				result.ImageParentPath = "Texture/Achievement/";
			}
		}
		return result;
	}
}
