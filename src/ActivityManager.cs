using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;

/// <summary>
/// Registry of the game's events. It loads the event list with "activity:getIntegralActivityState"
/// (and refreshes it on the "activity_notice" and fallen-knight pushes), keeps each event's data,
/// tells which events exist, and raises the events the event screens listen to: a staged event
/// starting a new stage or finishing, an event finishing, the list refreshing, the fallen knight
/// data updating and a kingdom task reward being claimed.
/// Reply sections: "round_activities" (list; "type" "alliance" marks the alliance event, anything
/// else the time-limited one), "personal", "knight", "festivals" (list), "kingdom_task", "abyss"
/// (the abyss's schedule, for PitExplorePayload), "world_boss", "dk_arena", "kingdom_war", "calendar", "operation", "fate_seal", "migrate_in",
/// "migrate_out".
/// </summary>
public class ActivityManager
{
    /// <summary>
    /// One running festival; activityId is its row in the festival table.
    /// </summary>
    public class FestivalActivityData : ActivityBaseData
    {
        public override ActivityType Type
        {
            get { return ActivityType.Festival; }
        }

        public long activityId
        {
            get { return ActivityId; }
        }

        public long startTime
        {
            get { return StartTime; }
        }

        public long endTime
        {
            get { return EndTime; }
        }
    }

    /// <summary>
    /// Fallen knight event of the player's alliance: its window, whether the alliance has started
    /// the waves, its scores and ranks ("user_score", "alliance_score", "user_rank",
    /// "alliance_rank") and the rank history ("user_history", "alliance_history").
    /// The last 12 hours before endTime are the reward window.
    /// </summary>
    public class KnightActivityData
    {
        const int REWARD_WINDOW = 12 * 3600;

        public long startTime;
        public long endTime;
        public long knightStartTime;
        public bool started;
        public Hashtable scoreAndRank = new Hashtable();
        public Hashtable history = new Hashtable();

        public bool isContainActivity
        {
            get { return startTime > 0 && endTime > 0 && NetServerTime.inst.ServerTimestamp < endTime; }
        }

        /// <summary>
        /// The alliance's waves are running.
        /// </summary>
        public bool isActivity
        {
            get
            {
                long now = NetServerTime.inst.ServerTimestamp;
                return started && now >= startTime && now < endTime - REWARD_WINDOW;
            }
        }

        /// <summary>
        /// The event runs and the alliance may start the waves.
        /// </summary>
        public bool isActivityAbleToStart
        {
            get
            {
                long now = NetServerTime.inst.ServerTimestamp;
                return !started && now >= startTime && now < endTime - REWARD_WINDOW;
            }
        }

        /// <summary>
        /// The fighting part is over (the reward window or later).
        /// </summary>
        public bool isActivityOver
        {
            get
            {
                long now = NetServerTime.inst.ServerTimestamp;
                return startTime > 0 && now >= endTime - REWARD_WINDOW;
            }
        }

        public void Decode(Hashtable source)
        {
            if (source == null)
                return;
            DatabaseTools.UpdateData(source, "start_time", ref startTime);
            DatabaseTools.UpdateData(source, "end_time", ref endTime);
            if (DatabaseTools.UpdateData(source, "knight_start_time", ref knightStartTime))
                started = knightStartTime > 0;
            DatabaseTools.UpdateData(source, "started", ref started);
            Hashtable table = null;
            if (DatabaseTools.UpdateData(source, "score", ref table) && table != null)
                scoreAndRank = table;
            table = null;
            if (DatabaseTools.UpdateData(source, "history", ref table) && table != null)
                history = table;
        }

        public void Clear()
        {
            startTime = endTime = knightStartTime = 0;
            started = false;
            scoreAndRank = new Hashtable();
            history = new Hashtable();
        }
    }

    const string NEW_ACTIVITY_TIME = "NEW_ACTIVITY_TIME";
    const string PEAKEDNESS_SHOW_TIME = "PEAKEDNESS_BATTLE_SHOW_TIME";
    const string SECOND_ANNIVERSARY_OPEN_TIME = "SECOND_ANNIVERSARY_OPEN_TIME";

    private static ActivityManager _instance;

    public static ActivityManager Intance
    {
        get
        {
            if (_instance == null)
                _instance = new ActivityManager();
            return _instance;
        }
    }

    public event Action OnTimeLimitActivityStartNewRound;
    public event Action OnTimeLimitActivityFinish;
    public event Action OnActivityFinished;
    public event Action OnActivtyRefresh;
    public event Action onActivityDataUpdate;
    public event Action OnKingdomTaskClaimReward;

