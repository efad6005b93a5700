/// <summary>
/// Group of a boost; the boost table's "category" column holds these names.
/// </summary>
public enum BoostCategory
{
    none = 0,
    battle,
    economy,
    general,
    alliancetemple,
}
