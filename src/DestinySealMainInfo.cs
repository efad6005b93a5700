#pragma warning disable 1591

/// <summary>
/// Excel Class
/// </summary>
public class DestinySealMainInfo {
    ///<summary>get:ID value:long</summary>
    public long internalId;
    /// <summary>
    /// Rows are keyed by this string column; GroupID and Rank select draw entries in
    /// GetInfoListByRank.
    /// </summary>
    [Config( Name = "id" )]
    public string ID;
    // 归属分组
    [Config( Name = "group" )]
    public long GroupID;
    // 归属等级 取值集合 {1,2,3}
    [Config( Name = "rank" )]
    public long Rank;
    // 道具ID
    [Config( Name = "reward" )]
    public long ItemID;
    // 道具数量
    [Config( Name = "number" )]
    public long Number;
    // 权重设置
    [Config( Name = "weight" )]
    public long Weight;

}
