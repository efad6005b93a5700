/*
 * Maps equipment slot types to localized names, and list positions to type values, using separate
 * tables for the Hero and DragonKnight bags. The static constructor looks the names up once, so
 * they stay in the language that was active at that time. Both lookups return a default for any
 * other bag type rather than throwing.
 */
using System.Collections.Generic;
using I2.Loc;

public static class HeroItemUtils
{
    private static readonly Dictionary<HeroItemType, string> HERO_ITEM_TYPE_NAMES;
    private static readonly Dictionary<HeroItemType, string> DK_ITEM_TYPE_NAMES;

    /// <summary>
    /// Maps a position to a type value. Example: position 1 gives 4 in both tables, while position
    /// 2 gives 3 for Hero and 6 for DragonKnight.
    /// </summary>
    private static readonly Dictionary<int, int> HERO_ORDER_MAP = new Dictionary<int, int> { { 0, 0 }, { 1, 4 }, { 2, 3 }, { 3, 1 }, { 4, 2 }, { 5, 5 }, { 6, 6 } };
    private static readonly Dictionary<int, int> DK_ORDER_MAP = new Dictionary<int, int> { { 0, 0 }, { 1, 4 }, { 2, 6 }, { 3, 3 }, { 4, 1 }, { 5, 2 }, { 6, 5 } };

    static HeroItemUtils()
    {
        HERO_ITEM_TYPE_NAMES = new Dictionary<HeroItemType, string>();
        HERO_ITEM_TYPE_NAMES[HeroItemType.ARMOR] = ScriptLocalization.Get("equipment_armor_title");
        HERO_ITEM_TYPE_NAMES[HeroItemType.GREAVES] = ScriptLocalization.Get("equipment_greaves_title");
        HERO_ITEM_TYPE_NAMES[HeroItemType.HELMET] = ScriptLocalization.Get("equipment_helmet_title");
        HERO_ITEM_TYPE_NAMES[HeroItemType.WEAPON] = ScriptLocalization.Get("equipment_weapon_title");
        HERO_ITEM_TYPE_NAMES[HeroItemType.NECKLACE] = ScriptLocalization.Get("equipment_amulet_title");
        HERO_ITEM_TYPE_NAMES[HeroItemType.RING] = ScriptLocalization.Get("equipment_ring_title");

        DK_ITEM_TYPE_NAMES = new Dictionary<HeroItemType, string>();
        DK_ITEM_TYPE_NAMES[HeroItemType.ARMOR] = ScriptLocalization.Get("dragon_knight_armor_subtitle");
        DK_ITEM_TYPE_NAMES[HeroItemType.GREAVES] = ScriptLocalization.Get("dragon_knight_legwear_subtitle");
        DK_ITEM_TYPE_NAMES[HeroItemType.HELMET] = ScriptLocalization.Get("dragon_knight_helmet_subtitle");
        DK_ITEM_TYPE_NAMES[HeroItemType.WEAPON] = ScriptLocalization.Get("dragon_knight_main_weapon_subtitle");
        DK_ITEM_TYPE_NAMES[HeroItemType.NECKLACE] = ScriptLocalization.Get("dragon_knight_accessory_subtitle");
        DK_ITEM_TYPE_NAMES[HeroItemType.RING] = ScriptLocalization.Get("dragon_knight_second_weapon_subtitle");
    }

    /// <summary>
    /// Other bag types get an empty string. A type missing from the table throws
    /// KeyNotFoundException.
    /// </summary>
    public static string GetItemTypeName(HeroItemType type, BagType bagType)
    {
        if (bagType == BagType.Hero)
        {
            return HERO_ITEM_TYPE_NAMES[type];
        }
        else if (bagType == BagType.DragonKnight)
        {
            return DK_ITEM_TYPE_NAMES[type];
        }
        return string.Empty;
    }

    /// <summary>
    /// Other bag types return 0. An index outside 0 to 6 throws KeyNotFoundException.
    /// </summary>
    public static int GetItemTypeByIndex(int index, BagType bagType)
    {
        if (bagType == BagType.Hero)
        {
            return HERO_ORDER_MAP[index];
        }
        else if (bagType == BagType.DragonKnight)
        {
            return DK_ORDER_MAP[index];
        }

        return 0;
    }
}
