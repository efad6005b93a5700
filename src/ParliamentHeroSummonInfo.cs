/// <summary>
/// Holds one summon entry: the group number it belongs to, an item id, and a float weight.
/// </summary>
public class ParliamentHeroSummonInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;

    [ConfigAttribute(Name = "group")]
    public int group;

    [ConfigAttribute(Name = "item_id")]
    public long itemId;

    [ConfigAttribute(Name = "weight")]
    public float weight;
}
