/// <summary>
/// Rounds of the cross-kingdom alliance tournament, in bracket order. The numbers are the round
/// keys of the score and rank reward tables and of the round textures ("icon_annalliance_N").
/// </summary>
public enum RoundType
{
    None = 0,
    NONE = None,
    Preliminaries = 1,
    QuarterFinals = 2,
    SemiFinals = 3,
    Finals = 4,
}