    public PersonalActivityData personalData = new PersonalActivityData();
    public KnightActivityData knightData = new KnightActivityData();
    public List<FestivalActivityData> festivals = new List<FestivalActivityData>();
    public KingdomTaskData kingdomTask = new KingdomTaskData();
    public ActivityBaseData worldBoss = new ActivityBaseData();
    public ActivityBaseData dkArenaActivity = new ActivityBaseData();
    public KingdomWarActivityData kingdomWarData = new KingdomWarActivityData();
    public AllianceWarActivityData allianceWar = new AllianceWarActivityData();
    public AnniversaryCalendarData calendarData = new AnniversaryCalendarData();
    public OperationActivityData operationData1 = new OperationActivityData();
    public PeakednessBattleActivityData PeakednessBattle = new PeakednessBattleActivityData();
    public DestinySealActivityData DestinySealData = new DestinySealActivityData();
    public ServerRelocationActivityData InRelocationData = new ServerRelocationActivityData();
    public ServerRelocationActivityData OutRelocationData = new ServerRelocationActivityData();

    private RoundActivityData _timeLimitActivity = new RoundActivityData();
    private AllianceActivityData _allianceActivity = new AllianceActivityData();

    private bool _hasNewActivity;
    private bool _initialized;
    private bool _loading;
    private List<Action> _loadCallbacks = new List<Action>();

    // Stage and finish tracking of the staged events, checked every second.
    private long _timeLimitRoundIndex = -1;
    private bool _timeLimitRunning;
    private Dictionary<string, bool> _runningState = new Dictionary<string, bool>();

    public ActivityManager()
    {
        worldBoss.Type = ActivityBaseData.ActivityType.WorldBoss;
        dkArenaActivity.Type = ActivityBaseData.ActivityType.DKArena;
        _timeLimitActivity.Type = ActivityBaseData.ActivityType.TimeLimit;
    }

    #region data

    public PitActivityData pitData
    {
        get { return PitExplorePayload.Instance.ActivityData; }
    }

    public RoundActivityData CurrentTimeLimitActivity
    {
        get { return _timeLimitActivity; }
    }

    public RoundActivityData GetRoundData(ActivityBaseData.ActivityType type)
    {
        if (type == ActivityBaseData.ActivityType.AllianceActivity)
            return _allianceActivity;
        if (type == ActivityBaseData.ActivityType.TimeLimit)
            return _timeLimitActivity;
        return null;
    }

    public bool HadTimeLimitActivity()
    {
        return IsRoundActivityListed(_timeLimitActivity);
    }

    /// <summary>
    /// The alliance event is listed only for alliance members.
    /// </summary>
    public bool HadAllianceActivity()
    {
        return PlayerData.inst != null && PlayerData.inst.allianceId > 0 && IsRoundActivityListed(_allianceActivity);
    }

    static bool IsRoundActivityListed(RoundActivityData data)
    {
        return !data.IsEmpty() && data.TotalRounds > 0 && NetServerTime.inst.ServerTimestamp < data.EndTime;
    }

    /// <summary>
    /// The player's alliance has its boss portal: its entry leads to the energy donations, the
    /// summon and the rally, whatever the boss's state.
    /// </summary>
    public bool isPortalExist
    {
        get
        {
            if (PlayerData.inst == null || PlayerData.inst.allianceId <= 0)
                return false;
            return DBManager.inst.DB_AlliancePortal.GetAlliancePortalData() != null;
        }
    }

    /// <summary>
    /// End of the summoned boss's rally time (0 when no boss is out).
    /// </summary>
    public long PortalEndTime
    {
        get
        {
            AllianceBossData boss = DBManager.inst.DB_AllianceBoss.GetAllianceBossData();
            if (boss == null)
                return 0;
            GameConfigInfo duration = ConfigManager.inst.DB_GameConfig.GetData("alliance_boss_duration");
            return boss.CTime + (duration != null ? duration.ValueInt : 0) * 60;
        }
    }

