/// <summary>
/// Holds one quality row, found by quality number as text. ParliamentHeroInfo.InitScore uses
/// initialStar, and SortById compares ChipCount against summonChipsReq.
/// </summary>
public class ParliamentHeroQualityInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;

    [ConfigAttribute(Name = "initial_star")]
    public int initialStar;

    [ConfigAttribute(Name = "max_star")]
    public int maxStar;

    [ConfigAttribute(Name = "max_level")]
    public int maxLevel;

    [ConfigAttribute(Name = "exp_req_rate")]
    public float expReqRate;

    [ConfigAttribute(Name = "summon_chips_req")]
    public int summonChipsReq;
}
