using DB;

/// <summary>
/// Ids of benefit properties (rows of DB_Properties) and the player's bonus on them. A name here
/// is a property id without its kind: PERCENT or VALUE completes it, for example
/// INFANTRY_LOAD + PERCENT is "prop_infantry_load_percent".
/// </summary>
public static class Property
{
    public const string PERCENT = "_percent";
    public const string VALUE = "_value";

    public const string HERO_HEALTH = "prop_hero_health";
    public const string HERO_ATTACK = "prop_hero_attack";
    public const string HERO_DEFENSE = "prop_hero_defense";

    public const string FOOD_GENERATION = "prop_food_generation";
    public const string WOOD_GENERATION = "prop_wood_generation";
    public const string ORE_GENERATION = "prop_ore_generation";
    public const string SILVER_GENERATION = "prop_silver_generation";
    public const string CONSTRUCTION_TIME = "prop_construction_time";
    public const string RESEARCH_TIME = "prop_research_time";

    public const string INFANTRY_HEALTH = "prop_infantry_health";
    public const string INFANTRY_ATTACK = "prop_infantry_attack";
    public const string INFANTRY_DEFENSE = "prop_infantry_defense";
    public const string INFANTRY_UPKEEP = "prop_infantry_upkeep";
    public const string INFANTRY_LOAD = "prop_infantry_load";

    public const string CAVALRY_HEALTH = "prop_cavalry_health";
    public const string CAVALRY_ATTACK = "prop_cavalry_attack";
    public const string CAVALRY_DEFENSE = "prop_cavalry_defense";
    public const string CAVALRY_UPKEEP = "prop_cavalry_upkeep";
    public const string CAVALRY_LOAD = "prop_cavalry_load";

    public const string RANGED_HEALTH = "prop_ranged_health";
    public const string RANGED_ATTACK = "prop_ranged_attack";
    public const string RANGED_DEFENSE = "prop_ranged_defense";
    public const string RANGED_UPKEEP = "prop_ranged_upkeep";
    public const string RANGED_LOAD = "prop_ranged_load";

    /// <summary>
    /// Close artillery: the mage troops.
    /// </summary>
    public const string ARTYCLOSE_HEALTH = "prop_artyclose_health";
    public const string ARTYCLOSE_ATTACK = "prop_artyclose_attack";
    public const string ARTYCLOSE_DEFENSE = "prop_artyclose_defense";
    public const string ARTYCLOSE_UPKEEP = "prop_artyclose_upkeep";
    public const string ARTYCLOSE_LOAD = "prop_artyclose_load";

    /// <summary>
    /// Far artillery: the siege troops.
    /// </summary>
    public const string ARTYFAR_HEALTH = "prop_artyfar_health";
    public const string ARTYFAR_ATTACK = "prop_artyfar_attack";
    public const string ARTYFAR_DEFENSE = "prop_artyfar_defense";
    public const string ARTYFAR_UPKEEP = "prop_artyfar_upkeep";
    public const string ARTYFAR_LOAD = "prop_artyfar_load";

    /// <summary>
    /// The player's total bonus on one property id (a full id, with PERCENT or VALUE); 0 when the
    /// property is not a configured one. The totals in DB_Local_Benefit already include the
    /// current hero's bonuses, which is the hero the screens pass.
    /// </summary>
    public static float EffectiveBonus(string propertyId, long heroID)
    {
        if (ConfigManager.inst.DB_Properties == null || !ConfigManager.inst.DB_Properties.Contains(propertyId))
        {
            return 0f;
        }
        BenefitInfo info = DBManager.inst.DB_Local_Benefit.Get(propertyId);
        return info != null ? info.total : 0f;
    }

    /// <summary>
    /// baseValue with the player's bonuses of one property applied: raised by the percent bonus,
    /// then by the flat value bonus. For example a base of 100 with +10% and +5 gives 115.
    /// Only the unconditional bonuses exist (ConditionType.all).
    /// </summary>
    public static float EffectiveValue(float baseValue, string property, long heroID, Effect.ConditionType condition)
    {
        float percent = EffectiveBonus(property + PERCENT, heroID);
        float value = EffectiveBonus(property + VALUE, heroID);
        return baseValue * (1f + percent) + value;
    }
}