    /// <summary>
    /// Time line of the alliance boss entry: the boss's remaining rally time once summoned, the
    /// portal's "open" text otherwise.
    /// </summary>
    public string GetPortalTimeStr()
    {
        AlliancePortalData.BossSummonState state = AllianceBuildUtils.GetAlliancePortalBossSummonState();
        if (state == AlliancePortalData.BossSummonState.ACTIVATED_TO_RALLY)
        {
            long remain = PortalEndTime - NetServerTime.inst.ServerTimestamp;
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("1", Utils.FormatTime(remain > 0 ? remain : 0, true, true, true));
            return I2.Loc.ScriptLocalization.GetWithPara("event_finishes_num", para, true);
        }
        if (state == AlliancePortalData.BossSummonState.COOLING_DOWN)
        {
            AlliancePortalData portal = DBManager.inst.DB_AlliancePortal.GetAlliancePortalData();
            long remain = portal != null ? portal.CDTime - NetServerTime.inst.ServerTimestamp : 0;
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("1", Utils.FormatTime(remain > 0 ? remain : 0, true, true, true));
            return I2.Loc.ScriptLocalization.GetWithPara("event_starts_num", para, true);
        }
        return Utils.XLAT("event_in_progress_notice");
    }

    /// <summary>
    /// Any event is listed in the event centre.
    /// </summary>
    public bool isActivityExist
    {
        get
        {
            if (!kingdomWarData.IsEmpty() || pitData.IsActivityShouldOpen || !dkArenaActivity.IsEmpty() || !worldBoss.IsEmpty())
                return true;
            if (!allianceWar.IsEmpty() || PeakednessBattle.IsOpend)
                return true;
            if (!personalData.IsEmpty() && NetServerTime.inst.ServerTimestamp < personalData.EndTime)
                return true;
            if (isPortalExist || HadAllianceActivity() || HadTimeLimitActivity() || festivals.Count > 0)
                return true;
            if (knightData.isContainActivity)
                return true;
            return InRelocationData.IsStart() || OutRelocationData.IsStart();
        }
    }

    /// <summary>
    /// An event started after the player last opened the event centre.
    /// </summary>
    public bool HasNewActivty
    {
        get { return _hasNewActivity; }
        set { _hasNewActivity = value; }
    }

    public long loc_peaknessBattleShowTime
    {
        get { return PlayerPrefsEx.GetIntByUid(PEAKEDNESS_SHOW_TIME, 0); }
        set { PlayerPrefsEx.SetIntByUid(PEAKEDNESS_SHOW_TIME, (int)value); }
    }

    public long loc_secondAnniversaryOpenTime
    {
        get { return PlayerPrefsEx.GetIntByUid(SECOND_ANNIVERSARY_OPEN_TIME, 0); }
        set { PlayerPrefsEx.SetIntByUid(SECOND_ANNIVERSARY_OPEN_TIME, (int)value); }
    }

    #endregion

    #region life cycle

    /// <summary>
    /// Called once the player's data is loaded: subscribes to the event pushes and the clock.
    /// </summary>
    public void Init()
    {
        if (_initialized)
            return;
        _initialized = true;
        MessageHub.inst.GetPortByAction("activity_notice").AddEvent(OnNewActivityPush);
        MessageHub.inst.GetPortByAction("knight_start").AddEvent(OnKnightStartPush);
        MessageHub.inst.GetPortByAction("knight_finish").AddEvent(OnKnightFinishPush);
        Oscillator.Instance.secondEvent += OnSecond;
    }

    /// <summary>
    /// Called when the game mode is ready: loads the event list and the tournament state.
    /// </summary>
    public void OnGameModeReady()
    {
        LoadTimeLimitActivityData(null);
        PeakednessBattlePayload.Instance.LoadInformation(null);
    }

    public void Dispose()
    {
        if (_initialized)
        {
            MessageHub.inst.GetPortByAction("activity_notice").RemoveEvent(OnNewActivityPush);
            MessageHub.inst.GetPortByAction("knight_start").RemoveEvent(OnKnightStartPush);
            MessageHub.inst.GetPortByAction("knight_finish").RemoveEvent(OnKnightFinishPush);
            if (Oscillator.IsAvailable)
                Oscillator.Instance.secondEvent -= OnSecond;
        }
        _initialized = false;
        _loading = false;
        _loadCallbacks.Clear();
        OnTimeLimitActivityStartNewRound = null;
        OnTimeLimitActivityFinish = null;
        OnActivityFinished = null;
        OnActivtyRefresh = null;
        onActivityDataUpdate = null;
        OnKingdomTaskClaimReward = null;
        _instance = null;
    }

    #endregion

    #region loading

    /// <summary>
    /// Loads the event list; the callback runs once the reply is decoded (also when it failed, so
    /// screens waiting on it refresh with what is known).
    /// </summary>
    public void LoadTimeLimitActivityData(Action callback)
    {
        if (callback != null)
            _loadCallbacks.Add(callback);
        if (_loading)
            return;
        _loading = true;
        RequestManager.inst.SendLoader("activity:getIntegralActivityState", null, OnLoadActivityData, true, false);
    }

