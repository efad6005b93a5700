/*
 * Keeps one shared set of in-memory data stores, one object per kind of game data, and routes
 * server payload tables into them by section key. The inst property creates the shared manager on
 * first use and runs Init, which builds every store; only an instance obtained this way has its
 * stores set. Payloads arrive in one of two ways: as a flat section table through LoadDatas or
 * UpdateDatas, or wrapped in set and del parts through ReciveDatas, which applies the updates
 * before the removals. UpdateDatas and RemoveDatas walk the same table in several passes, so some
 * sections are always applied before others. Dispose drops the shared instance, so the next access
 * builds a fresh one.
 */
using System.Collections;
using UnityEngine;
using DB;

namespace DB
{
    /// <summary>
    /// Every store is a public field that callers reach through DBManager.inst. Each field is
    /// assigned once in Init, and nothing else in this class reassigns it.
    /// </summary>
    public class DBManager
    {
        // db data's command
        public const string DATA_SET = "set";
        /// <summary>
        /// This is the key in the same payload whose value holds the sections to delete. That value
        /// is handed to RemoveDatas after the set part has been applied.
        /// </summary>
        public const string DATA_DEL = "del";
        ///////////////////////////
        //DB
        #region DB
        public UserDB DB_User;
        public AllianceDB DB_Alliance;
        public AllianceAchievementDB DB_AllianceAchievement;
        public CityDB DB_City;
        public CityMapDB DB_CityMap;
        /// <summary>
        /// March is one of the two stores whose own Init is called by Init. Its updates are applied
        /// in an earlier pass than job data, and the job case links jobs to it.
        /// </summary>
        public MarchDB DB_March;
        /// <summary>
        /// Rally also gets its own Init call in Init. Its updates run in the later pass together
        /// with job and city data, after marches.
        /// </summary>
        public RallyDB DB_Rally;
        public ConsumableItemsDB DB_Item;
        public BookmarkDB DB_Bookmark;
        /// <summary>
        /// The suspect section key feeds this store in both UpdateDatas and RemoveDatas.
        /// </summary>
        public OfflineVerificationDB DB_OfflineVerification;
        public ContactsDB DB_Contacts;
        public StatsDB DB_Stats;
        public AllianceInfoStatsDB DB_AllianceStats;
        public ResearchDB DB_Research;       
        public AllianceGiftDB DB_AllianceGift;
        public UserAllianceGiftDB DB_UserAllianceGift;

        public AllianceInvitedApplyDB DB_AllianceInviteApply;
        public AllianceTechDB DB_AllianceTech;
        public WorldMapDB DB_WorldMap;
        /// <summary>
        /// The festival_boss section key feeds this store, while the world_boss key goes to
        /// DB_KingdomBossDB.
        /// </summary>
        public WorldBossDB DB_WorldBossDB;
        /// <summary>
        /// The world_boss section key feeds this store, in both updates and removals.
        /// </summary>
        public KingdomBossDB DB_KingdomBossDB;
        public ChatRoomDB DB_room;
        public DragonKnightDB DB_DragonKnight;
        public DragonKnightDungeonDB DB_DragonKnightDungeon;
        public DragonKnightTalentDB DB_DragonKnightTalent;
        /// <summary>
        /// One store holds both player and alliance benefits. UpdateDatas passes false for
        /// user_benefit and true for alliance_benefit, and ClearAllianceData asks this store to
        /// drop its alliance part.
        /// </summary>
        public BenefitLocalDB DB_Local_Benefit;
        public TimerQuestLocalDB DB_Local_TimerQuest;
        public NpcStoreLocalDB DB_Local_NpcStore;
        /// <summary>
        /// The section key user_mgic_store feeds this store. The switch compares strings exactly
        /// and case-sensitively, so the key must match the server name as written.
        /// </summary>
        public MagicStoreLocalDB DB_Local_MagicStore;
        public HeroDB DB_hero;

        public Test_Database tester;
        /// <summary>
        /// The user_legend key feeds this store, while the legend key goes to DB_LegendCard.
        /// </summary>
        public LegendDB DB_Legend;
        /// <summary>
        /// The hero_skill section key feeds this store.
        /// </summary>
        public TalentDB DB_Talent;
        public QuestDB DB_Quest;

        public UserProfileDB DB_UserProfileDB;
        public TimerChestLocalDB DB_Local_TimerChest;
        public AllianceStoreDB DB_AllianceStore;

