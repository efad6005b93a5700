using System;
using System.Collections.Generic;
using I2.Loc;

/// <summary>
/// What the boost list (BoostsDlg) shows: the benefit keys of each tab, their titles, the titles of
/// the sources of a boost, and how a boost value reads.
/// </summary>
public static class BoostsConst
{
    /// <summary>
    /// Tabs of the boost list, in tab order.
    /// </summary>
    public enum BoostTabType
    {
        Economy = 0,
        Combat = 1,
        General = 2,
    }

    /// <summary>
    /// Benefit keys (property ids) listed on each tab.
    /// </summary>
    public static readonly Dictionary<BoostTabType, string[]> BoostTypeDict = new Dictionary<BoostTabType, string[]>
    {
        {
            BoostTabType.Economy, new string[]
            {
                "prop_food_generation_percent", "prop_wood_generation_percent", "prop_ore_generation_percent",
                "prop_silver_generation_percent", "prop_food_storage_percent", "prop_wood_storage_percent",
                "prop_ore_storage_percent", "prop_silver_storage_percent", "prop_resource_gather_percent",
                "prop_construction_time_percent", "prop_research_time_percent",
            }
        },
        {
            BoostTabType.Combat, new string[]
            {
                "prop_infantry_attack_percent", "prop_infantry_defense_percent", "prop_infantry_health_percent",
                "prop_cavalry_attack_percent", "prop_cavalry_defense_percent", "prop_cavalry_health_percent",
                "prop_ranged_attack_percent", "prop_ranged_defense_percent", "prop_ranged_health_percent",
                "prop_artyclose_attack_percent", "prop_artyclose_defense_percent", "prop_artyclose_health_percent",
                "prop_artyfar_attack_percent", "prop_artyfar_defense_percent", "prop_artyfar_health_percent",
                "prop_hero_attack_percent", "prop_hero_defense_percent", "prop_hero_health_percent",
            }
        },
        {
            BoostTabType.General, new string[]
            {
                "prop_march_speed_percent", "prop_march_capacity_percent", "prop_army_load_percent",
                "prop_army_training_capacity_percent", "prop_healing_capacity_percent", "prop_trap_capacity_percent",
                "prop_city_defense_percent", "prop_speedup_time_percent", "prop_alliance_help_time_percent",
                "prop_storage_protect_percent", "prop_trade_capacity_percent", "prop_trade_tax_percent",
            }
        },
    };

    /// <summary>
    /// Title of each benefit key of the tabs: the key's translation. An unknown key throws, as a
    /// dictionary does.
    /// </summary>
    public static readonly LocalizedTitles<string> Key2Title = new LocalizedTitles<string>(AllKeys());

    /// <summary>
    /// Title of each source of a boost.
    /// </summary>
    public static readonly LocalizedTitles<BoostItemData.Type> ItemType2Title = new LocalizedTitles<BoostItemData.Type>(new Dictionary<BoostItemData.Type, string>
    {
        { BoostItemData.Type.Hero, "boost_source_hero" },
        { BoostItemData.Type.Research, "boost_source_research" },
        { BoostItemData.Type.Item, "boost_source_item" },
    });

    private static Dictionary<string, string> AllKeys()
    {
        Dictionary<string, string> keys = new Dictionary<string, string>();
        foreach (string[] tab in BoostTypeDict.Values)
        {
            foreach (string key in tab)
            {
                keys[key] = key;
            }
        }
        return keys;
    }

    /// <summary>
    /// A percent benefit (a fraction) reads "+12.5%", a flat one "+300"; zero reads "0".
    /// </summary>
    public static void SetupEffectStr(UILabel label, float value)
    {
        if (label == null)
        {
            return;
        }
        label.text = EffectString(value);
    }

    public static string EffectString(float value)
    {
        if (value == 0f)
        {
            return "0";
        }
        string sign = value > 0f ? "+" : "-";
        float abs = Math.Abs(value);
        if (abs < 1f || abs != (float)Math.Floor(abs))
        {
            return sign + Math.Round(abs * 100f, 2) + "%";
        }
        return sign + Utils.FormatThousands(((long)abs).ToString());
    }

    /// <summary>
    /// Titles looked up by key: the translation of the key's localization id, read when asked, so
    /// a language change shows at once. An unknown key throws, as a dictionary does.
    /// </summary>
    public class LocalizedTitles<TKey>
    {
        private readonly Dictionary<TKey, string> _ids;

        public LocalizedTitles(Dictionary<TKey, string> ids)
        {
            _ids = ids;
        }

        public string this[TKey key]
        {
            get { return ScriptLocalization.Get(_ids[key], true); }
        }

        public bool ContainsKey(TKey key)
        {
            return _ids.ContainsKey(key);
        }
    }
}