    private void OnLoadActivityData(bool ret, object data)
    {
        _loading = false;
        if (ret)
            Decode(data as Hashtable);

        List<Action> callbacks = new List<Action>(_loadCallbacks);
        _loadCallbacks.Clear();
        for (int i = 0; i < callbacks.Count; i++)
            callbacks[i]();
    }

    /// <summary>
    /// Reloads the event list and tells the event screens.
    /// </summary>
    public void RefreshActivty()
    {
        LoadTimeLimitActivityData(() =>
        {
            if (OnActivtyRefresh != null)
                OnActivtyRefresh();
        });
    }

    public void Decode(Hashtable source)
    {
        if (source == null)
            return;

        if (source.ContainsKey("round_activities"))
        {
            _timeLimitActivity.Clear();
            _allianceActivity.Clear();
            ArrayList list = source["round_activities"] as ArrayList;
            if (list != null)
            {
                foreach (object entry in list)
                {
                    Hashtable table = entry as Hashtable;
                    if (table == null)
                        continue;
                    string type = table.ContainsKey("type") && table["type"] != null ? table["type"].ToString() : string.Empty;
                    if (type == "alliance")
                        _allianceActivity.Decode(table);
                    else
                        _timeLimitActivity.Decode(table);
                }
            }
            _timeLimitRoundIndex = _timeLimitActivity.CurrentRound != null ? _timeLimitActivity.CurrentRound.index : -1;
            _timeLimitRunning = _timeLimitActivity.IsStart();
        }

        Hashtable section = Section(source, "personal");
        if (section != null)
            personalData.Decode(section);

        section = Section(source, "knight");
        if (section != null)
        {
            knightData.Decode(section);
            if (onActivityDataUpdate != null)
                onActivityDataUpdate();
        }

        if (source.ContainsKey("festivals"))
        {
            festivals.Clear();
            ArrayList list = source["festivals"] as ArrayList;
            if (list != null)
            {
                foreach (object entry in list)
                {
                    FestivalActivityData festival = new FestivalActivityData();
                    festival.Decode(entry as Hashtable);
                    if (!festival.IsEmpty() && NetServerTime.inst.ServerTimestamp < festival.EndTime)
                        festivals.Add(festival);
                }
            }
        }

        section = Section(source, "kingdom_task");
        if (section != null)
            kingdomTask.Decode(section);

        section = Section(source, "abyss");
        if (section != null)
            PitExplorePayload.Instance.Decode(section);

        DecodeSection(source, "world_boss", worldBoss);
        DecodeSection(source, "dk_arena", dkArenaActivity);
        DecodeSection(source, "kingdom_war", kingdomWarData);
        DecodeSection(source, "calendar", calendarData);
        DecodeSection(source, "operation", operationData1);
        DecodeSection(source, "fate_seal", DestinySealData);

        section = Section(source, "migrate_in");
        if (section != null)
            InRelocationData.DecodeCustom(section, true);
        section = Section(source, "migrate_out");
        if (section != null)
            OutRelocationData.DecodeCustom(section, false);

        _hasNewActivity = LatestStartTime() > PlayerPrefsEx.GetIntByUid(NEW_ACTIVITY_TIME, 0);
    }

    static Hashtable Section(Hashtable source, string key)
    {
        return source.ContainsKey(key) ? source[key] as Hashtable : null;
    }

    static void DecodeSection(Hashtable source, string key, ActivityBaseData target)
    {
        if (!source.ContainsKey(key))
            return;
        Hashtable section = source[key] as Hashtable;
        if (section == null)
            target.Clear();
        else
            target.Decode(section);
    }

    /// <summary>
    /// Start time of the most recently started listed event.
    /// </summary>
    private long LatestStartTime()
    {
        long now = NetServerTime.inst.ServerTimestamp;
        long latest = 0;
        List<ActivityBaseData> all = new List<ActivityBaseData> { personalData, worldBoss, dkArenaActivity, kingdomWarData, allianceWar, _timeLimitActivity };
        if (PlayerData.inst != null && PlayerData.inst.allianceId > 0)
            all.Add(_allianceActivity);
        all.AddRange(festivals.ToArray());
        foreach (ActivityBaseData data in all)
        {
            if (data.StartTime <= now && data.StartTime > latest && now < data.EndTime)
                latest = data.StartTime;
        }
        if (knightData.isContainActivity && knightData.startTime <= now && knightData.startTime > latest)
            latest = knightData.startTime;
        return latest;
    }

    #endregion

    #region per-second checks