        public DailyActiviesDB DB_DailyActives;
        public AchievementDB DB_Achievements;
        public DragonDB DB_Dragon;
        public MarketPlaceDB DB_MarketPlace;
        public DragonSkillDB DB_DragonSkill;
        public ZoneBorderDB DB_ZoneBorder;
        public AllianceFortressDB DB_AllianceFortress;
        public AllianceWarehouseDB DB_AllianceWarehouse;
        /// <summary>
        /// The alliance_super_ore section key feeds this store.
        /// </summary>
        public AllianceSuperMineDB DB_AllianceSuperMine;
        public AllianceHospitalDB DB_AllianceHospital;
        /// <summary>
        /// The alliance_hallvalor section key feeds this store.
        /// </summary>
        public AllianceValhallaDB DB_AllianceValhalla;
        public AllianceSacrificeDB DB_AllianceSacrifice;
        public UserTreasureChestDB DB_UserTreasureChest;
        public AllianceBossDB DB_AllianceBoss;
        public AlliancePortalDB DB_AlliancePortal;
        /// <summary>
        /// The user_card section key feeds this store.
        /// </summary>
        public MonthCardDB DB_MonthCard;
        public SubscriptionDB DB_Subscription;
        /// <summary>
        /// The user_bank section key feeds this store.
        /// </summary>
        public TreasuryDB DB_Treasury;

        public TreasureMapDB DB_Treasure;

        public WonderDB DB_Wonder;
        public WonderTowerDB DB_WonderTower;
        public ArtifactDB DB_Artifact;

        public LegendCardDB DB_LegendCard;
        public LegendTempleDB DB_LegendTemple;
        public HallOfKingDB DB_HallOfKing;
        public UserBenefitParamDB DB_UserBenefitParam;
        public UserAllianceCelebrationDB DB_UserAllianceCelebration;

        public AllianceTempleDB DB_AllianceTemple;
        /// <summary>
        /// The magic section key feeds this store.
        /// </summary>
        public AllianceMagicDB DB_AllianceMagic;

        public SevenDaysDB DB_SevenDays;

        public UserWatchTowerDB DB_WatchTower;
        public UserDKArenaDB DB_DKArenaDB;

        public SevenQuestDB DB_SevenQuests;

        public DigSiteDB DB_DigSite;

        public GemDB DB_Gems;
        #endregion

        /// <summary>
        /// Init sets this flag and Dispose clears it; Initialized exposes it. It guards Init, so a
        /// second call on the same instance does not replace stores that are already built.
        /// </summary>
        bool _initialized;
        /// <summary>
        /// The two inventories share the InventoryDB type and differ only by the BagType given when
        /// they are built. They are private: callers reach them through GetInventory, and the
        /// user_inventory and dragon_knight_inventory keys feed them.
        /// </summary>
        InventoryDB DB_HeroInventory;
        InventoryDB DB_DragonKnightInventory;

        /// <summary>
        /// The constructor builds nothing, so an instance made directly has every store null, and
        /// Init is private. Get a usable manager through inst instead.
        /// </summary>
        public DBManager()
        {
        }

        #region Init
        /// <summary>
        /// Adds each named store's GetMemorySize result into a long and returns the sum. For
        /// example, stores reporting 1200, 800 and 0 give 2000. Every store it touches is
        /// dereferenced, so it needs an instance whose Init has run, such as the one from inst.
        /// </summary>
        public long GetMemorySize()
        {
            // A long is used for the running total so that adding many store sizes does not wrap
            // as an int would.
            long total = 0;

            total += DB_User.GetMemorySize();
            total += DB_Alliance.GetMemorySize();
            total += DB_AllianceAchievement.GetMemorySize();
            total += DB_City.GetMemorySize();
            total += DB_CityMap.GetMemorySize();            
            total += DB_March.GetMemorySize();
            total += DB_Rally.GetMemorySize();
            total += DB_Item.GetMemorySize();            
            total += DB_Bookmark.GetMemorySize();
            total += DB_Contacts.GetMemorySize();
            total += DB_Stats.GetMemorySize();
            total += DB_AllianceStats.GetMemorySize();
            total += DB_Research.GetMemorySize();
            total += DB_AllianceGift.GetMemorySize();
            total += DB_UserAllianceGift.GetMemorySize();

            total += DB_AllianceInviteApply.GetMemorySize();

            total += DB_AllianceTech.GetMemorySize();
            total += DB_WorldMap.GetMemorySize();   
            total += DB_WorldBossDB.GetMemorySize();
            total += DB_room.GetMemorySize();
            total += DB_DragonKnight.GetMemorySize();
            total += DB_DragonKnightDungeon.GetMemorySize();
            total += DB_DragonKnightTalent.GetMemorySize();
            total += DB_Local_Benefit.GetMemorySize();
            total += DB_Local_TimerQuest.GetMemorySize();
            total += DB_hero.GetMemorySize();
            total += DB_Legend.GetMemorySize();
            total += DB_Talent.GetMemorySize();
            total += DB_Quest.GetMemorySize();
            total += DB_UserProfileDB.GetMemorySize();

            total += DB_AllianceStore.GetMemorySize();

            total += DB_DailyActives.GetMemorySize();
            total += DB_Achievements.GetMemorySize();
            total += DB_Dragon.GetMemorySize();
            total += DB_DragonSkill.GetMemorySize();
            total += DB_MarketPlace.GetMemorySize();
            total += DB_ZoneBorder.GetMemorySize();
            total += DB_AllianceFortress.GetMemorySize();
            total += DB_AllianceWarehouse.GetMemorySize();
            total += DB_AllianceSuperMine.GetMemorySize();
            total += DB_AllianceHospital.GetMemorySize();
            total += DB_AllianceValhalla.GetMemorySize();
            total += DB_AllianceSacrifice.GetMemorySize();
            total += DB_UserTreasureChest.GetMemorySize();

            total += DB_AllianceBoss.GetMemorySize();
            total += DB_AlliancePortal.GetMemorySize();
            total += DB_MonthCard.GetMemorySize();
            total += DB_Subscription.GetMemorySize();
            total += DB_Treasury.GetMemorySize();

            total += DB_Treasure.GetMemorySize();

            total += DB_Wonder.GetMemorySize();
            total += DB_WonderTower.GetMemorySize();
            total += DB_Artifact.GetMemorySize();
            total += DB_LegendCard.GetMemorySize();
            total += DB_LegendTemple.GetMemorySize();
            total += DB_HallOfKing.GetMemorySize();
            total += DB_UserBenefitParam.GetMemorySize();
            total += DB_UserAllianceCelebration.GetMemorySize();

            total += DB_AllianceTemple.GetMemorySize();
            total += DB_AllianceMagic.GetMemorySize();

            total += DB_DKArenaDB.GetMemorySize();
            total += DB_SevenQuests.GetMemorySize();
            total += DB_DigSite.GetMemorySize();
            total += DB_Gems.GetMemorySize();

            // The two private inventories are counted as well, even though callers reach them only
            // through GetInventory.
            total += DB_HeroInventory.GetMemorySize();
            total += DB_DragonKnightInventory.GetMemorySize();

            return total;
        }

