/// <summary>
/// Where a barracks bonus comes from; each has its own row in the barracks info popup.
/// </summary>
public enum BarracksBennifitSource
{
    HERO_SKILL,
    RESEARCH,
    BUILDING,
    OTHERS,
}