    private void OnSecond(int delta)
    {
        // A new stage of the time-limited event, or its end.
        RoundActivityData.Round round = _timeLimitActivity.CurrentRound;
        long roundIndex = round != null ? round.index : -1;
        bool running = _timeLimitActivity.IsStart();
        if (_timeLimitRunning && !running)
        {
            _timeLimitRunning = false;
            _timeLimitRoundIndex = roundIndex;
            if (OnTimeLimitActivityFinish != null)
                OnTimeLimitActivityFinish();
        }
        else if (running && roundIndex != _timeLimitRoundIndex)
        {
            bool first = _timeLimitRoundIndex < 0 || !_timeLimitRunning;
            _timeLimitRunning = true;
            _timeLimitRoundIndex = roundIndex;
            if (!first && OnTimeLimitActivityStartNewRound != null)
                OnTimeLimitActivityStartNewRound();
        }

        // Any other listed event that has just ended.
        CheckFinished("alliance_activity", _allianceActivity.IsStart());
        CheckFinished("alliance_war", allianceWar.IsStart());
        CheckFinished("personal", personalData.IsStart());
        CheckFinished("world_boss", worldBoss.IsStart());
        CheckFinished("dk_arena", dkArenaActivity.IsStart());
        CheckFinished("knight", knightData.isContainActivity);
    }

    private void CheckFinished(string key, bool running)
    {
        bool was;
        _runningState.TryGetValue(key, out was);
        _runningState[key] = running;
        if (was && !running && OnActivityFinished != null)
            OnActivityFinished();
    }

    #endregion

    #region pushes and requests

    private void OnNewActivityPush(object data)
    {
        _hasNewActivity = true;
        LoadTimeLimitActivityData(() =>
        {
            if (OnActivtyRefresh != null)
                OnActivtyRefresh();
        });
    }

    private void OnKnightStartPush(object data)
    {
        UpdateKnightData(data);
    }

    private void OnKnightFinishPush(object data)
    {
        UpdateKnightData(data);
        if (OnActivityFinished != null)
            OnActivityFinished();
    }

    /// <summary>
    /// Takes the fallen knight state from a reply or push ({"knight": {...}} or the table itself).
    /// </summary>
    public void UpdateKnightData(object data)
    {
        Hashtable table = data as Hashtable;
        if (table == null)
            return;
        Hashtable knight = table.ContainsKey("knight") ? table["knight"] as Hashtable : table;
        knightData.Decode(knight);
        if (onActivityDataUpdate != null)
            onActivityDataUpdate();
    }

    /// <summary>
    /// Claims a kingdom task phase reward; on success the phase is marked claimed, the rewards fly
    /// and the kingdom task screens refresh.
    /// </summary>
    public void RequestClaimKingdomTaskReward(long uid, int id)
    {
        Hashtable postData = new Hashtable();
        postData["uid"] = uid;
        postData["id"] = id;
        MessageHub.inst.GetPortByAction("activity:receiveKingdomTaskReward").SendRequest(postData, (ret, data) =>
        {
            if (!ret)
                return;
            kingdomTask.SetClaimed(id);
            Hashtable table = data as Hashtable;
            if (table != null && table.ContainsKey("kingdom_task"))
                kingdomTask.Decode(table["kingdom_task"] as Hashtable);

            KingdomTaskRewardInfo info = kingdomTask.GetRewardInfo(id);
            if (info != null)
            {
                RewardsCollectionAnimator.Instance.Clear();
                for (int i = 0; i < info.rewardIDList.Length; i++)
                {
                    if (info.rewardIDList[i] <= 0 || info.rewardValueList[i] <= 0)
                        continue;
                    ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(info.rewardIDList[i]);
                    if (item == null)
                        continue;
                    ItemRewardInfo.Data reward = new ItemRewardInfo.Data();
                    reward.icon = item.ImagePath;
                    reward.count = info.rewardValueList[i];
                    RewardsCollectionAnimator.Instance.items.Add(reward);
                }
                RewardsCollectionAnimator.Instance.CollectItems(true);
            }

            if (OnKingdomTaskClaimReward != null)
                OnKingdomTaskClaimReward();
        }, true);
    }

    /// <summary>
    /// After an arena fight: back to the city and on to the arena dialog for the next match.
    /// </summary>
    public void ContinueDKArean()
    {
        Action openArena = () =>
        {
            UIManager.inst.OpenDlg("DKArena/DKArenaMainDlg", null, true, true, true);
        };
        if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.DragonKnight)
        {
            UIManager.inst.Cloud.CoverCloud(delegate
            {
                GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.CityMode;
                openArena();
            });
        }
        else
        {
            openArena();
        }
    }

    #endregion
}
