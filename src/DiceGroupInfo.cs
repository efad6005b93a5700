/*
 * One dice group row: the item spent per play and how many, a title key, the gold price and count
 * for buying that item, and a theme id.
 */
#pragma warning disable 1591

/// <summary>
/// Excel Class
/// </summary>
public class DiceGroupInfo {
    ///<summary>get:ID value:long</summary>
    public long internalId;
    // id
    [Config( Name = "id" )]
    public string id;
    // 消耗道具
    [Config( Name = "spend_item" )]
    public long propsId;
    // 消耗道具个数
    [Config( Name = "spend_number" )]
    public int playOneCost;
    // 标题
    [Config( Name = "title" )]
    public string title;
    // 购买道具花费黄金
    [Config( Name = "get_item_gold" )]
    public int getPropsNeedGold;
    // 购买道具数量
    [Config( Name = "get_item_number" )]
    public int getPropsCount;
    // 骰子主题
    [Config( Name = "theme" )]
    public int themeId;
    public int PlayOneCost {
        get {
            return playOneCost;
        }
    }
    /// <summary>
    /// Ten plays cost exactly ten single plays, with no discount, e.g. playOneCost 3 gives 30.
    /// </summary>
    public int PlayTenCost {
        get {
            return playOneCost * 10;
        }
    }
    public string Title {
        get {
            // The stored title is passed through Utils.XLAT on every read.
            return Utils.XLAT( title );
        }
    }
}