        /// <summary>
        /// Maps a bag type to its private inventory. DragonKnight gives the dragon knight inventory
        /// and Hero gives the hero inventory.
        /// </summary>
        public InventoryDB GetInventory(BagType type)
        {
            switch (type)
            {
                case BagType.DragonKnight:
                    return DB_DragonKnightInventory;
                case BagType.Hero:
                    return DB_HeroInventory;
            }
            // Any other BagType value falls out of the switch and gets null, so callers passing
            // other bag types must check the result.
            return null;
        }

        /// <summary>
        /// Backing field for inst. It is null until the first access and null again after Dispose.
        /// </summary>
        static DBManager _instance;
        /// <summary>
        /// Creates the shared manager lazily: the first read constructs it and runs Init, and later
        /// reads return the same object. After Dispose, the next read builds a new manager with new
        /// stores, while references taken earlier still point to the old one.
        /// </summary>
        public static DBManager inst
        {
            get
            {
                // The null test is the only check here. Because Dispose sets the field back to
                // null, the next read constructs a manager again.
                if (_instance == null)
                {
                    _instance = new DBManager();
                    // Init runs right after construction and before the object is returned, so
                    // every caller of inst gets stores that are already built.
                    _instance.Init();
                }
                return _instance;
            }
        }

        /// <summary>
        /// True once Init has run on this instance, and false again after Dispose.
        /// </summary>
        public bool Initialized
        {
            get
            {
                return _initialized;
            }
        }

