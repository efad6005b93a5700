/// <summary>
/// Holds one star row read from the named columns, keyed by its id text.
/// </summary>
public class ParliamentHeroStarInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;

    [ConfigAttribute(Name = "next_need_level")]
    public int nextNeedLevel;

    [ConfigAttribute(Name = "next_star_chip_req")]
    public int nextStarChipReq;
}
