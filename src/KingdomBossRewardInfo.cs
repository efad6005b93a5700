/// <summary>
/// Kingdom boss rank reward row; adds no members to AbyssRankRewardInfo.
/// </summary>
public class KingdomBossRewardInfo : AbyssRankRewardInfo
{
}