        /// <summary>
        /// Builds every store once on this instance. Data reaches the stores afterwards through
        /// LoadDatas, ReciveDatas or UpdateDatas, and the order of those update passes, not the
        /// order of construction here, decides which store receives a payload first.
        /// </summary>
        void Init()
        {
            if (!_initialized)
            {
                // The flag is set before any store is built, so a repeated call on the same
                // instance skips the whole block.
                _initialized = true;

                #region Init DB
                DB_User = new UserDB();
                DB_Alliance = new AllianceDB();
                DB_AllianceAchievement = new AllianceAchievementDB();
                DB_City = new CityDB();
                DB_CityMap = new CityMapDB();
                DB_March = new MarchDB();
                DB_Rally = new RallyDB();
                // Both inventories come from the same class and are told apart only by their
                // BagType argument, which GetInventory mirrors.
                DB_HeroInventory = new InventoryDB(BagType.Hero);
                DB_DragonKnightInventory = new InventoryDB(BagType.DragonKnight);
                DB_Item = new ConsumableItemsDB();
                DB_Bookmark = new BookmarkDB();
                DB_OfflineVerification = new OfflineVerificationDB();
                DB_Stats = new StatsDB();
                DB_AllianceStats = new AllianceInfoStatsDB();
                DB_Research = new ResearchDB();
                DB_Contacts = new ContactsDB();
                DB_AllianceGift = new AllianceGiftDB();
                DB_UserAllianceGift = new UserAllianceGiftDB();

                DB_WorldMap = new WorldMapDB();
                DB_KingdomBossDB = new KingdomBossDB();
                DB_WorldBossDB = new WorldBossDB();

                DB_room = new ChatRoomDB();
                DB_Local_Benefit = new BenefitLocalDB();
                DB_Local_TimerQuest = new TimerQuestLocalDB();
                DB_Local_NpcStore = new NpcStoreLocalDB();
                DB_Local_MagicStore = new MagicStoreLocalDB();
                DB_DragonKnight = new DragonKnightDB();
                DB_DragonKnightDungeon = new DragonKnightDungeonDB();
                DB_DragonKnightTalent = new DragonKnightTalentDB();
                DB_hero = new HeroDB();
                
                DB_AllianceInviteApply = new AllianceInvitedApplyDB();
                DB_AllianceTech = new AllianceTechDB();

                // March and rally are the only stores whose own Init is called here, straight
                // after they are built. Because this happens inside Init, before inst returns, no
                // payload can reach these two stores first.
                DB_March.Init();
                DB_Rally.Init();

                DB_Legend = new LegendDB();

                DB_Talent = new TalentDB();
                DB_Quest = new QuestDB();

                DB_UserProfileDB = new UserProfileDB();
                DB_Local_TimerChest = new TimerChestLocalDB();

                DB_AllianceStore = new AllianceStoreDB();

                DB_DailyActives = new DailyActiviesDB();
                DB_Achievements = new AchievementDB();

                DB_Dragon = new DragonDB();
                DB_DragonSkill = new DragonSkillDB();
                DB_MarketPlace = new MarketPlaceDB();
                DB_SevenDays = new SevenDaysDB();
                DB_SevenQuests = new SevenQuestDB();
                DB_WatchTower = new UserWatchTowerDB();
                DB_DKArenaDB = new UserDKArenaDB();

                DB_AllianceFortress = new AllianceFortressDB();
                DB_AllianceWarehouse = new AllianceWarehouseDB();
                DB_AllianceSuperMine = new AllianceSuperMineDB();
                DB_AllianceBoss = new AllianceBossDB();
                DB_UserTreasureChest = new UserTreasureChestDB();
                DB_AlliancePortal = new AlliancePortalDB();
                DB_AllianceHospital = new AllianceHospitalDB();
                DB_AllianceValhalla = new AllianceValhallaDB();
                DB_AllianceSacrifice = new AllianceSacrificeDB();
                DB_ZoneBorder = new ZoneBorderDB();
                DB_MonthCard = new MonthCardDB();
                DB_Subscription = new SubscriptionDB();
                DB_AllianceTemple = new AllianceTempleDB();
                DB_AllianceMagic = new AllianceMagicDB();
                DB_Treasury = new TreasuryDB();

                DB_Treasure = new TreasureMapDB();

                DB_Wonder = new WonderDB();
                DB_WonderTower = new WonderTowerDB();
                DB_Artifact = new ArtifactDB();

                DB_HallOfKing = new HallOfKingDB();
                DB_UserBenefitParam = new UserBenefitParamDB();
                DB_UserAllianceCelebration = new UserAllianceCelebrationDB();

                DB_DigSite = new DigSiteDB();

                DB_LegendCard = new LegendCardDB();
                DB_LegendTemple = new LegendTempleDB();
                DB_Gems = new GemDB();
                #endregion
            }
        }
        #endregion

        #region DB Manager

        /// <summary>
        /// Entry point for a full data load. The argument is the flat section table itself, with no
        /// set or del wrapper, and it goes straight to UpdateDatas, so nothing is deleted on this
        /// path.
        /// </summary>
        public void LoadDatas(object orgData,long updateTime)
        {
            UpdateDatas(orgData, updateTime);
        }

        /// <summary>
        /// Entry point for incremental pushes whose table carries a set part and a del part. The
        /// set part is applied first and the del part second. If both name the same section, for
        /// example march, the march update runs first and the march removal then runs on the
        /// updated data.
        /// </summary>
        public void ReciveDatas(object orgData, long updateTime)
        {
            if (orgData == null)
                return;

            // A payload that is not a Hashtable is dropped without change.
            Hashtable data = orgData as Hashtable;

            if (data == null)
                return;

            // A missing part reads as null from the Hashtable indexer. UpdateDatas and RemoveDatas
            // both return at once on null, so a payload with only set or only del still works.
            object setData = data[DATA_SET];
            object delData = data[DATA_DEL];

            UpdateDatas(setData, updateTime);
            // Removals receive the same updateTime as the updates from the set part.
            RemoveDatas(delData, updateTime);
        }

