/// <summary>
/// Holds one summon group row with gold and item costs, a free summon cooldown, an activity hero
/// and an end time kept as raw text. It also carries a ten price rate and a base reward id and
/// count. All values are read as they stand from the named columns, and this type derives nothing
/// from them.
/// </summary>
public class ParliamentHeroSummonGroupInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;

    [ConfigAttribute(Name = "gold_req")]
    public int reqGoldAmount;

    [ConfigAttribute(Name = "item_req")]
    public long reqItemId;

    [ConfigAttribute(Name = "item_req_value")]
    public int reqItemCount;

    [ConfigAttribute(Name = "free_summon_cd")]
    public float freeSummonCd;

    [ConfigAttribute(Name = "activity_hero")]
    public long activityHero;

    [ConfigAttribute(Name = "activity_end_time")]
    public string activityEndTime;

    [ConfigAttribute(Name = "ten_price_rate")]
    public int tenPriceRate;

    [ConfigAttribute(Name = "base_reward_id")]
    public long baseRewardId;

    [ConfigAttribute(Name = "base_reward_value")]
    public int baseRewardCount;
}
