using UI;

/// <summary>
/// Rewards of a finished chapter quest with its claim button ("GroupQuest/GroupQuestRewardItemDetailPopup"),
/// opened with a GroupQuestRewardsPopup.Parameter.
/// </summary>
public class GroupQuestRewardItemDetailPopup : GroupQuestRewardsPopup
{
}