        /// <summary>
        /// Applies a section table by handing each recognised key's value to its store. The table
        /// is walked in several passes. Within a pass, keys come in whatever order the Hashtable
        /// yields them, so order is guaranteed only between passes. Unknown keys are ignored.
        /// updateTime defaults to 0 and is passed unchanged to each store.
        /// </summary>
        public void UpdateDatas(object orgData, long updateTime = 0)
        {
            // Anything that is not a Hashtable, including null, ends the call with no change.
            Hashtable hashtable = orgData as Hashtable;
            if (hashtable == null)
            {
                return;
            }


            #region PriorityLevel 1
            //P1
            //user_info user
            if (hashtable.ContainsKey("user_info"))
            {
                // user_info is looked up by key before any pass, so player data is in place before
                // any other section is applied. No later pass has a case for it, so it is applied
                // only once per call.
                DB_User.UpdateDatas(hashtable["user_info"], updateTime);
            }
            #endregion
            // This first pass covers alliance buildings, the dig site and sacrifice data. Each
            // foreach casts every key to string, so a key of any other type throws
            // InvalidCastException and leaves the update half applied.
            foreach (string key in hashtable.Keys)
            {
                switch (key)
                {
                    // Alliance building sections are applied here, one pass ahead of the alliance
                    // section itself.
                    case "alliance_fortress":
                        DB_AllianceFortress.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "alliance_warehouse":
                        DB_AllianceWarehouse.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "alliance_super_ore":
                        DB_AllianceSuperMine.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "alliance_portal":
                        DB_AlliancePortal.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "alliance_hospital":
                        DB_AllianceHospital.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "alliance_hallvalor":
                        DB_AllianceValhalla.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "dig_site":
                        DB_DigSite.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "alliance_sacrifice":
                        DB_AllianceSacrifice.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "alliance_sacrifice_create":
                        // The create variant feeds the same sacrifice store, but its value goes
                        // through an as Hashtable cast, so a value of another type arrives as
                        // null.
                        DB_AllianceSacrifice.UpdateDatas(hashtable[key] as Hashtable, updateTime);
                        break;
                }
            }
           
            #region PriorityLevel 2
            //P2
            //march城市ui依赖此数据..UI关闭会操作新数据..所以要在城市ui数据之前更新，2016年2月2日14:45:01
            foreach (string key in hashtable.Keys)
            {
                // Second pass, holding most sections. It runs after the building pass and before
                // the pass with rally, job and city data.
                switch (key)
                {
                    case "alliance":
                        DB_Alliance.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "alliance_achievement":
                        DB_AllianceAchievement.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "seven_days":
                        DB_SevenDays.UpdateDatas(hashtable[key], updateTime);
                        break;
                    //玩家自身击杀耻辱塔士兵
                    case "user_watch_tower":
                        DB_WatchTower.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_dk_arena":
                        DB_DKArenaDB.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "seven_days_quest":
                        DB_SevenQuests.UpdateDatas(hashtable[key], updateTime);
                        break;
                    // March updates are applied in this pass, so they are in place before the job
                    // case in the next pass links jobs to marches.
                    case "march":
                        DB_March.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_consumable":
                        DB_Item.UpdateDatas(hashtable[key], updateTime);
                        break;
                    // user_inventory feeds the hero inventory and dragon_knight_inventory feeds
                    // the other one. Both stores are private and reachable through GetInventory.
                    case "user_inventory":
                        DB_HeroInventory.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "dragon_knight_inventory":
                        DB_DragonKnightInventory.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "daily_quest":
                        DB_DailyActives.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_achievement":
                        DB_Achievements.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_stats":
                        DB_Stats.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "alliance_info_stats":
                        DB_AllianceStats.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "research":
                        DB_Research.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_contacts":
                        DB_Contacts.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_quest":
                        DB_Quest.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "world_map":
                        DB_WorldMap.UpdateDatas(hashtable[key], updateTime);
                        break;
                    // The key and field names cross here: world_boss feeds DB_KingdomBossDB and
                    // festival_boss feeds DB_WorldBossDB. RemoveDatas uses the same pairing, so
                    // the two methods must change together.
                    case "world_boss":
                        DB_KingdomBossDB.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "festival_boss":
                        DB_WorldBossDB.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "chat_room":
                        DB_room.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_bookmark":
                        DB_Bookmark.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "suspect":
                        DB_OfflineVerification.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_profile":
                        DB_UserProfileDB.UpdateDatas(hashtable[key], updateTime);
                        break;

                    case "alliance_gift":
                        DB_AllianceGift.UpdateDatas(hashtable[key], updateTime);
                        break;

                    // The third argument tells the shared benefit store which side the data
                    // belongs to: false for player benefits here, true for alliance benefits in
                    // the next case.
                    case "user_benefit":
                        DB_Local_Benefit.UpdateDatas(hashtable[key], updateTime, false);
                        break;
                    case "alliance_benefit":
                        DB_Local_Benefit.UpdateDatas(hashtable[key], updateTime, true);
                        break;
                    case "timer_quest":
                        DB_Local_TimerQuest.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_npc_store":
                        DB_Local_NpcStore.UpdateDatas(hashtable[key], updateTime);
                        break;
                    // The key is matched exactly as written against the server's section name.
                    case "user_mgic_store":
                        DB_Local_MagicStore.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "dragon_knight":
                        DB_DragonKnight.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "dragon_knight_dungeon":
                        DB_DragonKnightDungeon.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "dragon_knight_talent":
                        DB_DragonKnightTalent.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_hero":
                        DB_hero.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "alliance_invite_apply":
                        DB_AllianceInviteApply.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "alliance_tech":
                        DB_AllianceTech.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "hero_skill":
                        DB_Talent.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "alliance_store":
                        DB_AllianceStore.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "dragon_skill":
                        DB_DragonSkill.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "zone_border":
                        DB_ZoneBorder.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "subscription":
                        DB_Subscription.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_card":
                        DB_MonthCard.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "alliance_boss":
                        DB_AllianceBoss.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_treasure_chest":
                        DB_UserTreasureChest.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "alliance_temple":
                        DB_AllianceTemple.UpdateDatas(hashtable[key], updateTime);
                        break;
                    // Short keys such as magic, user_bank and user_card feed DB_AllianceMagic,
                    // DB_Treasury and DB_MonthCard, so search by key rather than by field name
                    // when tracing a section.
                    case "magic":
                        DB_AllianceMagic.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_bank":
                        DB_Treasury.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "treasure_map":
                        DB_Treasure.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "wonder":
                        DB_Wonder.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "wonder_tower":
                        DB_WonderTower.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "artifact":
                        DB_Artifact.UpdateDatas(hashtable[key], updateTime);
                        break;
                    // legend feeds DB_LegendCard, while user_legend, further down, feeds
                    // DB_Legend.
                    case "legend":
                        DB_LegendCard.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "legend_temple":
                        DB_LegendTemple.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_legend":
                        DB_Legend.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "hall_of_king":
                        DB_HallOfKing.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_benefit_param":
                        DB_UserBenefitParam.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_alliance_celebration":
                        DB_UserAllianceCelebration.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_gem":
                        DB_Gems.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_dragon":
                        DB_Dragon.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_marketplace":
                        DB_MarketPlace.UpdateDatas(hashtable[key], updateTime);
                        break;
                }
            }
            #endregion

            #region PriorityLevel 4
            //P4
            foreach (string key in hashtable.Keys)
            {
                // Third pass: rally, job and city data, applied after everything in the earlier
                // passes of this call.
                switch (key)
                {
                    case "rally":
                        DB_Rally.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "job":
                        // Jobs are first linked to marches, which an earlier pass of this same
                        // call has already updated. They are then handed to the JobManager
                        // singleton with the update time.
                        DB_March.LinkJobs(hashtable[key]);
                        JobManager.Instance.UpdateServerJobData(hashtable[key], updateTime);
                        break;
                    // city and user_city feed the same store. If a payload holds both, the store
                    // receives both values, in whatever order the Hashtable yields them.
                    case "city":
                    case "user_city":
                        DB_City.UpdateDatas(hashtable[key], updateTime);
                        break;
                }
            }
            #endregion
            #region PriorityLevel 5
            //P5
            foreach (string key in hashtable.Keys)
            {
                // Last pass: map data, chat and alliance rosters, alliance containers, user
                // alliance gifts and timer chests, all applied after city data.
                switch (key)
                {
                    case "kingdom_map":
                        // The kingdom map goes to MapUtils rather than to a store field, so this
                        // manager keeps no copy of it.
                        MapUtils.SetKingdomMap(hashtable["kingdom_map"]);
                        break;
                    case "city_map":
                        DB_CityMap.UpdateDatas(hashtable[key], updateTime);
                        break;
                    // The chat room store takes its roster through a separate UpdateMembers call.
                    // The chat_room section itself went through in the second pass.
                    case "chat_room_roster":
                        DB_room.UpdateMembers(hashtable[key], updateTime);
                        break;
                    case "alliance_roster":
                        // These alliance containers are called by type name rather than through a
                        // field of this manager. Creating a new manager through Dispose and inst
                        // does not replace them.
                        AllianceMembersContainer.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "alliance_diplomacy":
                        AllianceDiplomacyContainer.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "alliance_trade":
                        AllianceTradeContainer.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "alliance_help":
                        AllianceHelpContainer.UpdateDatas(hashtable[key], updateTime);
                        break;

                    case "user_alliance_gift":
                        DB_UserAllianceGift.UpdateDatas(hashtable[key], updateTime);
                        break;
                    case "user_timer_chest":
                        DB_Local_TimerChest.UpdateDatas(hashtable[key], updateTime);
                        break;
                }
            }
            #endregion
        }

