/*
 * Feeds an icon with a reward's icon name, type name and value text; any reward that is not a
 * ConsumableReward becomes null in the cast.
 */
using UnityEngine;

public class GroupQuestRewardRender : MonoBehaviour {

	public Icon icon;

	public void UpdateUI (QuestReward reward){
		ConsumableReward q = reward as ConsumableReward;
		icon.FeedData (new IconData (q.GetRewardIconName (),new string[]{ q.GetRewardTypeName(), q.GetValueText () } ));
	}
}
