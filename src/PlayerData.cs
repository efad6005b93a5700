/*
 * Holds the logged-in player's runtime state and the managers that hang off it. Init builds the
 * subsystems once. InitData then reads the login payload, which sets the host player, test
 * variants, feature switches and moderator info, loads city data and initializes the subsystems.
 * Several accessors lazily cache database records on first non-null lookup, keyed on the host uid
 * or city id. The static GetFaction relies on the instance stored by Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DB;

public class PlayerData
{
    public const int InvalidInventorySlot = -1;
    public const int InvalidItemID = -1;
    public const float LoadingGap = 0.05f;

    /// <summary>
    /// Makes Init idempotent, so subsystems are created once per instance.
    /// </summary>
    private bool _isInited = false;

    public enum NLPType
    {
        NORMAL = 0,
        TEST   = 1,
    }

    public enum NLPEngine
    {
        NORMAL = 0,
        BING = 1,
    }

    public enum MonthCardType
    {
        NORMAL = 0,
        TEST   = 1,
    }

    /// <summary>
    /// Per-hero cache filled on demand by GetHeroData.
    /// </summary>
    private Dictionary<int, HeroData> _heros = new Dictionary<int, HeroData>();

    public HostPlayer hostPlayer;

    private CityManager _cityData;
    private ContactData _contacts;
    private FriendStatuesManager _onlineFriendsManager;
    private MailController _mailData;
    private QuestManager _questManager;
    private Properties _properties;
    private AllianceTechManager _allianceTechManager;
    private AllianceWarManager _allianceWarManager;
    private DragonController _dragonController;
    private PlayerModeratorInfo _modInfo;

    /// <summary>
    /// Written only by Init and read by GetFaction. The inst property below returns the engine's
    /// instance instead.
    /// </summary>
    static private PlayerData _inst = null;

    static public PlayerData inst
    {
        get
        {
            return GameEngine.Instance.PlayerData;
        }
    }

    public int npcStoreUpdateTime;
    public int magicStoreUpdateTime;

    private int _serverOpenTime;
    private int _exchangeSwitch;

    private bool _buildingGloryOpen;
    private bool _merlinTrialsOpen;

    private int _pitMinWorldId;
    private int _pitMaxWorldId;
    
    private string _country;

    /// <summary>
    /// Returns -1 until Init has created hostPlayer.
    /// </summary>
    public long uid
    {
        get
        {
            if (hostPlayer != null)
                return hostPlayer.uid;
            else
                return (-1);
        }
    }

    /// <summary>
    /// Returns 0 when the city manager does not exist yet, before Init.
    /// </summary>
    public int cityId
    {
        get
        {
            if (_cityData != null)
            {
                return _cityData.GetCityID();
            }
            else
            {
                return 0;
            }
        }
    }

    public int ServerOpenTime
    {
        get
        {
            return _serverOpenTime;
        }
    }

    public bool ExchangeSwitch
    {
        get
        {
            // Only the value 1 from the login payload counts as on; 0, missing or any other value
            // reads false.
            return (_exchangeSwitch == 1);
        }
    }

    public bool BuildingGloryOpen
    {
        get
        {
            return _buildingGloryOpen;
        }
    }

    public bool MerlinTrialsOpen
    {
        get
        {
            return _merlinTrialsOpen;
        }
    }

    public bool IsInPit
    {
        get
        {
            // Depends on CityData being created, so this must not be read before Init.
            return MapUtils.IsPitWorld(CityData.Location.K);
        }
    }

    public int PitMinWorldId
    {
        get
        {
            return _pitMinWorldId;
        }
    }

    public int PitMaxWorldId
    {
        get
        {
            return _pitMaxWorldId;
        }
    }

    public string Country
    {
        get
        {
            return _country;
        }

        set
        {
            _country = value;
        }
    }

    /////////////gameplay data here///////////////////////
    DB.UserData m_UserData = null;

    public DB.UserData userData
    {
        get
        {
            // A null lookup is not cached and is retried on the next access. Once a record is
            // found it is kept. This uses hostPlayer directly, which Init must have created.
            if( m_UserData == null )
            {
                m_UserData = DB.DBManager.inst.DB_User.Get( hostPlayer.uid );
            }

            return m_UserData;
        }
    }

    DB.DragonData m_DragonData = null;
    public DB.DragonData dragonData
    {
        get
        {
            if (m_DragonData == null)
            {
                m_DragonData = DB.DBManager.inst.DB_Dragon.Get(hostPlayer.uid);
            }

            return m_DragonData;
        }
    }

    public DB.DragonKnightData dragonKnightData
    {
        get
        {
            // Always asks for id 0 and is not cached.
            return DB.DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
        }
    }

    DB.HeroData _heroData;
    public DB.HeroData heroData
    {
        get
        {
            if (_heroData == null)
            {
                // Keyed on uid, so a read before login may query the -1 uid.
                _heroData = DB.DBManager.inst.DB_hero.Get(uid);
            }

            return _heroData;
        }
    }

    /// <summary>
    /// 0 stands for no alliance. The setter writes through to the cached user record and does
    /// nothing when that record is missing.
    /// </summary>
    public long allianceId
    {
        get
        {
            if( userData != null )
                return userData.allianceId;
            else
                return 0;
        }
        set
        {
            if (userData != null)
                userData.allianceId = value;
        }
    }

    public bool isAllianceR4Member
    {
        get
        {
            // Without an alliance the answer is false before allianceData is touched.
            if( allianceId == 0 )
                return false;

            //default member role is r1
            long title = 1;
            // A member missing from the alliance list falls back to title 1 and so is not counted
            // as R4.
            DB.AllianceMemberData memberData = allianceData.members.Get(userData.uid);
            if (memberData != null)
            {
                title = memberData.title;
            }

            return title >= AllianceTitle.Duke;
        }
    }

    public DB.AllianceData allianceData
    {
        get
        {
            // Queried on every read instead of cached, so it follows alliance changes.
            return DB.DBManager.inst.DB_Alliance.Get(allianceId);
        }
    }

    DB.CityData m_CityData = null;

    public DB.CityData playerCityData
    {
        get
        {
            if (m_CityData == null)
            {
                // Cached on first success; a lookup before the city id is known queries id 0.
                m_CityData = DB.DBManager.inst.DB_City.Get(cityId);
            }

            return m_CityData;
        }
    }

    public Properties Properties
    {
        get
        {
            return _properties;
        }
    }

    public CityManager CityData
    {
        get
        {
            return _cityData;
        }
    }

    public ContactData contacts
    {
        get
        {
            return _contacts;
        }
    }

    public FriendStatuesManager onlineFriendsManager
    {
        get
        {
            return _onlineFriendsManager;
        }
    }

    public MailController mail
    {
        get
        {
            return _mailData;
        }
    }

    public QuestManager QuestManager
    {
        get
        {
            return _questManager;
        }
    }

    public HeroData CurrentHero
    {
        get
        {
            // Always null.
            return null;
        }
    }

    public AllianceTechManager allianceTechManager
    {
        get
        {
            return _allianceTechManager;
        }
    }

    public AllianceWarManager allianceWarManager
    {
        get
        {
            return _allianceWarManager;
        }
    }

    public DragonController dragonController
    {
        get
        {
            return _dragonController;
        }
    }

    public PlayerModeratorInfo moderatorInfo
    {
        get
        {
            return _modInfo;
        }
    }

    /// <summary>
    /// Must run before InitData, which dereferences hostPlayer, _modInfo, _cityData and the other
    /// managers created here.
    /// </summary>
    public void Init()
    {
        if (!_isInited)
        {
            _inst = this;

            _properties = new Properties(0);
            hostPlayer = new HostPlayer();
            _cityData = new CityManager();
            _cityData.Init();

            _contacts = new ContactData();
            _onlineFriendsManager = new FriendStatuesManager();

            _mailData = new MailController(new MailAPI());
            _questManager = new QuestManager();

            _allianceTechManager = new AllianceTechManager();
            _allianceWarManager = new AllianceWarManager();
            _dragonController = new DragonController(new DragonAPI());
            _modInfo = new PlayerModeratorInfo();

            _isInited = true;
        }
    }

    /// <summary>
    /// This and the next three values default to NORMAL or 0 and change only when InitData finds
    /// their keys.
    /// </summary>
    MonthCardType _mct = MonthCardType.NORMAL;
    public MonthCardType MonthCardValue
    {
        get
        {
            return _mct;
        }
    }

    private long _iapUiType = 0;
    public long IapUiType
    {
        get
        {
            return _iapUiType;
        }
    }

    NLPType _nlpType = NLPType.NORMAL;
    public NLPType NLPTypeValue
    {
        get
        {
            return _nlpType;
        }
    }

    NLPEngine _nlpEngine = NLPEngine.NORMAL;
    public NLPEngine NLPEngineValue
    {
        get
        {
            return _nlpEngine;
        }
    }

    /// <summary>
    /// Order matters. The host player is set first, moderator data is read before its handler
    /// registers, city ids are loaded before city data, and the subsystem Inits run last on the
    /// loaded data.
    /// </summary>
    public void InitData(Hashtable jsonHt)
    {
        hostPlayer.Init(jsonHt["user"]);
        hostPlayer.ConsecutiveLoginDays = Utils.TryParseLong(jsonHt, "consecutive_login_days");

        if (jsonHt.ContainsKey("open_gambit"))
        {
            OpeningCinematicManager.Instance.Resolution = (OpeningCinematicManager.ResolutionType)Utils.TryParseLong(jsonHt, "open_gambit");
        }

        if (jsonHt.ContainsKey("min_abyss_world_id") && jsonHt.ContainsKey("max_abyss_world_id"))
        {
            // Both bounds are read only when both keys exist. A value that fails to parse becomes
            // 0, because TryParse writes 0 on failure.
            Int32.TryParse(jsonHt["min_abyss_world_id"].ToString(), out _pitMinWorldId);
            Int32.TryParse(jsonHt["max_abyss_world_id"].ToString(), out _pitMaxWorldId);
        }
        if (jsonHt.ContainsKey("tutorial_type"))
        {
            TutorialManager.Instance.Resolution = (TutorialManager.ABTestType)Utils.TryParseLong(jsonHt, "tutorial_type");
        }
        // The tutorial value is passed through an as cast, so a missing or non-table value arrives
        // as null.
        NewTutorial.Instance.SetRecordPoints(jsonHt["tutorial"] as Hashtable);
        if (jsonHt.ContainsKey("early_goal_tutorial_type"))
        {
            TutorialManager.Instance.EarlyGoalType = (TutorialManager.ABTestType)Utils.TryParseLong(jsonHt, "early_goal_tutorial_type");
        }
        if (jsonHt.ContainsKey("join_alliance_stronghold_level"))
        {
            TutorialManager.Instance.JoinAllianceStrongholdLevel = Utils.TryParseLong(jsonHt, "join_alliance_stronghold_level");
        }
        if (jsonHt.ContainsKey("wonder_stronghold_level"))
        {
            TutorialManager.Instance.EnterWonderStrongholdLevel = Utils.TryParseLong(jsonHt, "wonder_stronghold_level");
        }
        if (jsonHt.ContainsKey("join_alliance_level"))
        {
            TutorialManager.Instance.LastJoinAllianceLevel = Utils.TryParseLong(jsonHt, "join_alliance_level");
        }
        if (jsonHt.ContainsKey("wonder_level"))
        {
            TutorialManager.Instance.LastEnterWonderLevel = Utils.TryParseLong(jsonHt, "wonder_level");
        }
        if (jsonHt.ContainsKey("join_alliance_abtest"))
        {
            // If the key is present but null or unparsable, it yields 0, the default variant. The
            // same pattern repeats for the month card and translation keys.
            int abtest = 0;
            if (jsonHt["join_alliance_abtest"] != null)
            {
                Int32.TryParse(jsonHt["join_alliance_abtest"].ToString(), out abtest);
            }

            AllianceManager.Instance.ActiveRecommendationType = (AllianceManager.AllianceActiveRecommendationType)abtest;
        }
        if (jsonHt.ContainsKey("month_card_abtest"))
        {
            int mct = 0;
            if (jsonHt["month_card_abtest"] != null)
            {
                Int32.TryParse(jsonHt["month_card_abtest"].ToString(), out mct);
            }

            _mct = (MonthCardType)mct;
        }

        DB.DatabaseTools.UpdateData(jsonHt, "new_iap_ui", ref _iapUiType);

        if (jsonHt.ContainsKey("translation_abtest"))
        {
            int type = 0;
            if (jsonHt["translation_abtest"] != null)
            {
                Int32.TryParse(jsonHt["translation_abtest"].ToString(), out type);
            }

            _nlpType = (NLPType)type;
        }

        if (jsonHt.ContainsKey("nlp_engine_abtest"))
        {
            int eng = 0;
            if (jsonHt["nlp_engine_abtest"] != null)
            {
                Int32.TryParse(jsonHt["nlp_engine_abtest"].ToString(), out eng);
            }

            _nlpEngine = (NLPEngine)eng;
        }

        if (jsonHt.ContainsKey("pz_test"))
        {
            NetApi.inst.PZTest = jsonHt["pz_test"].ToString();
            CheckPZTest();
        }

        if (jsonHt.ContainsKey("is_open_subscription"))
        {
            bool isSubscribeOpen = false;
            DB.DatabaseTools.UpdateData(jsonHt, "is_open_subscription", ref isSubscribeOpen);

            SubscriptionSystem.Instance.OpenSubscribe = isSubscribeOpen;
        }

        if (jsonHt.ContainsKey("is_annv_open"))
        {
            bool isAnnivOpen = false;
            DB.DatabaseTools.UpdateData(jsonHt, "is_annv_open", ref isAnnivOpen);
            AnniversaryIapPayload.Instance.IsOpen = isAnnivOpen;
        }

        if (jsonHt.ContainsKey("is_world_auction_open"))
        {
            bool isWaOpen = false;
            DB.DatabaseTools.UpdateData(jsonHt, "is_world_auction_open", ref isWaOpen);
            AuctionHelper.Instance.IsWorldAuctionOpen = isWaOpen;
        }

        if (jsonHt.ContainsKey("is_build_glory_open"))
        {
            DB.DatabaseTools.UpdateData(jsonHt, "is_build_glory_open", ref _buildingGloryOpen);
        }

        if (jsonHt.ContainsKey("is_merlin_trial_open"))
        {
            DB.DatabaseTools.UpdateData(jsonHt, "is_merlin_trial_open", ref _merlinTrialsOpen);
        }

        // The null check comes first because ToString on a null entry would throw.
        if (jsonHt.ContainsKey("server_open_time") && jsonHt["server_open_time"] != null)
        {
            Int32.TryParse(jsonHt["server_open_time"].ToString(), out _serverOpenTime);
        }

        if (jsonHt.ContainsKey("exchange_switch") && jsonHt["exchange_switch"] != null)
        {
            Int32.TryParse(jsonHt["exchange_switch"].ToString(), out _exchangeSwitch);
        }

        // Reads moderator status from the login payload; live updates start only after
        // _modInfo.Init below.
        _modInfo.InitFromHashtable(jsonHt);

        // City ids must be known before LoadCityData can fetch their records.
        _cityData.LoadCityIDs(jsonHt["city_ids"]);
        _cityData.LoadCityData();

        _onlineFriendsManager.Init(jsonHt["friends_online_status"]);

        _questManager.Init();
        mail.Init();
        _modInfo.Init();
        ActivityManager.Intance.Init();
        allianceWarManager.Init();
        _dragonController.Init();
    }

    void CheckPZTest()
    {
    }

    /// <summary>
    /// Created heroes are cached by id. A null from CreateHeroData is not cached, so the next call
    /// tries again.
    /// </summary>
    public HeroData GetHeroData(int inHeroID)
    {
        HeroData rt = null;
        if(!_heros.TryGetValue(inHeroID, out rt))
        {
            rt = HeroData.CreateHeroData(inHeroID);
            if (rt == null)
                return null;
            _heros.Add(inHeroID, rt);
        }
        return rt;
    }

    /// <summary>
    /// Uses _inst, so Init must have run. Self wins by uid. Ally needs the same alliance id and a
    /// positive one: two players both without alliance (id 0) come out as Enemy.
    /// </summary>
    static public Faction GetFaction(long playerID, long allianceID)
    {
        if(playerID == _inst.uid)
        {
            return Faction.Self;
        }
        else
        {
            if(allianceID == _inst.allianceId && allianceID > 0)
            {
                return Faction.Ally;
            }
            else
            {
                return Faction.Enemy;
            }
        }
    }
}
