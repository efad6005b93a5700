/// <summary>
/// Equipment slot of the lord (hero) and the dragon knight, numbered as the "type" column of the
/// equipment tables (0: every type). The dragon knight's weapon and ring are its main and second
/// weapons.
/// </summary>
public enum HeroItemType
{
    ALL = 0,
    ARMOR = 1,
    GREAVES = 2,
    HELMET = 3,
    WEAPON = 4,
    NECKLACE = 5,
    RING = 6,
}
