/*
 * Holds the shop item ids of the three legend XP potions, with ITEMS listing them from small to
 * large.
 */
using DB;
using UI;
using UnityEngine;

#region Legend Potion
public static class LegendPotion
{
    public const string SMALL_POTION_ID = "item_hero_exp_small";
    public const string MEDIUM_POTION_ID = "item_hero_exp_medium";
    public const string LARGE_POTION_ID = "item_hero_exp_large";
    public static string[] ITEMS = { SMALL_POTION_ID, MEDIUM_POTION_ID, LARGE_POTION_ID };
}
#endregion
