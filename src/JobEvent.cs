/// <summary>
/// Kind of a job (timer) kept by JobManager. The numeric values are the "event_type" numbers the
/// server sends with a job ("job" table rows, "job_complete" pushes, alliance help traces), so
/// JobManager and the help list cast that number straight to this enum: keep the values as they
/// stand, the server uses the same numbers. 0 is no known kind.
/// Boost timers are named JOB_BOOST_ plus the BoostType name in capitals (Utils.BoostType2JobEvent).
/// </summary>
public enum JobEvent
{
    JOB_UNKNOWN = 0,

    // city
    JOB_BUILDING_CONSTRUCTION = 1,
    JOB_BUILDING_DECONSTRUCTION = 2,
    JOB_TRAIN_TROOP = 3,
    JOB_UPGRADE_TROOPS = 4,
    JOB_HEALING_TROOPS = 5,
    JOB_RESEARCH = 6,
    JOB_FORGE = 7,
    JOB_DK_FORGE = 8,
    JOB_ONE_MORE_BUILD_QUEUE = 9,
    JOB_VIP = 10,
    JOB_TEMP_HIGHLORD = 11,
    JOB_WALL_ONFIRE = 12,
    JOB_INJURED_HEAL_TROOP_DISCOUNT = 13,
    JOB_KINGDOM_HEALING_TROOPS = 14,
    JOB_DRAGON_KNIGHT_DUNGEON_RAID = 15,

    // results carried by "job_complete" pushes
    JOB_CITY_BUILD_CANCELED = 20,
    JOB_CITY_TROOP_TRAIN_COMPLETED = 21,
    JOB_CITY_TROOP_TRAIN_COMPLETED_ONTIME = 22,

    // marches on the world map
    JOB_PVP_MARCHING = 30,
    JOB_PVP_RETURNING = 31,
    JOB_PVP_GATHERING = 32,
    JOB_PVP_ENCAMPING = 33,
    JOB_PVP_REINFORCING = 34,
    JOB_PVP_DIGGING = 35,
    JOB_PVP_STAY = 36,
    JOB_PVP_WAIT_RALLY = 37,
    JOB_PVP_BUILDING = 38,
    JOB_PVP_DEFENDING_FORTRESS = 39,
    JOB_PVP_DEMOLISHING_FORTRESS = 40,
    JOB_PVP_HODING_WONDER = 41,
    JOB_PVP_HODING_AC_BUILDING = 42,

    // item boosts, one per BoostType
    JOB_BOOST_PEACESHIELD = 50,
    JOB_BOOST_ALERT = 51,
    JOB_BOOST_ATTACK = 52,
    JOB_BOOST_DEFENSE = 53,
    JOB_BOOST_HEALTH = 54,
    JOB_BOOST_FOOD = 55,
    JOB_BOOST_WOOD = 56,
    JOB_BOOST_ORE = 57,
    JOB_BOOST_SILVER = 58,
    JOB_BOOST_GATHER = 59,
    JOB_BOOST_UPKEEP = 60,
}
