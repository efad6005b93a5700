/// <summary>
/// Kind of an item boost; the boost table's "type" column holds these names, and each running boost
/// is a job of the JobEvent named JOB_BOOST_ plus the name in capitals.
/// </summary>
public enum BoostType
{
    none = 0,
    peaceshield,
    alert,
    attack,
    defense,
    health,
    food,
    wood,
    ore,
    silver,
    gather,
    upkeep,
}
