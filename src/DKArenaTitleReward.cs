/*
 * One arena title row: display name, icon, the score band ScoreMin..ScoreMax used to match a
 * score, and its Rewards.
 */
#pragma warning disable 1591

/// <summary>
/// Excel Class
/// </summary>
public class DKArenaTitleReward {
    ///<summary>get:ID value:long</summary>
    public long internalId;
    [Config( Name = "id" )]
    public string ID;
    // 称号名称
    [Config( Name = "title_name" )]
    public string Name;
    // 称号图片名
    [Config( Name = "title_icon" )]
    public string Image;
    // 赠送条件下限
    [Config( Name = "score_min" )]
    public int ScoreMin;
    // 赠送条件上限
    [Config( Name = "score_max" )]
    public int ScoreMax;
    // 奖励
    [Config( Name = "Rewards", CustomParse = true, CustomType = typeof( Reward ) )]
    public Reward Rewards;

    /// <summary>
    /// Builds the resource path by prefixing the folder, e.g. Image "gold" gives
    /// "Texture/DKArena/gold".
    /// </summary>
    public string ImagePath { get { return "Texture/DKArena/" + Image; } }
}
