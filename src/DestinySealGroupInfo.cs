/*
 * One seal group row: the item spent, three per-rank caps, nine spend counts, a title, and the
 * recharge and daily-score ways to obtain seals. ConfigDestinySealGroup.BuildDB copies the
 * numbered rank and spend fields into RankMaxList and SpendNumberList, which the two lookup
 * methods index.
 */
#pragma warning disable 1591

/// <summary>
/// Excel Class
/// </summary>
public class DestinySealGroupInfo {
    ///<summary>get:ID value:long</summary>
    public long internalId;
    [Config( Name = "id" )]
    public string ID;
    // 消耗的道具ID
    [Config( Name = "spend_item" )]
    public long SpendItemID;
    // 一等命运签数量上限
    [Config( Name = "rank_1_max" )]
    public long rank_1_max;
    // 二等命运签数量上限
    [Config( Name = "rank_2_max" )]
    public long rank_2_max;
    // 三等命运签数量上限
    [Config( Name = "rank_3_max" )]
    public long rank_3_max;
    // 1-3次占卜消耗的命运签数
    [Config( Name = "spend_number_1" )]
    public long spend_number_1;
    // 4-6次占卜消耗的命运签数
    [Config( Name = "spend_number_2" )]
    public long spend_number_2;
    // 7-9次占卜消耗的命运签数
    [Config( Name = "spend_number_3" )]
    public long spend_number_3;
    // 10-12次占卜消耗的命运签数
    [Config( Name = "spend_number_4" )]
    public long spend_number_4;
    // 13-15次占卜消耗的命运签数
    [Config( Name = "spend_number_5" )]
    public long spend_number_5;
    // 16-18次占卜消耗的命运签数
    [Config( Name = "spend_number_6" )]
    public long spend_number_6;
    // 19-21次占卜消耗的命运签数
    [Config( Name = "spend_number_7" )]
    public long spend_number_7;
    // 22-24次占卜消耗的命运签数
    [Config( Name = "spend_number_8" )]
    public long spend_number_8;
    // 25-27次占卜消耗的命运签数
    [Config( Name = "spend_number_9" )]
    public long spend_number_9;
    // 标题
    [Config( Name = "title" )]
    public string Title;
    // 充值档次消耗的黄金数
    [Config( Name = "get_item_gold" )]
    public long GetItemRechargeGold;
    // 充值档次获得的命运签数
    [Config( Name = "get_item_number" )]
    public long GetItemRechargeNum;
    // 任务档次完成积分多少时可领取
    [Config( Name = "get_item_daily_score" )]
    public long GetItemDailyScore;
    // 任务档次获得的命运签数
    [Config( Name = "get_item_daily_number" )]
    public long GetItemDailyNum;
    /// <summary>
    /// Three slots for rank_1_max..rank_3_max, zero until BuildDB copies them; the index is rank
    /// minus one.
    /// </summary>
    public long[] RankMaxList = new long[3];
    /// <summary>
    /// Nine slots for spend_number_1..spend_number_9 in that order, zero until BuildDB copies them.
    /// </summary>
    public long[] SpendNumberList = new long[9];
    // 根据按钮等级取得需要的次数
    public long GetMaxByRank( long rank ) {
        // Rank is 1-based: rank 2 reads RankMaxList[1], which holds rank_2_max; ranks outside 1..3
        // return 0.
        if( 1 <= rank && rank <= RankMaxList.Length ) {
            return RankMaxList[ rank - 1 ];
        }
        return 0;
    }
    // 根据已走的步长，取得消耗的命运签数
    public long GetSpendNum( long step ) {
        // Step is 0-based: step 0 reads spend_number_1 and step 8 reads spend_number_9; a negative
        // step or one above 8 returns 0.
        if( 0 <= step && step <= SpendNumberList.Length - 1 ) {
            return SpendNumberList[ step ];
        }
        return 0;
    }
}
