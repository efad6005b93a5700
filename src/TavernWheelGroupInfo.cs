/// <summary>
/// One tavern wheel: the item a draw uses and its gold price, and how many free items the player
/// earns per itemGold gold bought and per itemDailyScore daily activity points.
/// </summary>
public class TavernWheelGroupInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;

    [Config(Name = "item_id")]
    public long itemId;

    [Config(Name = "spend")]
    public int spend;

    [Config(Name = "item_gold")]
    public int itemGold;

    [Config(Name = "item_number")]
    public int itemNumber;

    [Config(Name = "item_daily_score")]
    public int itemDailyScore;

    [Config(Name = "item_daily_number")]
    public int itemDailyNumber;
}
