/*
 * Builds and holds one shared lookup table that maps action keys to the settings for the round
 * buttons shown around a selected city building. Each entry pairs an atlas, a sprite name, a text
 * key, a handler and a flag, and the handler is bound to a method name on a city-side object. The
 * Instance getter creates the table on first use and fills it once. Create empties the table and
 * refills it, so the handler targets and the formatted text are taken again from whatever the
 * singletons and config return at that moment.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;

public class CityCircleBtnCollection
{
    /// <summary>
    /// Set on the first read of Instance and kept from then on; nothing here clears it.
    /// </summary>
    private static CityCircleBtnCollection _instance;

    /// <summary>
    /// Keyed by case-sensitive action strings. Dictionary.Add throws ArgumentException on a
    /// duplicate key, so the table must be empty before Init runs.
    /// </summary>
    private Dictionary<string, CityCircleBtnPara> circleBtnPair = new Dictionary<string, CityCircleBtnPara>();
    public CityCircleBtnCollection() {}

    /// <summary>
    /// The first read constructs the object, stores it in _instance and then calls Init; later
    /// reads return that same object without refilling. _instance is assigned before Init runs, so
    /// if Init throws partway, later reads get a table holding only the entries added before the
    /// failure.
    /// </summary>
    public static CityCircleBtnCollection Instance {
        get {
            if (_instance == null)
            {
                _instance = new CityCircleBtnCollection();
                if (_instance == null)
                    throw new System.ArgumentException("lost of CircleBtnCollection");
                _instance.Init();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Returns the live dictionary, not a copy, so a caller that adds or removes entries changes
    /// what every other caller sees until the next Create.
    /// </summary>
    public Dictionary<string, CityCircleBtnPara> CircleBtnPair {
        get{ return circleBtnPair; }
    }

    /// <summary>
    /// Each target expression, such as UIManager.inst.publicHUD, CitadelSystem.inst or
    /// CityTouchCircle.Instance, is evaluated as its entry is built, so those objects must be
    /// reachable when Init runs. Every entry here passes true as its fifth argument.
    /// </summary>
    private void Init() {

        //City buttons.
        circleBtnPair.Add("dk_detail", new CityCircleBtnPara(AtlasType.Gui_2, "icon_dragon_knight", "id_dragon_knight_details", new EventDelegate(UIManager.inst.publicHUD, "OnDKDetailPressed"), true));
        circleBtnPair.Add("dk_forge", new CityCircleBtnPara(AtlasType.Gui_2, "icon_forging", "id_dragon_knight_equipment", new EventDelegate(UIManager.inst.publicHUD, "OnDKBlacksmithPressed"), true));
        circleBtnPair.Add("dk_armory", new CityCircleBtnPara(AtlasType.Gui_2, "icon_storage_box", "id_dragon_knight_armory", new EventDelegate(UIManager.inst.publicHUD, "OnDKArmoryPressed"), true));
        circleBtnPair.Add("dk_enhance", new CityCircleBtnPara(AtlasType.Gui_2, "icon_equipment_strengthen", "id_equipment_enhance", new EventDelegate(UIManager.inst.publicHUD, "OnDKEnhancePressed"), true));
        circleBtnPair.Add("buildinginfo", new CityCircleBtnPara(AtlasType.Gui_2, "info", "id_info", new EventDelegate(UIManager.inst.publicHUD, "OnInfoBtnPressed"), true));
        // Unlike most of the entries above, this one binds its handler to CitadelSystem.inst
        // rather than the HUD object.
        circleBtnPair.Add("cityinfo", new CityCircleBtnPara(AtlasType.Gui_2, "city_info", "id_boost_list", new EventDelegate(CitadelSystem.inst, "OnCityInfoBtnPressed"), true));
        circleBtnPair.Add("buildingupgrade", new CityCircleBtnPara(AtlasType.Gui_2, "icon_building_upgrade", "id_upgrade", new EventDelegate(UIManager.inst.publicHUD, "OnUpgradeBtnPressed"), true));
        circleBtnPair.Add("forge", new CityCircleBtnPara(AtlasType.Gui_2, "icon_forging", "id_blacksmith", new EventDelegate(UIManager.inst.publicHUD, "OnBlacksmithBtnPressed"), true));
        // The key is "armory", but it is bound to OnGamblingBtnPressed; lookups by this key call
        // that method.
        circleBtnPair.Add("armory", new CityCircleBtnPara(AtlasType.Gui_2, "icon_storage_box", "id_armory", new EventDelegate(UIManager.inst.publicHUD, "OnGamblingBtnPressed"), true));
        circleBtnPair.Add("enhance", new CityCircleBtnPara(AtlasType.Gui_2, "icon_equipment_strengthen", "id_enhance", new EventDelegate(UIManager.inst.publicHUD, "OnEnhanceBtnPressed"), true));
        circleBtnPair.Add("research", new CityCircleBtnPara(AtlasType.Gui_2, "icon_research", "id_research", new EventDelegate(UIManager.inst.publicHUD, "OnResearchBtnPressed"), true));
        circleBtnPair.Add("hospital", new CityCircleBtnPara(AtlasType.Gui_2, "icon_heal", "id_heal", new EventDelegate(UIManager.inst.publicHUD, "OnHospitalBtnPressed"), true));
        circleBtnPair.Add("alliance_hospital", new CityCircleBtnPara(AtlasType.Gui_2, "icon_alliance_heal", "id_alliance_heal", new EventDelegate(CitadelSystem.inst, "OnAllianceHospitalBtnPressed"), true));
        circleBtnPair.Add("kingdom_hospital", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_heal", "id_kingdom_hospital", new EventDelegate(CitadelSystem.inst, "OnKingdomHospitalBtnPressed"), true));
        circleBtnPair.Add("buildingrally", new CityCircleBtnPara(AtlasType.Gui_2, "icon_rally", "id_rally", new EventDelegate(UIManager.inst.publicHUD, "OnRallyBtnPressed"), true));
        circleBtnPair.Add("buildingreinforce", new CityCircleBtnPara(AtlasType.Gui_2, "icon_reinforce", "id_reinforce", new EventDelegate(UIManager.inst.publicHUD, "OnReinforceBtnPressed"), true));
        circleBtnPair.Add("buildingtrade", new CityCircleBtnPara(AtlasType.Gui_2, "icon_trading", "marketplace_resource_help_name", new EventDelegate(UIManager.inst.publicHUD, "OnTradeBtnPressed"), true));
        circleBtnPair.Add("goodstrade", new CityCircleBtnPara(AtlasType.Gui_2, "icon_trading_post", "marketplace_item_trade_name", new EventDelegate(UIManager.inst.publicHUD, "OnGoodsTradeBtnPressed"), true));
        circleBtnPair.Add("watchtower", new CityCircleBtnPara(AtlasType.Gui_2, "icon_watchtower", "id_watch", new EventDelegate(UIManager.inst.publicHUD, "OnWatchtowerBtnPressed"), true));
        // Binds to CityTouchCircle.Instance, so building this table reads that singleton during
        // Init.
        circleBtnPair.Add("actionSpeedup", new CityCircleBtnPara(AtlasType.Gui_2, "icon_city_speedup", "march_speedup", new EventDelegate(CityTouchCircle.Instance, "OnSpeedUpBtnClicked"), true));
        // trainTroops and buildTraps both call OnTrainBtnPressed on the same HUD object, so
        // changing that method changes what both buttons do.
        circleBtnPair.Add("trainTroops", new CityCircleBtnPara(AtlasType.Gui_2, "icon_troop", "id_train", new EventDelegate(UIManager.inst.publicHUD, "OnTrainBtnPressed"), true));
        circleBtnPair.Add("buildTraps", new CityCircleBtnPara(AtlasType.Gui_2, "icon_defense", "id_build", new EventDelegate(UIManager.inst.publicHUD, "OnTrainBtnPressed"), true));
        // Uses the same icon and text key as trainTroops, but its handler lives on
        // CitadelSystem.inst.
        circleBtnPair.Add("collectTroops", new CityCircleBtnPara(AtlasType.Gui_2, "icon_troop", "id_train", new EventDelegate(CitadelSystem.inst, "OnCollectTroopsPressed"), true));
        circleBtnPair.Add("recruitLegend", new CityCircleBtnPara(AtlasType.Gui_2, "icon_hero_recruit", "id_summon_hero", new EventDelegate(CitadelSystem.inst, "OnrecruitLegendPressed"), true));
        circleBtnPair.Add("ownedLegend", new CityCircleBtnPara(AtlasType.Gui_2, "icon_hero_list", "id_hero_chamber", new EventDelegate(CitadelSystem.inst, "OnownedLegendPressed"), true));

        circleBtnPair.Add("cityBoost", new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_city_boost", "id_city_buff", new EventDelegate(CitadelSystem.inst, "OnBoostBtPressed"), true));
        circleBtnPair.Add("sign", new CityCircleBtnPara(AtlasType.Gui_2, "icon_defend", "id_build", new EventDelegate(CitadelSystem.inst, "OnSignPressed"), true));
        circleBtnPair.Add("wish", new CityCircleBtnPara(AtlasType.Gui_2, "icon_wishing_well", "id_wish", new EventDelegate(CitadelSystem.inst, "OnWishPressed"), true));
        circleBtnPair.Add("decoration", new CityCircleBtnPara(AtlasType.Gui_2, "icon_castle_decoration", "id_appearance", new EventDelegate(CitadelSystem.inst, "OnDecoration"), true));

        // Read from game config at Init time; the value stays in the text below until Create runs
        // again.
        long level = ConfigManager.inst.DB_GameConfig.GetLongValue("dragon_shadow_lair_level_min");
        // The sixth argument is the localized template with the config level put in place of {0}.
        // For example, a template holding {0} and a config value of 12 gives text showing 12.
        circleBtnPair.Add("dragonPhantom", new CityCircleBtnPara(AtlasType.Gui_2, "icon_dragon_phantom", "dragon_shadow_name", new EventDelegate(CitadelSystem.inst, "OnDragonPhantomPressed"), true
                                                                 , string.Format(Utils.XLAT("toast_dragon_shadow_lair_level_low"), level)));
        circleBtnPair.Add("dragonSkillEnhance", new CityCircleBtnPara(AtlasType.Gui_2, "icon_dragon_skill_enhance", "id_skill_enhancer", new EventDelegate(CitadelSystem.inst, "OnDragonSkillEnhancePressed"), true));
        circleBtnPair.Add("dragonSkill", new CityCircleBtnPara(AtlasType.Gui_2, "icon_dragon_skills", "id_dragon_skills", new EventDelegate(CitadelSystem.inst, "OnDragonSkillPressed"), true));

        circleBtnPair.Add("dailyActivy", new CityCircleBtnPara(AtlasType.Gui_2, "icon_daily_rewards", "id_daily_activity", new EventDelegate(CitadelSystem.inst, "OnDailyActivyPressed"), true));
    }

    /// <summary>
    /// Clear must come before Init: without it, the first Add of "dk_detail" would throw because
    /// the key is already present. Rebuilding also takes fresh handler targets, the current config
    /// level and freshly localized text.
    /// </summary>
    public void Create() {
        circleBtnPair.Clear();
        Init();
    }
}
