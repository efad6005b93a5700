/// <summary>
/// Alliance member title ("title" of an alliance member): R1 (VASSAL) to R4 (DUKE) and the high lord
/// R5 (R1DISTRACT); R2DISTRACT is the temporary high lord. The checks in AllianceUtilities compare
/// and subtract these values, so they rise with rank; 0 is no title.
/// </summary>
public enum AllianceRank
{
    NONE = 0,
    VASSAL = 1,
    KNIGHT = 2,
    BARON = 3,
    DUKE = 4,
    R1DISTRACT = 5,
    R2DISTRACT = 6,
}
