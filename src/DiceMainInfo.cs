/*
 * One dice result row: its group, reward id and count, display order, and a flag for whether it
 * grants score.
 */
#pragma warning disable 1591

/// <summary>
/// Excel Class
/// </summary>
public class DiceMainInfo {
    ///<summary>get:ID value:long</summary>
    public long internalId;
    // id
    [Config( Name = "id" )]
    public string id;
    // 所属组
    [Config( Name = "group" )]
    public long groupId;
    // 对应奖励
    [Config( Name = "reward" )]
    public long rewardId;
    // 是否获得积分
    [Config( Name = "is_score" )]
    public int isScore;
    // 奖励数量
    [Config( Name = "number" )]
    public int number;
    // 兑换道具排序
    [Config( Name = "rank" )]
    public int rank;
    public bool IsScore {
        get {
            // Only exactly 1 counts as true; 0, 2 or any other value gives false.
            return isScore == 1;
        }
    }
}
