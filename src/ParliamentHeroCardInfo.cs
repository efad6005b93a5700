/// <summary>
/// Holds one hero card row with attributed fields mapped to the named columns;
/// GetParliamentHeroCardInfoByItemId matches on heroCard.
/// </summary>
public class ParliamentHeroCardInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;

    [ConfigAttribute(Name = "hero_card")]
    public int heroCard;

    [ConfigAttribute(Name = "hero_id")]
    public long heroId;

    [ConfigAttribute(Name = "weight")]
    public float weight;
}
