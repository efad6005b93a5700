/*
 * Builds the reward list for the group that a quest belongs to. Each configured group reward whose
 * id resolves in the item config becomes a ConsumableReward; unresolved ids are dropped. Config
 * order is kept.
 */
using System.Collections.Generic;

public class QuestGroupReward : QuestReward
{
	public QuestGroupReward ()
	{
	}

	public static List< QuestReward > CreateReward(long questId)
	{
		QuestInfo questInfo = ConfigManager.inst.DB_Quest.GetData(questId);
		QuestGroupInfo questGroupInfo = ConfigManager.inst.DB_QuestGroup.GetData(questInfo.groupId);

		List<QuestReward> rtn = new List<QuestReward> ();
		var rewards = questGroupInfo.Rewards.GetRewards ();
		for (int i = 0; i < rewards.Count; i++) {
			ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem (rewards[i].internalID);
			QuestReward qr = null;
			if (item != null) {
				qr = new ConsumableReward (rewards[i].internalID, rewards[i].value);
				rtn.Add (qr);
			}
		}

		return rtn;
	}
}
