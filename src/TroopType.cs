/// <summary>
/// Troop class. The first five values index the per-class arrays and buckets of the parade ground
/// screens ((TroopType)0 to 4), so their order stays; traps and invalid come after them.
/// Config unit types map onto it in ConfigUnitStatistics (infantry, cavalry, ranged, mage, siege,
/// trap).
/// </summary>
public enum TroopType
{
    class_infantry = 0,
    class_cavalry = 1,
    class_ranged = 2,
    class_artyclose = 3,
    class_artyfar = 4,
    class_trap = 5,
    invalid = 6,
}
