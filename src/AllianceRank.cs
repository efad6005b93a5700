/// <summary>
/// Alliance member title ("title" of an alliance member): R1 (VASSAL) to R4 (DUKE) and the high lord
/// R5 (R1DISTRACT, title 6, as the alliance settings and diplomacy screens test it); R2DISTRACT (5) is
/// the temporary high lord. The checks in AllianceUtilities compare
/// and subtract these values, so they rise with rank; 0 is no title.
/// </summary>
public enum AllianceRank
{
    NONE = 0,
    VASSAL = 1,
    KNIGHT = 2,
    BARON = 3,
    DUKE = 4,
    R1DISTRACT = 6,
    R2DISTRACT = 5,
}