        /// <summary>
        /// Applies deletions from a section table, using the same key names as UpdateDatas for most
        /// stores. Keys it does not know are ignored, so a deletion sent under a key that only
        /// UpdateDatas handles has no effect. Like UpdateDatas, it walks the table in passes, and a
        /// non-string key makes the foreach cast throw.
        /// </summary>
        public void RemoveDatas(object orgData, long updateTime)
        {
            // Null, or any value that is not a Hashtable, is ignored.
            Hashtable data = orgData as Hashtable;
            if (data == null)
                return;
            //P1
            foreach (string key in data.Keys)
            {
                // First pass: removes map entries, seven-day data, chat and alliance rosters,
                // alliance containers, user alliance gifts, the alliance store and dragon knight
                // data.
                switch (key)
                {
                    case "kingdom_map":
                        // Kingdom map deletions go to MapUtils, matching the update path.
                        MapUtils.DeleteKingdomMap(data["kingdom_map"]);
                        break;
                    case "city_map":
                        DB_CityMap.RemoveDatas(data[key], updateTime);
                        break;                  
                    case "seven_days":
                        DB_SevenDays.RemoveDatas(data[key], updateTime);
                        break;
                    case "seven_days_quest":
                        DB_SevenQuests.RemoveDatas(data[key], updateTime);
                        break;
                    case "chat_room_roster":
                        // Roster removal uses the chat room store's RemoveMemebers method. It is
                        // separate from the chat_room removal in the final pass.
                        DB_room.RemoveMemebers(data[key], updateTime);
                        break;
                    case "alliance_roster":
                        AllianceMembersContainer.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance_diplomacy":
                        AllianceDiplomacyContainer.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance_trade":
                        AllianceTradeContainer.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance_help":
                        AllianceHelpContainer.RemoveDatas(data[key], updateTime);
                        break;

                    case "user_alliance_gift":
                        DB_UserAllianceGift.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance_store":
                        DB_AllianceStore.RemoveDatas(data[key], updateTime);
                        break;
                    case "dragon_knight":
                        DB_DragonKnight.RemoveDatas(data[key], updateTime);
                        break;
                    case "dragon_knight_dungeon":
                        DB_DragonKnightDungeon.RemoveDatas(data[key], updateTime);
                        break;
                    case "dragon_knight_talent":
                        DB_DragonKnightTalent.RemoveDatas(data[key], updateTime);
                        break;
                }
            }
            foreach (string key in data.Keys)
            {
                // Job removals run in a pass of their own, after the first pass and before user,
                // city, march and the other stores are cleared.
                switch (key)
                {
                    case "job":
                        JobManager.Instance.RemoveServerJobData(data[key]);
                        break;
                }
            }

            //P2
            foreach (string key in data.Keys)
            {
                // Final pass, holding the remaining removals.
                switch (key)
                {            
                    // Both user and user_info delete from the player store, while UpdateDatas
                    // recognises only user_info.
                    case "user":
                    case "user_info":
                        DB_User.RemoveDatas(data[key], updateTime);
                        break;
                    case "city":
                    case "user_city":
                        DB_City.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance":
                        DB_Alliance.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance_achievement":
                        DB_AllianceAchievement.RemoveDatas(data[key], updateTime);
                        break;
                    case "march":
                        DB_March.RemoveDatas(data[key], updateTime);
                        break;
                    //玩家自身击杀耻辱塔士兵
                    case "user_watch_tower":
                        DB_WatchTower.RemoveDatas(data[key], updateTime);
                        break;
                    //玩家自身击杀比武场士兵
                    case "user_dk_arena":
                        DB_DKArenaDB.RemoveDatas(data[key], updateTime);
                        break;
                    case "rally":
                        DB_Rally.RemoveDatas(data[key], updateTime);
                        break;
                    case "user_consumable":
                        DB_Item.RemoveDatas(data[key], updateTime);
                        break;                    
                    case "user_quest":
                        DB_Quest.RemoveDatas(data[key], updateTime);
                        break;
                    case "user_inventory":
                        DB_HeroInventory.RemoveDatas(data[key], updateTime);
                        break;
                    case "dragon_knight_inventory":
                        DB_DragonKnightInventory.RemoveDatas(data[key], updateTime);
                        break;
                    case "user_stats":
                        DB_Stats.RemoveDatas(data[key], updateTime);
                        break;
                    case "user_achievement":
                        DB_Achievements.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance_info_stats":
                        DB_AllianceStats.RemoveDatas(data[key], updateTime);
                        break;
                    case "research":
                        DB_Research.RemoveDatas(data[key], updateTime);
                        break;
                    case "user_contacts":
                        DB_Contacts.RemoveDatas(data[key], updateTime);
                        break;
                    case "world_map":
                        DB_WorldMap.RemoveDatas(data[key], updateTime);
                        break;
                    case "festival_boss":
                        DB_WorldBossDB.RemoveDatas(data[key], updateTime);
                        break;
                    case "world_boss":
                        DB_KingdomBossDB.RemoveDatas(data[key], updateTime);
                        break;
                    case "chat_room":
                        DB_room.RemoveDatas(data[key], updateTime);
                        break;
                    case "user_bookmark":
                        DB_Bookmark.RemoveDatas(data[key], updateTime);
                        break;
                    case "suspect":
                        DB_OfflineVerification.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance_gift":
                        DB_AllianceGift.RemoveDatas(data[key], updateTime);
                        break;
                    // Both benefit keys lead to one RemoveDatas call with no side flag. On the
                    // update path, by contrast, false or true is passed to mark player or alliance
                    // data.
                    case "user_benefit":
                    case "alliance_benefit":
                        DB_Local_Benefit.RemoveDatas(data[key], updateTime);
                        break;
                    case "timer_quest":
                        DB_Local_TimerQuest.RemoveDatas(data[key], updateTime);
                        break;
                    case "user_hero":
                        DB_hero.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance_invite_apply":
                        DB_AllianceInviteApply.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance_tech":
                        DB_AllianceTech.RemoveDatas(data[key], updateTime);
                        break;
                    case "hero_skill":
                        DB_Talent.RemoveDatas(data[key], updateTime);
                        break;
                    case "user_dragon":
                        DB_Dragon.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance_fortress":
                        DB_AllianceFortress.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance_warehouse":
                        DB_AllianceWarehouse.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance_super_ore":
                        DB_AllianceSuperMine.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance_portal":
                        DB_AlliancePortal.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance_boss":
                        DB_AllianceBoss.RemoveDatas(data[key], updateTime);
                        break;
                    case "user_treasure_chest":
                        DB_UserTreasureChest.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance_hospital":
                        DB_AllianceHospital.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance_hallvalor":
                        DB_AllianceValhalla.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance_sacrifice":
                        DB_AllianceSacrifice.RemoveDatas(data[key], updateTime);
                        break;
                    case "dig_site":
                        DB_DigSite.RemoveDatas(data[key], updateTime);
                        break;
                    case "dragon_skill":
                        DB_DragonSkill.RemoveDatas(data[key], updateTime);
                        break;
                    case "zone_border":
                        DB_ZoneBorder.RemoveDatas(data[key], updateTime);
                        break;
                    case "user_card":
                        DB_MonthCard.RemoveDatas(data[key], updateTime);
                        break;
                    case "subscription":
                        DB_Subscription.RemoveDatas(data[key], updateTime);
                        break;
                    case "alliance_temple":
                        DB_AllianceTemple.RemoveDatas(data[key], updateTime);
                        break;
                    case "magic":
                        DB_AllianceMagic.RemoveDatas(data[key], updateTime);
                        break;
                    case "user_bank":
                        DB_Treasury.RemoveDatas(data[key], updateTime);
                        break;
                    case "treasure_map":
                        DB_Treasure.RemoveDatas(data[key], updateTime);
                        break;
                    case "wonder":
                        DB_Wonder.RemoveDatas(data[key], updateTime);
                        break;
                    case "wonder_tower":
                        DB_WonderTower.RemoveDatas(data[key], updateTime);
                        break;
                    case "artifact":
                        DB_Artifact.RemoveDatas(data[key], updateTime);
                        break;
                    case "legend":
                        DB_LegendCard.RemoveDatas(data[key], updateTime);
                        break;
                    case "legend_temple":
                        DB_LegendTemple.RemoveDatas(data[key], updateTime);
                        break;
                    case "user_legend":
                        DB_Legend.RemoveDatas(data[key], updateTime);
                        break;
                    case "hall_of_king":
                        DB_HallOfKing.RemoveDatas(data[key], updateTime);
                        break;
                    case "user_benefit_param":
                        DB_UserBenefitParam.RemoveDatas(data[key], updateTime);
                        break;
                    case "user_alliance_celebration":
                        DB_UserAllianceCelebration.RemoveDatas(data[key], updateTime);
                        break;
                    case "user_gem":
                        DB_Gems.RemoveDatas(data[key], updateTime);
                        break;
                    case "user_marketplace":
                        DB_MarketPlace.RemoveDatas(data[key], updateTime);
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Clears this instance's flag and the shared reference, so the next read of inst builds
        /// and initialises a new manager. The stores held by this object are not cleared, and the
        /// containers called by type name are not touched.
        /// </summary>
        public void Dispose()
        {
            _initialized = false;
            // Clearing the static reference is what lets inst rebuild. Without it, the next read
            // would return this object with its flag set to false.
            _instance = null;
        }

        /// <summary>
        /// Drops alliance-side data from two stores only: alliance tech through its Clear method,
        /// and the benefit store through ClearAllianceData. Other alliance stores keep their
        /// contents.
        /// </summary>
        public void ClearAllianceData()
        {
            DB_AllianceTech.Clear();
            // This is the alliance part that UpdateDatas fills from the alliance_benefit key with
            // the flag set to true.
            DB_Local_Benefit.ClearAllianceData();
        }
    }
}
