/*
 * Loads the game's static data tables at boot and exposes them through one lazily created
 * instance. Init creates every table object and registers each data file name with the table
 * method that takes its content, in build order. LoadConfigFiles walks that list: ReadTable parses
 * each file, and the parsed table goes to the bound method; tables that came from a real file are
 * counted. ClearData empties the tables and the shared row store that AddData fills, but keeps the
 * registrations, so the next load refills the same objects. The static Get* helpers find a column
 * by header name and convert one cell of a row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DB;
using UnityEngine;

/// <summary>
/// The game's static config: one table object per data file, reached as
/// ConfigManager.inst.DB_*. Init creates the (empty) tables; LoadConfigFiles reads every data file
/// and hands its content to the table's BuildDB. A data file is a JSON object in the shape the
/// tables read: "headers" lists the column names, and every other key is a row's internal id
/// whose value is the array of that row's cells, in header order. The files are
/// BuildConfig.CONFIG_FOLDER/&lt;name&gt;.json; a table without a file loads empty.
/// The static helpers read one cell of such a row.
/// </summary>
public class ConfigManager
{
    /// <summary>
    /// Added to every registered name, both in ReadTable's path and in the build-failure log, so
    /// the name "lookup" reads the file lookup.json.
    /// </summary>
    public const string FILE_EXTENSION = ".json";

    /// <summary>
    /// Null until inst is first read, then kept for the life of the program; ClearData and Init
    /// reset its content but never replace the instance.
    /// </summary>
    private static ConfigManager _inst;

    /// <summary>
    /// Creating the instance runs no Init, so every DB_ field is null until Init or LoadConfigFiles
    /// has run; code that reads a table before the boot's config step gets null, not an empty
    /// table.
    /// </summary>
    public static ConfigManager inst
    {
        get
        {
            if (_inst == null)
            {
                _inst = new ConfigManager();
            }
            return _inst;
        }
    }

    /// <summary>
    /// Every row that a table registers through AddData, by internal id.
    /// </summary>
    private Dictionary<long, object> _datas = new Dictionary<long, object>();

    /// <summary>
    /// Data file names (without extension) and the table methods that take their content, in
    /// load order.
    /// </summary>
    private List<KeyValuePair<string, Action<object>>> _files;

    /// <summary>
    /// Set to false by Init and ClearData and to true only at the end of LoadConfigFiles; it never
    /// says whether each file was present or built without error.
    /// </summary>
    private bool _loaded;

    /// <summary>
    /// True once LoadConfigFiles has run, until ClearData.
    /// </summary>
    public bool Loaded
    {
        get { return _loaded; }
    }

    /// <summary>
    /// Each DB_ field holds one table object, and Init assigns a new empty instance to every one of
    /// them, so a reference to a table taken before a second Init keeps pointing at the old object,
    /// which no later load fills.
    /// </summary>
    public ConfigAbyssCollectReward DB_AbyssCollectReward;
    public ConfigAbyssRankReward DB_AbyssRankReward;
    public ConfigAbyssSpeedUp DB_AbyssSpeedUp;
    public ConfigAbyssTeleport DB_AbyssTeleport;
    public ConfigAchievement DB_Achievement;
    public ConfigAchievementMain DB_AchievementMain;
    public ConfigActivityMain DB_ActivityMain;
    public ConfigActivityMainSub DB_ActivityMainSub;
    public ConfigActivityPriority DB_ActivityPriority;
    public ConfigActivityRequirement DB_ActivityRequirement;
    public ConfigActivityReward DB_ActivityReward;
    public ConfigAlliance_Level DB_Alliance_Level;
    public ConfigAllianceActivityMainSub DB_AllianceActivityMainSub;
    public ConfigAllianceActivityReward DB_AllianceActivityReward;
    public ConfigAllianceBanner DB_AllianceBanner;
    public ConfigAllianceBoss DB_AllianceBoss;
    public ConfigAllianceBossRankReward DB_AllianceBossRankReward;
    public ConfigAllianceBuilding DB_AllianceBuildings;
    /// <summary>
    /// Filled from alliance_celebration_main; this and the next two fields use class names that
    /// differ from the field names, so the file name registered in Init is the link between them.
    /// </summary>
    public ConfigValhallaAllianceCelebrationMain DB_AllianceCelebrationMain;
    public ConfigValhallaAllianceCelebrationReward DB_AllianceCelebrationReward;
    public ConfigValhallaAllianceCelebrationScore DB_AllianceCelebrationScore;
    public ConfigAllianceHeroHallCategory DB_AllianceHeroHallCategory;
    public ConfigAllianceHeroHallShop DB_AllianceHeroHallShop;
    public ConfigAllianceHeroHallSmelter DB_AllianceHeroHallSmelter;
    public ConfigAllianceQuest DB_AllianceQuest;
    public ConfigAllianceSacrifice DB_AllianceSacrifice;
    public ConfigAllianceShop DB_AllianceShop;
    /// <summary>
    /// Fed by two files: alliance_tech through BuildDB and then alliance_tech_tier through
    /// BuildTierDB, always in that order within one load.
    /// </summary>
    public ConfigAllianceTech DB_AllianceTech;
    public ConfigAllianceWarfareInitBenefit DB_AllianceWarfareInitBenefit;
    public Config_AllianceWarRewards DB_AllianceWarRewards;
    public ConfigAllianceWarScoreReward DB_AllianceWarScoreReward;
    public ConfigAnniversary2RankRewards DB_Anniversary2RankRewards;
    public ConfigAnniversary2ScoreRewards DB_Anniversary2ScoreRewards;
    public ConfigAnniversaryChampionMain DB_AnniversaryChampionMain;
    public ConfigAnniversaryChampionRewards DB_AnniversaryChampionRewards;
    public ConfigAnniversaryCommunityeReward DB_AnniversaryCommunityReward;
    public ConfigAnniversaryIapMain DB_AnniversaryIapMain;
    public ConfigArtifact DB_Artifact;
    public ConfigArtifactShop DB_ArtifactShop;
    public ConfigAudio DB_Audio;
    public ConfigBattleWounded DB_BattleWounded;
    public ConfigBenefitCalc DB_BenefitCalc;
    public ConfigBigTimerChest DB_BigTimerChest;
    public ConfigBoost DB_Boosts;
    public ConfigBuff DB_Buff;
    /// <summary>
    /// The loader and Init write this public field; the DB_Building property below reads the same
    /// object and has no setter, so assignments must go through the field.
    /// </summary>
    public ConfigBuilding _DB_Building;
    public ConfigBuilding DB_Building { get { return _DB_Building; } }
    public ConfigBuildingGloryMain DB_BuildingGloryMain;
    public ConfigGloryCallbackActiveReward DB_CallbackActiveReward;
    public ConfigGloryCallbackNumerReward DB_CallbackNumberReward;
    public ConfigCasinoChest DB_CasinoChest;
    public ConfigCasinoJackpot DB_CasinoJackpot;
    public ConfigCasinoRoulette DB_CasinoRoulette;
    /// <summary>
    /// Its file, altar_summon_reward_main, is registered after items rather than beside the tables
    /// declared around it, so it builds later than its place here suggests.
    /// </summary>
    public ConfigAltarSummonRewardMain DB_ConfigAltarSummonRewardMain;
    public ConfigDragon DB_ConfigDragon;
    public ConfigDragonSkillGroup DB_ConfigDragonSkillGroup;
    public ConfigDragonSkillMain DB_ConfigDragonSkillMain;
    public ConfigDragonTendencyBoost DB_ConfigDragonTendencyBoost;
    public ConfigRuralBuildingLimit DB_ConfigRuralBuildingLimit;
    public ConfigShopCommonCategory DB_ConfigShopCommonCategory;
    /// <summary>
    /// One object fed by three files, daily_activity, daily_active_reward and daily_reward_factor,
    /// each through its own build method in that order.
    /// </summary>
    public ConfigDailyActivy DB_DailyActivies;
    public ConfigDestinySealCard DB_DestinySealCard;
    public ConfigDestinySealGroup DB_DestinySealGroup;
    public ConfigDestinySealMain DB_DestinySealMain;
    public ConfigDKArenaParticipateCost DB_DKArenaParticipateCost;
    public ConfigDKArenaParticipateReward DB_DKArenaParticipateReward;
    public ConfigDKArenaTitleReward DB_DKArenaTitleReward;
    public ConfigDragonEmblem DB_DragonEmblem;
    public ConfigDragonEmblemSlot DB_DragonEmblemSlot;
    public ConfigDragonKnightLevel DB_DragonKnightLevel;
    public ConfigDragonKnightSkillStage DB_DragonKnightSkillStage;
    public ConfigDragonKnightTalent DB_DragonKnightTalent;
    public ConfigDragonKnightTalentActive DB_DragonKnightTalentActive;
    public ConfigDragonKnightTalentTree DB_DragonKnightTalentTree;
    public ConfigDragonSkillEnhance DB_DragonSkillEnhance;
    public ConfigDropGroup DB_DropGroup;
    public ConfigDropMain DB_DropMain;
    public ConfigDungeonBuff DB_DungeonBuff;
    public ConfigDungeonChest DB_DungeonChest;
    public ConfigDungeonMain DB_DungeonMain;
    public ConfigDungeonRankingReward DB_DungeonRankingReward;
    public ConfigEquipmentGem DB_EquipmentGem;
    public ConfigEquipmentSuitEnhance DB_EquipmentSuitEnhance;
    public ConfigEquipmentSuitGroup DB_EquipmentSuitGroup;
    public ConfigEquipmentSuitMain DB_EquipmentSuitMain;
    public ConfigExchangeHall DB_ExchangeHall;
    public ConfigExchangeHallSort1 DB_ExchangeHallSort1;
    public ConfigExchangeHallSort2 DB_ExchangeHallSort2;
    public ConfigExchangeHallSort3 DB_ExchangeHallSort3;
    public ConfigFallenKnightMain DB_FallenKnightMain;
    public ConfigFallenKnightRankReward DB_FallenKnightRankReward;
    /// <summary>
    /// Same field-and-getter pattern as _DB_Building: fallen_knight_score_req builds into the
    /// field, and the property only reads it.
    /// </summary>
    public ConfigFallenKnightScoreReq _DB_FallenKnightScoreReq;
    public ConfigFallenKnightScoreReq DB_FallenKnightScoreReq { get { return _DB_FallenKnightScoreReq; } }
    public ConfigFestivalActives DB_FestivalActives;
    public ConfigFestivalExchange DB_FestivalExchange;
    public ConfigFestivalExchangeReward DB_FestivalExchangeReward;
    public ConfigFestivalVisit DB_FestivalVisit;
    /// <summary>
    /// Filled from game_config, the third file built, right after lookup and properties, so every
    /// later table's build runs after it.
    /// </summary>
    public ConfigGameConfig _DB_GameConfig;
    public ConfigGameConfig DB_GameConfig { get { return _DB_GameConfig; } }
    public ConfigEquipmentGemHandbook DB_GemHandbook;
    public ConfigEquipmentGemHandbookSort DB_GemHandbookSort;
    public ConfigGift_Level DB_Gift_Level;
    public ConfigGveBoss DB_GveBoss;
    public ConfigHelp DB_Help;
    public ConfigHero_Equipment DB_Hero_Equipment;
    public ConfigHeroPoint DB_Hero_Point;
    public ConfigHeroProfile DB_HeroProfile;
    public ConfigHeroTalentActive DB_HeroTalentActive;
    public ConfigIAP_DragonPhantom DB_IAPDragonPhantom;
    public ConfigIAP_Gold DB_IAPGold;
    public ConfigIAP_Package DB_IAPPackage;
    public ConfigIAP_PackageGroup DB_IAPPackageGroup;
    public ConfigIAP_PaymentLevel DB_IAPPaymentLevel;
    public ConfigIAP_Platform DB_IAPPlatform;
    public ConfigIAP_PlatformNew DB_IAPPlatform_New;
    public ConfigIAP_FakePrice DB_IAPPrice;
    public ConfigIAP_Rewards DB_IAPRewards;
    public ConfigIapSpecial DB_IapSpecial;
    public ConfigItemCompose DB_ItemCompose;
    public ConfigItem DB_Items;
    public ConfigKingdomBoss DB_KingdomBoss;
    public ConfigKingdomBossReward DB_KingdomBossReward;
    public ConfigKingdomBuff DB_KingdomBuff;
    public ConfigKingdomConfig DB_KingdomConfig;
    public ConfigKingdomDefinitions DB_KingdomDefinitions;
    public ConfigKingSkill DB_KingSkill;
    public ConfigLegend DB_Legend;
    public ConfigLegendPoint DB_LegendPoint;
    public ConfigLegendSkill DB_LegendSkill;
    public ConfigLegendSlot DB_LegendSlots;
    /// <summary>
    /// Filled from lookup, the very first file in the build list; a build that reads from it gets
    /// rows only because of that position.
    /// </summary>
    public ConfigLookup DB_Lookup;
    public ConfigLordTitleMain DB_LordTitleMain;
    public ConfigLordTitleSort DB_LordTitleSort;
    public ConfigLuckyArcher DB_LuckyArcher;
    public ConfigLuckyArcherGroup DB_LuckyArcherGroup;
    public ConfigLuckyArcherRewards DB_LuckyArcherRewards;
    public ConfigLuckyArcherStepCost DB_LuckyArcherStepCost;
    public ConfigMagicSelter DB_MagicSelter;
    public ConfigMagicStore DB_MagicStore;
    public ConfigMagicStoreRefreshPrice DB_MagicStoreRefreshPrice;
    public ConfigNpcStore DB_NpcStore;
    public ConfigNpcStoreRefreshPrice DB_NpcStoreRefreshPrice;
    public ConfigMagicTowerMain DB_MagicTowerMain;
    public ConfigMagicTowerMonster DB_MagicTowerMonster;
    public ConfigMagicTowerPlayerUnit DB_MagicTowerPlayerUnit;
    public ConfigMagicTowerShop DB_MagicTowerShop;
    public ConfigMerlinTrialsGroup DB_MerlinTrialsGroup;
    public ConfigMerlinTrialsLayer DB_MerlinTrialsLayer;
    public ConfigMerlinTrialsMain DB_MerlinTrialsMain;
    public ConfigMerlinTrialsRewards DB_MerlinTrialsRewards;
    public ConfigMerlinTrialsShop DB_MerlinTrialsShop;
    public ConfigMerlinTrialsShopSpecific DB_MerlinTrialsShopSpecific;
    public ConfigMiniWonder DB_MiniWonder;
    public ConfigMonsterDisplay DB_MonsterDisplay;
    public ConfigMoreGame DB_MoreGame;
    public ConfigNPC DB_NPC;
    public ConfigNpcDialogInfo DB_NpcDialog;
    public ConfigNotification DB_Notification;
    public ConfigPackageMigrateRewards DB_PackageMigrateRewards;
    public ConfigParliament DB_Parliament;
    public ConfigParliamentHero DB_ParliamentHero;
    public ConfigParliamentHeroCard DB_ParliamentHeroCard;
    public ConfigParliamentHeroLevel DB_ParliamentHeroLevel;
    /// <summary>
    /// Declared after DB_ParliamentHero but built before it: Init registers parliament_hero_quality
    /// ahead of parliament_hero.
    /// </summary>
    public ConfigParliamentHeroQuality DB_ParliamentHeroQuality;
    public ConfigParliamentHeroStar DB_ParliamentHeroStar;
    public ConfigParliamentHeroSummonGroup DB_ParliamentHeroSummonGroup;
    public ConfigParliamentSuitGroup DB_ParliamentSuitGroup;
    /// <summary>
    /// Filled from personal_activity_rank_reward; the next field takes personal_activity_reward
    /// into a ConfigPersonalActivity object.
    /// </summary>
    public ConfigPersonalActivityRankReward DB_PersonalActivtyRankReward;
    public ConfigPersonalActivity DB_PersonalActivtyReward;
    public ConfigPlayerTalent DB_PlayerTalent;
    public ConfigPrivilege DB_Privilege;
    public ConfigProperties DB_Properties;
    public ConfigQuest DB_Quest;
    public ConfigQuestGroup DB_QuestGroup;
    public ConfigQuestGroupMain DB_QuestGroupMain;
    public ConfigQuestLinkHUD DB_QuestLinkHud;
    public ConfigReturnDailyActiveRewards DB_ReturnDailyActiveRewards;
    public ConfigReturnLoginRewards DB_ReturnLoginRewards;
    public ConfigRuralBlock DB_RuralBlock;
    public ConfigRuralPlotsUnlock DB_RuralPlotsUnlock;
    public ConfigSevenDayRewards DB_SevenDayRewards;
    public ConfigShop DB_Shop;
    public ConfigShopCommonGroup DB_ShopCommonGroup;
    public ConfigShopCommonMain DB_ShopCommonMain;
    public ConfigSimulatorForbidden DB_SimulatorForbidden;
    public ConfigSubscription DB_Subscription;
    public ConfigSuperLoginGroup DB_SuperLoginGroup;
    public ConfigSuperLoginMain DB_SuperLoginMain;
    public ConfigTalentTree DB_TalentTree;
    public ConfigTavernWheelGrade DB_TavernWheelGrade;
    public ConfigTavernWheelGroup DB_TavernWheelGroup;
    public ConfigTavernWheelMain DB_TavernWheelMain;
    public ConfigTechLevels DB_TechLevels;
    public ConfigTechs DB_Techs;
    public ConfigTempleSkill DB_TempleSkill;
    public ConfigTile_Statistics DB_Tile_Statistics;
    public ConfigToast DB_Toast;
    public ConfigTradeAssistanceGroup DB_TradeAssistanceGroup;
    public ConfigTradeAssistanceMain DB_TradeAssistanceMain;
    public ConfigTreasureMap DB_TreasureMap;
    public ConfigTreasury DB_Treasury;
    public ConfigUnit_Statistics DB_Unit_Statistics;
    public ConfigValhallaAchievement DB_ValhallaAchievement;
    /// <summary>
    /// Filled from valhalla_achievement_group, though its class is ConfigAllianceAchievementGroup.
    /// </summary>
    public ConfigAllianceAchievementGroup DB_ValhallaAchievementGroup;
    public ConfigVIP_Level DB_VIP_Level;
    public ConfigWishWell DB_WishWell;
    public ConfigWishWellTimes DB_WishWellTimes;
    public ConfigWonderPackage DB_WonderPackage;
    public ConfigWonderTitle DB_WonderTitle;
    public ConfigWorldBoss DB_WorldBoss;
    public ConfigWorldEncounter DB_WorldEncount;
    public ConfigWorldFlag DB_WorldFlag;
    /// <summary>
    /// The last three table fields lack the DB_ prefix; they are created and loaded like the
    /// others, from dragon_knight_property_rate, dragon_knight_talent_buff and seven_day_quests.
    /// </summary>
    public ConfigDragonKnightPropertyRate DBDragonKnightPropertyRate;
    public ConfigDragonKnightTalentBuff DBDragonKnightTalentBuff;
    public ConfigSevenDayQuests SevenDayQuests;
    // The equipment tables, one set per equipment bag.
    private ConfigEquipmentMain _heroEquipmentMain;
    /// <summary>
    /// These ten fields are private and reached only through the GetEquipment* methods by BagType;
    /// the hero and dragon knight tables of each kind share one class and differ only in which file
    /// fills them.
    /// </summary>
    private ConfigEquipmentMain _dragonKnightEquipmentMain;
    private ConfigEquipmentProperty _heroEquipmentProperty;
    private ConfigEquipmentProperty _dragonKnightEquipmentProperty;
    private ConfigEquipmentScroll _heroEquipmentScroll;
    private ConfigEquipmentScroll _dragonKnightEquipmentScroll;
    private ConfigEquipmentScrollChip _heroEquipmentScrollChip;
    private ConfigEquipmentScrollChip _dragonKnightEquipmentScrollChip;
    private ConfigEquipmentScrollCombine _heroEquipmentScrollCombine;
    private ConfigEquipmentScrollCombine _dragonKnightEquipmentScrollCombine;

    /// <summary>
    /// Creates every table empty, so the DB_* members are never null once the game has started.
    /// Tables of an earlier run are dropped.
    /// </summary>
    public void Init()
    {
        // Each assignment drops the previous table object together with its rows; the shared row
        // store is not touched here, so rows added by earlier builds stay until ClearData.
        DB_AbyssCollectReward = new ConfigAbyssCollectReward();
        DB_AbyssRankReward = new ConfigAbyssRankReward();
        DB_AbyssSpeedUp = new ConfigAbyssSpeedUp();
        DB_AbyssTeleport = new ConfigAbyssTeleport();
        DB_Achievement = new ConfigAchievement();
        DB_AchievementMain = new ConfigAchievementMain();
        DB_ActivityMain = new ConfigActivityMain();
        DB_ActivityMainSub = new ConfigActivityMainSub();
        DB_ActivityPriority = new ConfigActivityPriority();
        DB_ActivityRequirement = new ConfigActivityRequirement();
        DB_ActivityReward = new ConfigActivityReward();
        DB_Alliance_Level = new ConfigAlliance_Level();
        DB_AllianceActivityMainSub = new ConfigAllianceActivityMainSub();
        DB_AllianceActivityReward = new ConfigAllianceActivityReward();
        DB_AllianceBanner = new ConfigAllianceBanner();
        DB_AllianceBoss = new ConfigAllianceBoss();
        DB_AllianceBossRankReward = new ConfigAllianceBossRankReward();
        DB_AllianceBuildings = new ConfigAllianceBuilding();
        DB_AllianceCelebrationMain = new ConfigValhallaAllianceCelebrationMain();
        DB_AllianceCelebrationReward = new ConfigValhallaAllianceCelebrationReward();
        DB_AllianceCelebrationScore = new ConfigValhallaAllianceCelebrationScore();
        DB_AllianceHeroHallCategory = new ConfigAllianceHeroHallCategory();
        DB_AllianceHeroHallShop = new ConfigAllianceHeroHallShop();
        DB_AllianceHeroHallSmelter = new ConfigAllianceHeroHallSmelter();
        DB_AllianceQuest = new ConfigAllianceQuest();
        DB_AllianceSacrifice = new ConfigAllianceSacrifice();
        DB_AllianceShop = new ConfigAllianceShop();
        DB_AllianceTech = new ConfigAllianceTech();
        DB_AllianceWarfareInitBenefit = new ConfigAllianceWarfareInitBenefit();
        DB_AllianceWarRewards = new Config_AllianceWarRewards();
        DB_AllianceWarScoreReward = new ConfigAllianceWarScoreReward();
        DB_Anniversary2RankRewards = new ConfigAnniversary2RankRewards();
        DB_Anniversary2ScoreRewards = new ConfigAnniversary2ScoreRewards();
        DB_AnniversaryChampionMain = new ConfigAnniversaryChampionMain();
        DB_AnniversaryChampionRewards = new ConfigAnniversaryChampionRewards();
        DB_AnniversaryCommunityReward = new ConfigAnniversaryCommunityeReward();
        DB_AnniversaryIapMain = new ConfigAnniversaryIapMain();
        DB_Artifact = new ConfigArtifact();
        DB_ArtifactShop = new ConfigArtifactShop();
        DB_Audio = new ConfigAudio();
        DB_BattleWounded = new ConfigBattleWounded();
        DB_BenefitCalc = new ConfigBenefitCalc();
        DB_BigTimerChest = new ConfigBigTimerChest();
        DB_Boosts = new ConfigBoost();
        DB_Buff = new ConfigBuff();
        // Assigned through the backing field because DB_Building has no setter; the same holds for
        // _DB_FallenKnightScoreReq and _DB_GameConfig below.
        _DB_Building = new ConfigBuilding();
        DB_BuildingGloryMain = new ConfigBuildingGloryMain();
        DB_CallbackActiveReward = new ConfigGloryCallbackActiveReward();
        DB_CallbackNumberReward = new ConfigGloryCallbackNumerReward();
        DB_CasinoChest = new ConfigCasinoChest();
        DB_CasinoJackpot = new ConfigCasinoJackpot();
        DB_CasinoRoulette = new ConfigCasinoRoulette();
        DB_ConfigAltarSummonRewardMain = new ConfigAltarSummonRewardMain();
        DB_ConfigDragon = new ConfigDragon();
        DB_ConfigDragonSkillGroup = new ConfigDragonSkillGroup();
        DB_ConfigDragonSkillMain = new ConfigDragonSkillMain();
        DB_ConfigDragonTendencyBoost = new ConfigDragonTendencyBoost();
        DB_ConfigRuralBuildingLimit = new ConfigRuralBuildingLimit();
        DB_ConfigShopCommonCategory = new ConfigShopCommonCategory();
        DB_DailyActivies = new ConfigDailyActivy();
        DB_DestinySealCard = new ConfigDestinySealCard();
        DB_DestinySealGroup = new ConfigDestinySealGroup();
        DB_DestinySealMain = new ConfigDestinySealMain();
        DB_DKArenaParticipateCost = new ConfigDKArenaParticipateCost();
        DB_DKArenaParticipateReward = new ConfigDKArenaParticipateReward();
        DB_DKArenaTitleReward = new ConfigDKArenaTitleReward();
        DB_DragonEmblem = new ConfigDragonEmblem();
        DB_DragonEmblemSlot = new ConfigDragonEmblemSlot();
        DB_DragonKnightLevel = new ConfigDragonKnightLevel();
        DB_DragonKnightSkillStage = new ConfigDragonKnightSkillStage();
        DB_DragonKnightTalent = new ConfigDragonKnightTalent();
        DB_DragonKnightTalentActive = new ConfigDragonKnightTalentActive();
        DB_DragonKnightTalentTree = new ConfigDragonKnightTalentTree();
        DB_DragonSkillEnhance = new ConfigDragonSkillEnhance();
        DB_DropGroup = new ConfigDropGroup();
        DB_DropMain = new ConfigDropMain();
        DB_DungeonBuff = new ConfigDungeonBuff();
        DB_DungeonChest = new ConfigDungeonChest();
        DB_DungeonMain = new ConfigDungeonMain();
        DB_DungeonRankingReward = new ConfigDungeonRankingReward();
        DB_EquipmentGem = new ConfigEquipmentGem();
        DB_EquipmentSuitEnhance = new ConfigEquipmentSuitEnhance();
        DB_EquipmentSuitGroup = new ConfigEquipmentSuitGroup();
        DB_EquipmentSuitMain = new ConfigEquipmentSuitMain();
        DB_ExchangeHall = new ConfigExchangeHall();
        DB_ExchangeHallSort1 = new ConfigExchangeHallSort1();
        DB_ExchangeHallSort2 = new ConfigExchangeHallSort2();
        DB_ExchangeHallSort3 = new ConfigExchangeHallSort3();
        DB_FallenKnightMain = new ConfigFallenKnightMain();
        DB_FallenKnightRankReward = new ConfigFallenKnightRankReward();
        _DB_FallenKnightScoreReq = new ConfigFallenKnightScoreReq();
        DB_FestivalActives = new ConfigFestivalActives();
        DB_FestivalExchange = new ConfigFestivalExchange();
        DB_FestivalExchangeReward = new ConfigFestivalExchangeReward();
        DB_FestivalVisit = new ConfigFestivalVisit();
        _DB_GameConfig = new ConfigGameConfig();
        DB_GemHandbook = new ConfigEquipmentGemHandbook();
        DB_GemHandbookSort = new ConfigEquipmentGemHandbookSort();
        DB_Gift_Level = new ConfigGift_Level();
        DB_GveBoss = new ConfigGveBoss();
        DB_Help = new ConfigHelp();
        DB_Hero_Equipment = new ConfigHero_Equipment();
        DB_Hero_Point = new ConfigHeroPoint();
        DB_HeroProfile = new ConfigHeroProfile();
        DB_HeroTalentActive = new ConfigHeroTalentActive();
        DB_IAPDragonPhantom = new ConfigIAP_DragonPhantom();
        DB_IAPGold = new ConfigIAP_Gold();
        DB_IAPPackage = new ConfigIAP_Package();
        DB_IAPPackageGroup = new ConfigIAP_PackageGroup();
        DB_IAPPaymentLevel = new ConfigIAP_PaymentLevel();
        DB_IAPPlatform = new ConfigIAP_Platform();
        DB_IAPPlatform_New = new ConfigIAP_PlatformNew();
        DB_IAPPrice = new ConfigIAP_FakePrice();
        DB_IAPRewards = new ConfigIAP_Rewards();
        DB_IapSpecial = new ConfigIapSpecial();
        DB_ItemCompose = new ConfigItemCompose();
        DB_Items = new ConfigItem();
        DB_KingdomBoss = new ConfigKingdomBoss();
        DB_KingdomBossReward = new ConfigKingdomBossReward();
        DB_KingdomBuff = new ConfigKingdomBuff();
        DB_KingdomConfig = new ConfigKingdomConfig();
        DB_KingdomDefinitions = new ConfigKingdomDefinitions();
        DB_KingSkill = new ConfigKingSkill();
        DB_Legend = new ConfigLegend();
        DB_LegendPoint = new ConfigLegendPoint();
        DB_LegendSkill = new ConfigLegendSkill();
        DB_LegendSlots = new ConfigLegendSlot();
        DB_Lookup = new ConfigLookup();
        DB_LordTitleMain = new ConfigLordTitleMain();
        DB_LordTitleSort = new ConfigLordTitleSort();
        DB_LuckyArcher = new ConfigLuckyArcher();
        DB_LuckyArcherGroup = new ConfigLuckyArcherGroup();
        DB_LuckyArcherRewards = new ConfigLuckyArcherRewards();
        DB_LuckyArcherStepCost = new ConfigLuckyArcherStepCost();
        DB_MagicSelter = new ConfigMagicSelter();
        DB_MagicStore = new ConfigMagicStore();
        DB_MagicStoreRefreshPrice = new ConfigMagicStoreRefreshPrice();
        DB_NpcStore = new ConfigNpcStore();
        DB_NpcStoreRefreshPrice = new ConfigNpcStoreRefreshPrice();
        DB_MagicTowerMain = new ConfigMagicTowerMain();
        DB_MagicTowerMonster = new ConfigMagicTowerMonster();
        DB_MagicTowerPlayerUnit = new ConfigMagicTowerPlayerUnit();
        DB_MagicTowerShop = new ConfigMagicTowerShop();
        DB_MerlinTrialsGroup = new ConfigMerlinTrialsGroup();
        DB_MerlinTrialsLayer = new ConfigMerlinTrialsLayer();
        DB_MerlinTrialsMain = new ConfigMerlinTrialsMain();
        DB_MerlinTrialsRewards = new ConfigMerlinTrialsRewards();
        DB_MerlinTrialsShop = new ConfigMerlinTrialsShop();
        DB_MerlinTrialsShopSpecific = new ConfigMerlinTrialsShopSpecific();
        DB_MiniWonder = new ConfigMiniWonder();
        DB_MonsterDisplay = new ConfigMonsterDisplay();
        DB_MoreGame = new ConfigMoreGame();
        DB_NPC = new ConfigNPC();
        DB_NpcDialog = new ConfigNpcDialogInfo();
        DB_Notification = new ConfigNotification();
        DB_PackageMigrateRewards = new ConfigPackageMigrateRewards();
        DB_Parliament = new ConfigParliament();
        DB_ParliamentHero = new ConfigParliamentHero();
        DB_ParliamentHeroCard = new ConfigParliamentHeroCard();
        DB_ParliamentHeroLevel = new ConfigParliamentHeroLevel();
        DB_ParliamentHeroQuality = new ConfigParliamentHeroQuality();
        DB_ParliamentHeroStar = new ConfigParliamentHeroStar();
        DB_ParliamentHeroSummonGroup = new ConfigParliamentHeroSummonGroup();
        DB_ParliamentSuitGroup = new ConfigParliamentSuitGroup();
        DB_PersonalActivtyRankReward = new ConfigPersonalActivityRankReward();
        DB_PersonalActivtyReward = new ConfigPersonalActivity();
        DB_PlayerTalent = new ConfigPlayerTalent();
        DB_Privilege = new ConfigPrivilege();
        DB_Properties = new ConfigProperties();
        DB_Quest = new ConfigQuest();
        DB_QuestGroup = new ConfigQuestGroup();
        DB_QuestGroupMain = new ConfigQuestGroupMain();
        DB_QuestLinkHud = new ConfigQuestLinkHUD();
        DB_ReturnDailyActiveRewards = new ConfigReturnDailyActiveRewards();
        DB_ReturnLoginRewards = new ConfigReturnLoginRewards();
        DB_RuralBlock = new ConfigRuralBlock();
        DB_RuralPlotsUnlock = new ConfigRuralPlotsUnlock();
        DB_SevenDayRewards = new ConfigSevenDayRewards();
        DB_Shop = new ConfigShop();
        DB_ShopCommonGroup = new ConfigShopCommonGroup();
        DB_ShopCommonMain = new ConfigShopCommonMain();
        DB_SimulatorForbidden = new ConfigSimulatorForbidden();
        DB_Subscription = new ConfigSubscription();
        DB_SuperLoginGroup = new ConfigSuperLoginGroup();
        DB_SuperLoginMain = new ConfigSuperLoginMain();
        DB_TalentTree = new ConfigTalentTree();
        DB_TavernWheelGrade = new ConfigTavernWheelGrade();
        DB_TavernWheelGroup = new ConfigTavernWheelGroup();
        DB_TavernWheelMain = new ConfigTavernWheelMain();
        DB_TechLevels = new ConfigTechLevels();
        DB_Techs = new ConfigTechs();
        DB_TempleSkill = new ConfigTempleSkill();
        DB_Tile_Statistics = new ConfigTile_Statistics();
        DB_Toast = new ConfigToast();
        DB_TradeAssistanceGroup = new ConfigTradeAssistanceGroup();
        DB_TradeAssistanceMain = new ConfigTradeAssistanceMain();
        DB_TreasureMap = new ConfigTreasureMap();
        DB_Treasury = new ConfigTreasury();
        DB_Unit_Statistics = new ConfigUnit_Statistics();
        DB_ValhallaAchievement = new ConfigValhallaAchievement();
        DB_ValhallaAchievementGroup = new ConfigAllianceAchievementGroup();
        DB_VIP_Level = new ConfigVIP_Level();
        DB_WishWell = new ConfigWishWell();
        DB_WishWellTimes = new ConfigWishWellTimes();
        DB_WonderPackage = new ConfigWonderPackage();
        DB_WonderTitle = new ConfigWonderTitle();
        DB_WorldBoss = new ConfigWorldBoss();
        DB_WorldEncount = new ConfigWorldEncounter();
        DB_WorldFlag = new ConfigWorldFlag();
        DBDragonKnightPropertyRate = new ConfigDragonKnightPropertyRate();
        DBDragonKnightTalentBuff = new ConfigDragonKnightTalentBuff();
        SevenDayQuests = new ConfigSevenDayQuests();
        // Two instances of each equipment class are made: the file registered for each one and the
        // BagType given to the getters decide which instance is used.
        _heroEquipmentMain = new ConfigEquipmentMain();
        _dragonKnightEquipmentMain = new ConfigEquipmentMain();
        _heroEquipmentProperty = new ConfigEquipmentProperty();
        _dragonKnightEquipmentProperty = new ConfigEquipmentProperty();
        _heroEquipmentScroll = new ConfigEquipmentScroll();
        _dragonKnightEquipmentScroll = new ConfigEquipmentScroll();
        _heroEquipmentScrollChip = new ConfigEquipmentScrollChip();
        _dragonKnightEquipmentScrollChip = new ConfigEquipmentScrollChip();
        _heroEquipmentScrollCombine = new ConfigEquipmentScrollCombine();
        _dragonKnightEquipmentScrollCombine = new ConfigEquipmentScrollCombine();

        // A new list on each call, so registrations from an earlier Init are not kept; the order
        // of AddFile calls below is exactly the order in which LoadConfigFiles builds.
        _files = new List<KeyValuePair<string, Action<object>>>();
        // Tables that others read while they build come first.
        AddFile("lookup", DB_Lookup.BuildDB);
        AddFile("properties", DB_Properties.BuildDB);
        AddFile("game_config", _DB_GameConfig.BuildDB);
        AddFile("abyss_collect_reward", DB_AbyssCollectReward.BuildDB);
        AddFile("abyss_rank_reward", DB_AbyssRankReward.BuildDB);
        AddFile("abyss_speed_up", DB_AbyssSpeedUp.BuildDB);
        AddFile("abyss_teleport", DB_AbyssTeleport.BuildDB);
        AddFile("achievement", DB_Achievement.BuildDB);
        AddFile("achievement_main", DB_AchievementMain.BuildDB);
        AddFile("activity_main", DB_ActivityMain.BuildDB);
        AddFile("activity_main_sub", DB_ActivityMainSub.BuildDB);
        AddFile("activity_priority", DB_ActivityPriority.BuildDB);
        AddFile("activity_requirement", DB_ActivityRequirement.BuildDB);
        AddFile("activity_reward", DB_ActivityReward.BuildDB);
        AddFile("alliance_level", DB_Alliance_Level.BuildDB);
        AddFile("alliance_activity_main_sub", DB_AllianceActivityMainSub.BuildDB);
        AddFile("alliance_activity_reward", DB_AllianceActivityReward.BuildDB);
        AddFile("alliance_banner", DB_AllianceBanner.BuildDB);
        AddFile("alliance_boss", DB_AllianceBoss.BuildDB);
        AddFile("alliance_boss_rank_reward", DB_AllianceBossRankReward.BuildDB);
        AddFile("alliance_buildings", DB_AllianceBuildings.BuildDB);
        AddFile("alliance_celebration_main", DB_AllianceCelebrationMain.BuildDB);
        AddFile("alliance_celebration_reward", DB_AllianceCelebrationReward.BuildDB);
        AddFile("alliance_celebration_score", DB_AllianceCelebrationScore.BuildDB);
        AddFile("alliance_hero_hall_category", DB_AllianceHeroHallCategory.BuildDB);
        AddFile("alliance_hero_hall_shop", DB_AllianceHeroHallShop.BuildDB);
        AddFile("alliance_hero_hall_smelter", DB_AllianceHeroHallSmelter.BuildDB);
        AddFile("alliance_quest", DB_AllianceQuest.BuildDB);
        AddFile("alliance_sacrifice", DB_AllianceSacrifice.BuildDB);
        AddFile("alliance_shop", DB_AllianceShop.BuildDB);
        AddFile("alliance_tech", DB_AllianceTech.BuildDB);
        // Same table object as the line before; its tier data is built only after alliance_tech
        // has gone through BuildDB.
        AddFile("alliance_tech_tier", DB_AllianceTech.BuildTierDB);
        AddFile("alliance_warfare_init_benefit", DB_AllianceWarfareInitBenefit.BuildDB);
        AddFile("alliance_war_rewards", DB_AllianceWarRewards.BuildDB);
        AddFile("alliance_war_score_reward", DB_AllianceWarScoreReward.BuildDB);
        AddFile("anniversary2_rank_rewards", DB_Anniversary2RankRewards.BuildDB);
        AddFile("anniversary2_score_rewards", DB_Anniversary2ScoreRewards.BuildDB);
        AddFile("anniversary_champion_main", DB_AnniversaryChampionMain.BuildDB);
        AddFile("anniversary_champion_rewards", DB_AnniversaryChampionRewards.BuildDB);
        AddFile("anniversary_community_reward", DB_AnniversaryCommunityReward.BuildDB);
        AddFile("anniversary_iap_main", DB_AnniversaryIapMain.BuildDB);
        AddFile("artifact", DB_Artifact.BuildDB);
        AddFile("artifact_shop", DB_ArtifactShop.BuildDB);
        AddFile("audio", DB_Audio.BuildDB);
        AddFile("battle_wounded", DB_BattleWounded.BuildDB);
        AddFile("benefit_calc", DB_BenefitCalc.BuildDB);
        AddFile("big_timer_chest", DB_BigTimerChest.BuildDB);
        AddFile("boosts", DB_Boosts.BuildDB);
        AddFile("buff", DB_Buff.BuildDB);
        AddFile("building", _DB_Building.BuildDB);
        AddFile("building_glory_main", DB_BuildingGloryMain.BuildDB);
        AddFile("callback_active_reward", DB_CallbackActiveReward.BuildDB);
        AddFile("callback_number_reward", DB_CallbackNumberReward.BuildDB);
        AddFile("casino_chest", DB_CasinoChest.BuildDB);
        AddFile("casino_jackpot", DB_CasinoJackpot.BuildDB);
        AddFile("casino_roulette", DB_CasinoRoulette.BuildDB);
        AddFile("dragon", DB_ConfigDragon.BuildDB);
        AddFile("dragon_skill_group", DB_ConfigDragonSkillGroup.BuildDB);
        AddFile("dragon_skill_main", DB_ConfigDragonSkillMain.BuildDB);
        AddFile("dragon_tendency_boost", DB_ConfigDragonTendencyBoost.BuildDB);
        AddFile("rural_building_limit", DB_ConfigRuralBuildingLimit.BuildDB);
        AddFile("shop_common_category", DB_ConfigShopCommonCategory.BuildDB);
        // Three entries for one object: each file has its own build method on DB_DailyActivies,
        // run one after another in this order.
        AddFile("daily_activity", DB_DailyActivies.BuildDB_DailyActivyInfo);
        AddFile("daily_active_reward", DB_DailyActivies.BuildDB_DailyActiveRewardInfo);
        AddFile("daily_reward_factor", DB_DailyActivies.BuildDB_DailyRewardFactor);
        AddFile("destiny_seal_card", DB_DestinySealCard.BuildDB);
        AddFile("destiny_seal_group", DB_DestinySealGroup.BuildDB);
        AddFile("destiny_seal_main", DB_DestinySealMain.BuildDB);
        AddFile("dk_arena_participate_cost", DB_DKArenaParticipateCost.BuildDB);
        AddFile("dk_arena_participate_reward", DB_DKArenaParticipateReward.BuildDB);
        AddFile("dk_arena_title_reward", DB_DKArenaTitleReward.BuildDB);
        AddFile("dragon_emblem", DB_DragonEmblem.BuildDB);
        AddFile("dragon_emblem_slot", DB_DragonEmblemSlot.BuildDB);
        AddFile("dragon_knight_level", DB_DragonKnightLevel.BuildDB);
        AddFile("dragon_knight_skill_stage", DB_DragonKnightSkillStage.BuildDB);
        AddFile("dragon_knight_talent", DB_DragonKnightTalent.BuildDB);
        AddFile("dragon_knight_talent_active", DB_DragonKnightTalentActive.BuildDB);
        AddFile("dragon_knight_talent_tree", DB_DragonKnightTalentTree.BuildDB);
        AddFile("dragon_skill_enhance", DB_DragonSkillEnhance.BuildDB);
        AddFile("drop_group", DB_DropGroup.BuildDB);
        AddFile("drop_main", DB_DropMain.BuildDB);
        AddFile("dungeon_buff", DB_DungeonBuff.BuildDB);
        AddFile("dungeon_chest", DB_DungeonChest.BuildDB);
        AddFile("dungeon_main", DB_DungeonMain.BuildDB);
        AddFile("dungeon_ranking_reward", DB_DungeonRankingReward.BuildDB);
        AddFile("equipment_gem", DB_EquipmentGem.BuildDB);
        AddFile("equipment_suit_enhance", DB_EquipmentSuitEnhance.BuildDB);
        AddFile("equipment_suit_group", DB_EquipmentSuitGroup.BuildDB);
        AddFile("equipment_suit_main", DB_EquipmentSuitMain.BuildDB);
        AddFile("exchange_hall", DB_ExchangeHall.BuildDB);
        AddFile("exchange_hall_sort1", DB_ExchangeHallSort1.BuildDB);
        AddFile("exchange_hall_sort2", DB_ExchangeHallSort2.BuildDB);
        AddFile("exchange_hall_sort3", DB_ExchangeHallSort3.BuildDB);
        AddFile("fallen_knight_main", DB_FallenKnightMain.BuildDB);
        AddFile("fallen_knight_rank_reward", DB_FallenKnightRankReward.BuildDB);
        AddFile("fallen_knight_score_req", _DB_FallenKnightScoreReq.BuildDB);
        AddFile("festival_actives", DB_FestivalActives.BuildDB);
        AddFile("festival_exchange", DB_FestivalExchange.BuildDB);
        AddFile("festival_exchange_reward", DB_FestivalExchangeReward.BuildDB);
        AddFile("festival_visit", DB_FestivalVisit.BuildDB);
        AddFile("gem_handbook", DB_GemHandbook.BuildDB);
        AddFile("gem_handbook_sort", DB_GemHandbookSort.BuildDB);
        AddFile("gift_level", DB_Gift_Level.BuildDB);
        AddFile("gve_boss", DB_GveBoss.BuildDB);
        AddFile("help", DB_Help.BuildDB);
        AddFile("hero_equipment", DB_Hero_Equipment.BuildDB);
        AddFile("hero_point", DB_Hero_Point.BuildDB);
        AddFile("hero_profile", DB_HeroProfile.BuildDB);
        AddFile("hero_talent_active", DB_HeroTalentActive.BuildDB);
        AddFile("iap_dragon_phantom", DB_IAPDragonPhantom.BuildDB);
        AddFile("iap_gold", DB_IAPGold.BuildDB);
        AddFile("iap_package", DB_IAPPackage.BuildDB);
        AddFile("iap_package_group", DB_IAPPackageGroup.BuildDB);
        AddFile("iap_payment_level", DB_IAPPaymentLevel.BuildDB);
        AddFile("iap_platform", DB_IAPPlatform.BuildDB);
        AddFile("iap_platform_new", DB_IAPPlatform_New.BuildDB);
        AddFile("iap_price", DB_IAPPrice.BuildDB);
        AddFile("iap_rewards", DB_IAPRewards.BuildDB);
        AddFile("iap_special", DB_IapSpecial.BuildDB);
        AddFile("item_compose", DB_ItemCompose.BuildDB);
        AddFile("items", DB_Items.BuildDB);
        // Registered here, after items, so it builds after the item table; moving the line changes
        // that order.
        AddFile("altar_summon_reward_main", DB_ConfigAltarSummonRewardMain.BuildDB);
        AddFile("kingdom_boss", DB_KingdomBoss.BuildDB);
        AddFile("kingdom_boss_reward", DB_KingdomBossReward.BuildDB);
        AddFile("kingdom_buff", DB_KingdomBuff.BuildDB);
        AddFile("kingdom_config", DB_KingdomConfig.BuildDB);
        AddFile("kingdom_definitions", DB_KingdomDefinitions.BuildDB);
        AddFile("king_skill", DB_KingSkill.BuildDB);
        AddFile("legend", DB_Legend.BuildDB);
        AddFile("legend_point", DB_LegendPoint.BuildDB);
        AddFile("legend_skill", DB_LegendSkill.BuildDB);
        AddFile("legend_slots", DB_LegendSlots.BuildDB);
        AddFile("lord_title_main", DB_LordTitleMain.BuildDB);
        AddFile("lord_title_sort", DB_LordTitleSort.BuildDB);
        AddFile("lucky_archer", DB_LuckyArcher.BuildDB);
        AddFile("lucky_archer_group", DB_LuckyArcherGroup.BuildDB);
        AddFile("lucky_archer_rewards", DB_LuckyArcherRewards.BuildDB);
        AddFile("lucky_archer_step_cost", DB_LuckyArcherStepCost.BuildDB);
        AddFile("magic_selter", DB_MagicSelter.BuildDB);
        AddFile("magic_store", DB_MagicStore.BuildDB);
        AddFile("magic_store_refresh_price", DB_MagicStoreRefreshPrice.BuildDB);
        AddFile("npc_store", DB_NpcStore.BuildDB);
        AddFile("npc_store_refresh_price", DB_NpcStoreRefreshPrice.BuildDB);
        AddFile("magic_tower_main", DB_MagicTowerMain.BuildDB);
        AddFile("magic_tower_monster", DB_MagicTowerMonster.BuildDB);
        AddFile("magic_tower_player_unit", DB_MagicTowerPlayerUnit.BuildDB);
        AddFile("magic_tower_shop", DB_MagicTowerShop.BuildDB);
        AddFile("merlin_trials_group", DB_MerlinTrialsGroup.BuildDB);
        AddFile("merlin_trials_layer", DB_MerlinTrialsLayer.BuildDB);
        AddFile("merlin_trials_main", DB_MerlinTrialsMain.BuildDB);
        AddFile("merlin_trials_rewards", DB_MerlinTrialsRewards.BuildDB);
        AddFile("merlin_trials_shop", DB_MerlinTrialsShop.BuildDB);
        AddFile("merlin_trials_shop_specific", DB_MerlinTrialsShopSpecific.BuildDB);
        AddFile("mini_wonder", DB_MiniWonder.BuildDB);
        AddFile("monster_display", DB_MonsterDisplay.BuildDB);
        AddFile("more_game", DB_MoreGame.BuildDB);
        AddFile("npc", DB_NPC.BuildDB);
        AddFile("npc_dialog", DB_NpcDialog.BuildDB);
        AddFile("notification", DB_Notification.BuildDB);
        AddFile("package_migrate_rewards", DB_PackageMigrateRewards.BuildDB);
        AddFile("parliament", DB_Parliament.BuildDB);
        // Before parliament_hero, whose build sorts by quality.
        AddFile("parliament_hero_quality", DB_ParliamentHeroQuality.BuildDB);
        // Moving parliament_hero_quality below this line would run this build before any quality
        // rows exist.
        AddFile("parliament_hero", DB_ParliamentHero.BuildDB);
        AddFile("parliament_hero_card", DB_ParliamentHeroCard.BuildDB);
        AddFile("parliament_hero_level", DB_ParliamentHeroLevel.BuildDB);
        AddFile("parliament_hero_star", DB_ParliamentHeroStar.BuildDB);
        AddFile("parliament_hero_summon_group", DB_ParliamentHeroSummonGroup.BuildDB);
        AddFile("parliament_suit_group", DB_ParliamentSuitGroup.BuildDB);
        AddFile("personal_activity_rank_reward", DB_PersonalActivtyRankReward.BuildDB);
        AddFile("personal_activity_reward", DB_PersonalActivtyReward.BuildDB);
        AddFile("player_talent", DB_PlayerTalent.BuildDB);
        AddFile("privilege", DB_Privilege.BuildDB);
        AddFile("quest", DB_Quest.BuildDB);
        AddFile("quest_group", DB_QuestGroup.BuildDB);
        AddFile("quest_group_main", DB_QuestGroupMain.BuildDB);
        AddFile("quest_link_hud", DB_QuestLinkHud.BuildDB);
        AddFile("return_daily_active_rewards", DB_ReturnDailyActiveRewards.BuildDB);
        AddFile("return_login_rewards", DB_ReturnLoginRewards.BuildDB);
        AddFile("rural_block", DB_RuralBlock.BuildDB);
        AddFile("rural_plots_unlock", DB_RuralPlotsUnlock.BuildDB);
        AddFile("seven_day_rewards", DB_SevenDayRewards.BuildDB);
        AddFile("shop", DB_Shop.BuildDB);
        AddFile("shop_common_group", DB_ShopCommonGroup.BuildDB);
        AddFile("shop_common_main", DB_ShopCommonMain.BuildDB);
        AddFile("simulator_forbidden", DB_SimulatorForbidden.BuildDB);
        AddFile("subscription", DB_Subscription.BuildDB);
        AddFile("super_login_group", DB_SuperLoginGroup.BuildDB);
        AddFile("super_login_main", DB_SuperLoginMain.BuildDB);
        AddFile("talent_tree", DB_TalentTree.BuildDB);
        AddFile("tavern_wheel_grade", DB_TavernWheelGrade.BuildDB);
        AddFile("tavern_wheel_group", DB_TavernWheelGroup.BuildDB);
        AddFile("tavern_wheel_main", DB_TavernWheelMain.BuildDB);
        AddFile("tech_levels", DB_TechLevels.BuildDB);
        AddFile("techs", DB_Techs.BuildDB);
        AddFile("temple_skill", DB_TempleSkill.BuildDB);
        AddFile("tile_statistics", DB_Tile_Statistics.BuildDB);
        AddFile("toast", DB_Toast.BuildDB);
        AddFile("trade_assistance_group", DB_TradeAssistanceGroup.BuildDB);
        AddFile("trade_assistance_main", DB_TradeAssistanceMain.BuildDB);
        AddFile("treasure_map", DB_TreasureMap.BuildDB);
        AddFile("treasury", DB_Treasury.BuildDB);
        AddFile("unit_statistics", DB_Unit_Statistics.BuildDB);
        AddFile("valhalla_achievement", DB_ValhallaAchievement.BuildDB);
        AddFile("valhalla_achievement_group", DB_ValhallaAchievementGroup.BuildDB);
        AddFile("vip_level", DB_VIP_Level.BuildDB);
        AddFile("wish_well", DB_WishWell.BuildDB);
        AddFile("wish_well_times", DB_WishWellTimes.BuildDB);
        AddFile("wonder_package", DB_WonderPackage.BuildDB);
        AddFile("wonder_title", DB_WonderTitle.BuildDB);
        AddFile("world_boss", DB_WorldBoss.BuildDB);
        AddFile("world_encounter", DB_WorldEncount.BuildDB);
        AddFile("world_flag", DB_WorldFlag.BuildDB);
        AddFile("dragon_knight_property_rate", DBDragonKnightPropertyRate.BuildDB);
        AddFile("dragon_knight_talent_buff", DBDragonKnightTalentBuff.BuildDB);
        AddFile("seven_day_quests", SevenDayQuests.BuildDB);

        // The equipment files come last, hero and dragon knight interleaved; each pair fills two
        // instances of the same class, as chosen by the private field each method is bound to.
        AddFile("hero_equipment_main", _heroEquipmentMain.BuildDB);
        AddFile("dragon_knight_equipment_main", _dragonKnightEquipmentMain.BuildDB);
        AddFile("hero_equipment_property", _heroEquipmentProperty.BuildDB);
        AddFile("dragon_knight_equipment_property", _dragonKnightEquipmentProperty.BuildDB);
        AddFile("hero_equipment_scroll", _heroEquipmentScroll.BuildDB);
        AddFile("dragon_knight_equipment_scroll", _dragonKnightEquipmentScroll.BuildDB);
        AddFile("hero_equipment_scroll_chip", _heroEquipmentScrollChip.BuildDB);
        AddFile("dragon_knight_equipment_scroll_chip", _dragonKnightEquipmentScrollChip.BuildDB);
        AddFile("hero_equipment_scroll_combine", _heroEquipmentScrollCombine.BuildDB);
        AddFile("dragon_knight_equipment_scroll_combine", _dragonKnightEquipmentScrollCombine.BuildDB);

        // The tables made above are all empty, so Loaded stays false until LoadConfigFiles runs.
        _loaded = false;
    }

    /// <summary>
    /// Only appends to _files, which must already exist, so it is called only from Init after the
    /// list is created; a name registered twice would be read and built twice.
    /// </summary>
    private void AddFile(string name, Action<object> build)
    {
        _files.Add(new KeyValuePair<string, Action<object>>(name, build));
    }

    /// <summary>
    /// The boot's config step: reads every data file and builds its table, creating the tables
    /// first if Init has not run. A table whose build fails is logged and left as far as it got;
    /// the others still load. Returns the number of tables built from a data file.
    /// </summary>
    public int LoadConfigFiles()
    {
        // A null list means Init never ran. After ClearData the list is kept, so a reload calls
        // the same bound methods and fills the same table objects without recreating them.
        if (_files == null)
        {
            Init();
        }
        // Counts only tables whose file was present and whose build returned. Example: with three
        // files where the first builds, the second is missing and the third throws, the result is
        // 1.
        int fromFiles = 0;
        for (int i = 0; i < _files.Count; i++)
        {
            bool fromFile;
            // Reading happens outside the try, so an exception raised while reading or parsing a
            // file leaves the loop, skips the files after it and leaves Loaded as it was.
            Hashtable table = ReadTable(_files[i].Key, out fromFile);
            try
            {
                // A missing file still calls the build, with a table whose header list is empty
                // and that has no rows.
                _files[i].Value(table);
                if (fromFile)
                {
                    fromFiles++;
                }
            }
            catch (Exception e)
            {
                // The message names the data file, as in "building lookup.json failed", followed
                // by the exception text with its stack trace; the loop then goes on with the next
                // file.
                Debug.LogError(string.Format("ConfigManager: building {0}{1} failed: {2}", _files[i].Key, FILE_EXTENSION, e));
            }
        }
        // Set even when some builds failed or every file was missing, so Loaded means the pass
        // ran, not that the data is complete.
        _loaded = true;
        // Tables built from a missing file are not counted, so the difference from the number of
        // registered files is the number of files that were absent, rejected or failed to build.
        return fromFiles;
    }

    /// <summary>
    /// The content of one data file; a missing or unreadable file gives a table with no columns
    /// and no rows.
    /// </summary>
    private Hashtable ReadTable(string name, out bool fromFile)
    {
        // Stays false on every path that returns the empty table, including a file that exists but
        // is rejected.
        fromFile = false;
        // Example: the name "lookup" gives CONFIG_FOLDER combined with lookup.json.
        string path = Path.Combine(BuildConfig.CONFIG_FOLDER, name + FILE_EXTENSION);
        // A missing file is not logged; only a file that exists but fails the check below is
        // reported.
        if (File.Exists(path))
        {
            // The as cast turns any result that is not a Hashtable into null, as well as a null
            // result, so both reach the error log below.
            Hashtable table = Utils.Json2Object(File.ReadAllText(path), true) as Hashtable;
            // The header entry must be an ArrayList; a file without it, or with a header of
            // another type, is rejected whole, rows and all.
            if (table != null && table[ConfigParse.HEADERS] is ArrayList)
            {
                fromFile = true;
                return table;
            }
            Debug.LogError(string.Format("ConfigManager: {0} is not a config table", path));
        }
        // A new table on every call, so one build cannot change what another receives; the header
        // key is always present, so builds can read headers without a null check.
        Hashtable empty = new Hashtable();
        empty[ConfigParse.HEADERS] = new ArrayList();
        return empty;
    }

    /// <summary>
    /// Empties the tables and the shared row store, for a restart of the game.
    /// </summary>
    public void ClearData()
    {
        // Without Init the table fields are null, so the per-table Clear calls are skipped; the
        // row store and Loaded are still reset below.
        if (_files != null)
        {
            // The table objects stay the same and only their content goes, which lets
            // LoadConfigFiles refill them through the methods registered in Init.
            DB_AbyssCollectReward.Clear();
            DB_AbyssRankReward.Clear();
            DB_AbyssSpeedUp.Clear();
            DB_AbyssTeleport.Clear();
            DB_Achievement.Clear();
            DB_AchievementMain.Clear();
            DB_ActivityPriority.Clear();
            DB_Alliance_Level.Clear();
            DB_AllianceBanner.Clear();
            DB_AllianceCelebrationMain.Clear();
            DB_AllianceCelebrationReward.Clear();
            DB_AllianceCelebrationScore.Clear();
            DB_AllianceHeroHallCategory.Clear();
            DB_AllianceHeroHallShop.Clear();
            DB_AllianceHeroHallSmelter.Clear();
            DB_AllianceSacrifice.Clear();
            DB_AllianceTech.Clear();
            DB_AllianceWarfareInitBenefit.Clear();
            DB_AllianceWarRewards.Clear();
            DB_AllianceWarScoreReward.Clear();
            DB_Anniversary2RankRewards.Clear();
            DB_Anniversary2ScoreRewards.Clear();
            DB_AnniversaryChampionMain.Clear();
            DB_AnniversaryChampionRewards.Clear();
            DB_AnniversaryCommunityReward.Clear();
            DB_AnniversaryIapMain.Clear();
            DB_Audio.Clear();
            DB_BattleWounded.Clear();
            DB_BenefitCalc.Clear();
            DB_BigTimerChest.Clear();
            DB_Boosts.Clear();
            DB_Buff.Clear();
            _DB_Building.Clear();
            DB_BuildingGloryMain.Clear();
            DB_CallbackActiveReward.Clear();
            DB_CallbackNumberReward.Clear();
            DB_ConfigAltarSummonRewardMain.Clear();
            DB_ConfigDragon.Clear();
            DB_ConfigDragonSkillGroup.Clear();
            DB_ConfigDragonSkillMain.Clear();
            DB_ConfigDragonTendencyBoost.Clear();
            DB_ConfigRuralBuildingLimit.Clear();
            DB_DailyActivies.Clear();
            DB_DKArenaParticipateCost.Clear();
            DB_DKArenaParticipateReward.Clear();
            DB_DKArenaTitleReward.Clear();
            DB_DragonEmblem.Clear();
            DB_DragonEmblemSlot.Clear();
            DB_DragonKnightTalent.Clear();
            DB_DragonKnightTalentActive.Clear();
            DB_DragonKnightTalentTree.Clear();
            DB_DragonSkillEnhance.Clear();
            DB_DungeonBuff.Clear();
            DB_DungeonChest.Clear();
            DB_DungeonMain.Clear();
            DB_EquipmentGem.Clear();
            DB_EquipmentSuitEnhance.Clear();
            DB_EquipmentSuitGroup.Clear();
            DB_EquipmentSuitMain.Clear();
            DB_FestivalActives.Clear();
            DB_FestivalExchange.Clear();
            DB_FestivalExchangeReward.Clear();
            DB_FestivalVisit.Clear();
            _DB_GameConfig.Clear();
            DB_GemHandbook.Clear();
            DB_GemHandbookSort.Clear();
            DB_Gift_Level.Clear();
            DB_GveBoss.Clear();
            DB_Help.Clear();
            DB_Hero_Equipment.Clear();
            DB_Hero_Point.Clear();
            DB_HeroProfile.Clear();
            DB_HeroTalentActive.Clear();
            DB_IAPDragonPhantom.Clear();
            DB_IAPGold.Clear();
            DB_IAPPackage.Clear();
            DB_IAPPackageGroup.Clear();
            DB_IAPPaymentLevel.Clear();
            DB_IAPPlatform.Clear();
            DB_IAPPlatform_New.Clear();
            DB_IAPPrice.Clear();
            DB_IAPRewards.Clear();
            DB_IapSpecial.Clear();
            DB_ItemCompose.Clear();
            DB_Items.Clear();
            DB_KingdomBoss.Clear();
            DB_KingdomBossReward.Clear();
            DB_KingdomConfig.Clear();
            DB_KingdomDefinitions.Clear();
            DB_KingSkill.Clear();
            DB_Legend.Clear();
            DB_LegendPoint.Clear();
            DB_LegendSkill.Clear();
            DB_LegendSlots.Clear();
            DB_Lookup.Clear();
            DB_LordTitleMain.Clear();
            DB_LordTitleSort.Clear();
            DB_MagicSelter.Clear();
            DB_MagicStore.Clear();
            DB_MagicStoreRefreshPrice.Clear();
            DB_NpcStore.Clear();
            DB_NpcStoreRefreshPrice.Clear();
            DB_MagicTowerMain.Clear();
            DB_MagicTowerMonster.Clear();
            DB_MagicTowerPlayerUnit.Clear();
            DB_MagicTowerShop.Clear();
            DB_MerlinTrialsGroup.Clear();
            DB_MerlinTrialsLayer.Clear();
            DB_MerlinTrialsMain.Clear();
            DB_MerlinTrialsRewards.Clear();
            DB_MerlinTrialsShop.Clear();
            DB_MerlinTrialsShopSpecific.Clear();
            DB_MiniWonder.Clear();
            DB_MoreGame.Clear();
            DB_NpcDialog.Clear();
            DB_PackageMigrateRewards.Clear();
            DB_ParliamentSuitGroup.Clear();
            DB_PlayerTalent.Clear();
            DB_Privilege.Clear();
            DB_Properties.Clear();
            DB_Quest.Clear();
            DB_QuestGroup.Clear();
            DB_QuestGroupMain.Clear();
            DB_ReturnDailyActiveRewards.Clear();
            DB_ReturnLoginRewards.Clear();
            DB_RuralBlock.Clear();
            DB_RuralPlotsUnlock.Clear();
            DB_SevenDayRewards.Clear();
            DB_Shop.Clear();
            DB_SimulatorForbidden.Clear();
            DB_Subscription.Clear();
            DB_TalentTree.Clear();
            DB_TavernWheelGrade.Clear();
            DB_TavernWheelGroup.Clear();
            DB_TavernWheelMain.Clear();
            DB_TechLevels.Clear();
            DB_Techs.Clear();
            DB_TempleSkill.Clear();
            DB_Tile_Statistics.Clear();
            DB_Toast.Clear();
            DB_TradeAssistanceGroup.Clear();
            DB_TradeAssistanceMain.Clear();
            DB_TreasureMap.Clear();
            DB_Unit_Statistics.Clear();
            DB_ValhallaAchievement.Clear();
            DB_ValhallaAchievementGroup.Clear();
            DB_VIP_Level.Clear();
            DB_WonderPackage.Clear();
            DB_WorldBoss.Clear();
            DB_WorldEncount.Clear();
            DB_WorldFlag.Clear();
            DBDragonKnightPropertyRate.Clear();
            DBDragonKnightTalentBuff.Clear();
            SevenDayQuests.Clear();
            _heroEquipmentMain.Clear();
            _dragonKnightEquipmentMain.Clear();
            _heroEquipmentProperty.Clear();
            _dragonKnightEquipmentProperty.Clear();
            _heroEquipmentScroll.Clear();
            _dragonKnightEquipmentScroll.Clear();
            _heroEquipmentScrollChip.Clear();
            _dragonKnightEquipmentScrollChip.Clear();
            _heroEquipmentScrollCombine.Clear();
            _dragonKnightEquipmentScrollCombine.Clear();
        }
        // Cleared whether or not Init ran, after the tables.
        _datas.Clear();
        // Set false, so Loaded reports an unloaded state until LoadConfigFiles runs again.
        _loaded = false;
    }

    /// <summary>
    /// Registers a row in the shared store by its internal id; a later row with the same id
    /// replaces the earlier one.
    /// </summary>
    public void AddData<T>(long internalId, T data)
    {
        // The indexer assignment never throws on a duplicate: AddData(5, a) then AddData(5, b)
        // leaves only b. Ids from all tables share one key space, so a row from one table can
        // replace a row of another that uses the same id.
        _datas[internalId] = data;
    }

    /// <summary>
    /// Hero and DragonKnight each pick their own instance; every other BagType gives null, which
    /// callers must handle. Before Init both instances are null too.
    /// </summary>
    public ConfigEquipmentMain GetEquipmentMain(BagType type)
    {
        return type == BagType.DragonKnight ? _dragonKnightEquipmentMain : type == BagType.Hero ? _heroEquipmentMain : null;
    }

    /// <summary>
    /// Same bag rule as GetEquipmentMain: DragonKnight, Hero, otherwise null.
    /// </summary>
    public ConfigEquipmentProperty GetEquipmentProperty(BagType type)
    {
        return type == BagType.DragonKnight ? _dragonKnightEquipmentProperty : type == BagType.Hero ? _heroEquipmentProperty : null;
    }

    /// <summary>
    /// Same bag rule: the scroll table of the bag, or null for any other BagType.
    /// </summary>
    public ConfigEquipmentScroll GetEquipmentScroll(BagType type)
    {
        return type == BagType.DragonKnight ? _dragonKnightEquipmentScroll : type == BagType.Hero ? _heroEquipmentScroll : null;
    }

    /// <summary>
    /// Same bag rule: the scroll chip table of the bag, or null for any other BagType.
    /// </summary>
    public ConfigEquipmentScrollChip GetEquipmentScrollChip(BagType type)
    {
        return type == BagType.DragonKnight ? _dragonKnightEquipmentScrollChip : type == BagType.Hero ? _heroEquipmentScrollChip : null;
    }

    /// <summary>
    /// Returns the ConfigEquipmentScrollCombine instance of the bag, with the same null rule as the
    /// other getters.
    /// </summary>
    public ConfigEquipmentScrollCombine GetEquipmentScrollChipCombine(BagType type)
    {
        return type == BagType.DragonKnight ? _dragonKnightEquipmentScrollCombine : type == BagType.Hero ? _heroEquipmentScrollCombine : null;
    }

    /// <summary>
    /// The position of a column in a header row, or -1 when it has none.
    /// </summary>
    public static int GetIndex(ArrayList headers, string name)
    {
        // A null header list finds nothing, so a missing header list reads the same as a missing
        // column.
        if (headers == null)
        {
            return -1;
        }
        // Linear scan. Example: headers ["id", "name", "cost"] and "cost" give 2; "Cost" gives -1.
        for (int i = 0; i < headers.Count; i++)
        {
            // Null entries are skipped, and each other header is turned into text through
            // ConfigParse.ToText before comparison; string == is exact and case-sensitive.
            if (headers[i] != null && ConfigParse.ToText(headers[i]) == name)
            {
                // The first match wins, so when two headers share a name, the later column is
                // never found through this method.
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// The raw cell at index, or null for an index outside the row.
    /// </summary>
    public static object GetRawData(ArrayList items, int index)
    {
        // Also takes the -1 from GetIndex, so GetInt(row, GetIndex(headers, name)) reads an absent
        // column as an absent cell instead of throwing. Example: a row of 3 cells with index 3
        // gives null.
        if (items == null || index < 0 || index >= items.Count)
        {
            return null;
        }
        return items[index];
    }

    /// <summary>
    /// The cell as text; an empty or missing cell gives an empty string.
    /// </summary>
    public static string GetString(ArrayList items, int index)
    {
        // Uses the same ConfigParse.ToText conversion as header matching in GetIndex.
        return ConfigParse.ToText(GetRawData(items, index));
    }

    /// <summary>
    /// The cell as a whole number (a real number is cut toward zero); 0 when empty, missing or not
    /// a number.
    /// </summary>
    public static int GetInt(ArrayList items, int index)
    {
        // The cast from long keeps only the low 32 bits in an unchecked context, so a cell of
        // 2147483648 would come back as -2147483648.
        return (int)ConfigParse.ToLong(GetRawData(items, index));
    }

    /// <summary>
    /// Read as double, then narrowed to float, so precision beyond float's 24-bit mantissa is lost:
    /// 16777217 comes back as 16777216.
    /// </summary>
    public static float GetFloat(ArrayList items, int index)
    {
        return (float)ConfigParse.ToDouble(GetRawData(items, index));
    }

    /// <summary>
    /// Same conversion as GetFloat, without the narrowing, so it keeps full double precision.
    /// </summary>
    public static double GetDouble(ArrayList items, int index)
    {
        return ConfigParse.ToDouble(GetRawData(items, index));
    }

    /// <summary>
    /// true for a true boolean, a nonzero number or the text "true".
    /// </summary>
    public static bool GetBool(ArrayList items, int index)
    {
        // A column that GetIndex did not find reaches ToBool as null.
        return ConfigParse.ToBool(GetRawData(items, index));
    }
}
