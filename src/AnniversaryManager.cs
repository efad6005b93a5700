/*
 * Keeps the client state of the anniversary kings tournament. A lazily created singleton parses
 * server payloads into per-slot king records (AnniversarySlotData) and the player's own worship,
 * challenge and troop data (AnniversaryData), then raises events for the UI. Every successful
 * fetch, worship, challenge or troop save, and every "anniversary_kings_changed" push, goes
 * through Parse. Parse rebuilds the slots, recounts the red points and fires OnDataUpdate.
 * Separately, OnGameReady waits until the windows are clear and the game is in city mode before
 * deciding whether to open the anniversary login popup.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UI;

public class AnniversaryManager
{
    /// <summary>
    /// One king slot as sent by the server; Parse builds a new instance for each entry of "kings"
    /// and stamps Slot from that entry's table key.
    /// </summary>
    public class AnniversarySlotData
    {
        public long Uid = 0;
        private string _name = string.Empty;
        public int WorldId = 0;
        public string Icon = string.Empty;
        public int Portrait = 0;
        public int LordTitleId = 0;
        public long WorshippedCount = 0;
        public long TroopCount = 0;
        public long TroopPower = 0;

        public int CityLevel = 0;
        public int UpdateTime = 0;
        /// <summary>
        /// Stays -1 until Parse assigns the key of the "kings" table.
        /// </summary>
        public int Slot = -1;
        public long endTime = 0;
        public string AllianceTag = string.Empty;
        /// <summary>
        /// Any positive value marks the slot finished, as IsFinish checks.
        /// </summary>
        public long isEnd = 0;
        public int AllianceSymbol = 0;

        public bool IsFinish()
        {
            if (isEnd > 0)
                return true;

            return false;
        }

        public long RemainTime
        {
            get
            {
                // Seconds left, clamped at zero: endTime 1000 with server time 1200 gives 0, not
                // -200.
                long leftTs = endTime - NetServerTime.inst.ServerTimestamp;
                if (leftTs < 0)
                    leftTs = 0;

                return leftTs;
            }
        }

        public string Name
        {
            get
            {
                // The display name is the name plus ".K" and the world id, with the alliance tag
                // in parentheses in front when present: _name "Lord", WorldId 12 and tag "ABC"
                // give "(ABC)Lord.K12".
                string name = _name + ".K" + WorldId;
                if (!string.IsNullOrEmpty(AllianceTag))
                    name = "(" + AllianceTag + ")" + _name + ".K" + WorldId;

                return name;
            }
        }

        public bool IsKing
        {
            get
            {
                return PlayerData.inst.uid == Uid;
            }
        }

        /// <summary>
        /// Reads each known key when it is present and non-null; a value that fails to parse writes
        /// 0 into its field, because TryParse resets its out argument. Returns true only if at
        /// least one numeric key was found, so an entry with only "acronym", "name" or "icon" gives
        /// false and Parse drops it.
        /// </summary>
        public bool Decode(Hashtable orgData)
        {
            if (orgData == null)
                return false;

            bool result = false;
            if (orgData.ContainsKey("uid") && orgData["uid"] != null)
            {
                string uidString = orgData["uid"].ToString();
                long.TryParse(uidString, out Uid);
                result = true;
            }

            if (orgData.ContainsKey("acronym") && orgData["acronym"] != null)
                AllianceTag = orgData["acronym"].ToString();

            if (orgData.ContainsKey("symbol_code") && orgData["symbol_code"] != null)
            {
                string symbolCode = orgData["symbol_code"].ToString();
                int.TryParse(symbolCode, out AllianceSymbol);
                result = true;
            }


            if (orgData.ContainsKey("world_id") && orgData["world_id"] != null)
            {
                string worldId = orgData["world_id"].ToString();
                int.TryParse(worldId, out WorldId);
                result = true;
            }

            if (orgData.ContainsKey("updated_at") && orgData["updated_at"] != null)
            {
                string updatedAt = orgData["updated_at"].ToString();
                int.TryParse(updatedAt, out UpdateTime);
                result = true;
            }

            if (orgData.ContainsKey("is_end") && orgData["is_end"] != null)
            {
                string isEndStr = orgData["is_end"].ToString();
                long.TryParse(isEndStr, out isEnd);
                result = true;
            }

            if (orgData.ContainsKey("city_level") && orgData["city_level"] != null)
            {
                string cityLevel = orgData["city_level"].ToString();
                int.TryParse(cityLevel, out CityLevel);
                result = true;
            }

            if (orgData.ContainsKey("worshipped_count") && orgData["worshipped_count"] != null)
            {
                string count = orgData["worshipped_count"].ToString();
                long.TryParse(count, out WorshippedCount);
                result = true;
            }

            if (orgData.ContainsKey("portrait") && orgData["portrait"] != null)
            {
                string portrait = orgData["portrait"].ToString();
                int.TryParse(portrait, out Portrait);
                result = true;
            }

            if (orgData.ContainsKey("lord_title") && orgData["lord_title"] != null)
            {
                string lordTitle = orgData["lord_title"].ToString();
                int.TryParse(lordTitle, out LordTitleId);
                result = true;
            }

            if (orgData.ContainsKey("troop_count") && orgData["troop_count"] != null)
            {
                string troopCount = orgData["troop_count"].ToString();
                long.TryParse(troopCount, out TroopCount);
                result = true;
            }

            if (orgData.ContainsKey("end_time") && orgData["end_time"] != null)
            {
                string endTimeString = orgData["end_time"].ToString();
                long.TryParse(endTimeString, out endTime);
                result = true;
            }

   

            if (orgData.ContainsKey("troop_power") && orgData["troop_power"] != null)
            {
                string troopPower = orgData["troop_power"].ToString();
                long.TryParse(troopPower, out TroopPower);
                result = true;
            }

            if (orgData.ContainsKey("name") && orgData["name"] != null)
            {
                _name = orgData["name"].ToString();
            }

            if (orgData.ContainsKey("icon") && orgData["icon"] != null)
            {
                Icon = orgData["icon"].ToString();
            }

            return result;
        }

    }

    /// <summary>
    /// The local player's own tournament state from the "mine" block: last worship and challenge
    /// times per slot, the worshipped count, saved troops and the dragon flag.
    /// </summary>
    public class AnniversaryData
    {
        private int _worshippedCount = 0;
        private List<int> _workshipTimes = new List<int>();
        private List<int> _challengeTimes = new List<int>();
        private Dictionary<string, int> _troops = new Dictionary<string, int>();
        /// <summary>
        /// Stays true unless a "dragon" value arrives; after that only the value 1 keeps it true.
        /// </summary>
        private bool _isWithDragon = true;

        public bool IsWithDragon
        {
            get
            {
                return _isWithDragon;
            }
        }

        public Dictionary<string, int> GetTroops()
        {
            return _troops;
        }

        /// <summary>
        /// Slots are 1-based while the list is 0-based, so slot 1 reads index 0. Slot 0, or a slot
        /// past the list, returns 0, which CheckWorkship reads as a worship long past.
        /// </summary>
        public int GetWorkshipTime(int slot)
        {
            int arrayIndex = slot - 1;
            if (arrayIndex > -1 && _workshipTimes.Count > arrayIndex)
            {
                return _workshipTimes[arrayIndex];
            }

            return 0;
        }

        /// <summary>
        /// Uses the same 1-based mapping as GetWorkshipTime and returns 0 for a slot with no entry.
        /// </summary>
        public int GetChallengeTime(int slot)
        {
            int arrayIndex = slot - 1;
            if (arrayIndex > -1 && _challengeTimes.Count > arrayIndex)
            {
                return _challengeTimes[arrayIndex];
            }

            return 0;
        }

        public bool Decode(Hashtable orgData)
        {
            if (orgData == null)
                return false;

            bool result = false;

            // The list is rebuilt only when "wor_1" is present. Keys "wor_1" to "wor_3" are then
            // read in order; a missing or non-numeric one is skipped, so later values move down
            // one index.
            if (orgData.ContainsKey("wor_1") && orgData["wor_1"] != null)
            {
                _workshipTimes.Clear();
                for (int i = 0; i < 3; ++i)
                {
                    string key = "wor_" + (i + 1);
                    if (orgData.ContainsKey(key) && orgData[key] != null)
                    {
                        string valueString = orgData[key].ToString();
                        int value = 0;
                        if (int.TryParse(valueString, out value))
                            _workshipTimes.Add(value);
                    }
                }

                result = true;
            }

            // Same rebuild rule for challenge times, keyed "cha_1" to "cha_3".
            if (orgData.ContainsKey("cha_1") && orgData["cha_1"] != null)
            {
                _challengeTimes.Clear();
                for (int i = 0; i < 3; ++i)
                {
                    string key = "cha_" + (i + 1);
                    if (orgData.ContainsKey(key) && orgData[key] != null)
                    {
                        string valueString = orgData[key].ToString();
                        int value = 0;
                        if (int.TryParse(valueString, out value))
                            _challengeTimes.Add(value);
                    }
                }

                result = true;
            }

            if (orgData.ContainsKey("worshipped_count") && orgData["worshipped_count"] != null)
            {
                string count = orgData["worshipped_count"].ToString();
                int.TryParse(count, out _worshippedCount);
                result = true;
            }

            if (orgData.ContainsKey("dragon") && orgData["dragon"] != null)
            {
                string valueString = orgData["dragon"].ToString();
                // A non-numeric value leaves 0 after TryParse, so anything but 1 turns the flag
                // off.
                int value = -1;
                int.TryParse(valueString, out value);
                _isWithDragon = (value == 1);
            }

            if (orgData.ContainsKey("troops") && orgData["troops"] != null)
            {
                Hashtable troopsHash = orgData["troops"] as Hashtable;
                // An empty or non-Hashtable "troops" value keeps the previous troops. Otherwise
                // the dictionary is replaced, skipping non-integer counts and keeping the first of
                // any keys that turn into the same string.
                if (troopsHash != null && troopsHash.Keys.Count > 0)
                {
                    _troops.Clear();
                    var itr = troopsHash.Keys.GetEnumerator();
                    while (itr.MoveNext())
                    {
                        string troopId = itr.Current.ToString();
                        string valueString = troopsHash[itr.Current].ToString();
                        int troopCount = 0;
                        if (int.TryParse(valueString, out troopCount))
                        {
                            if (!_troops.ContainsKey(troopId))
                                _troops.Add(troopId, troopCount);
                        }
                    }

                    result = true;
                }
            }

            return result;
        }
    }

    #region Property
    private HubPort _dataChangePort = null;
    private int _currentPoint = 0;//main page red point
    /// <summary>
    /// Set when the player loses a king slot while the main dialog is closed; exposed through
    /// KickOut.
    /// </summary>
    private bool _kickOut = false;

    /// <summary>
    /// King records keyed by the slot number taken from the "kings" table.
    /// </summary>
    private Dictionary<int, AnniversarySlotData> _slots = new Dictionary<int, AnniversarySlotData>();

    private AnniversaryData _anniversaryData = null;
    /// <summary>
    /// Tournament end, in the same units as ServerTimestamp; it stays 0 until a payload carries
    /// "end_time", and while it is 0 IsFinish is true.
    /// </summary>
    private int _endTime = 0;
    private bool _isReady = false;
    /// <summary>
    /// Slot of the last Workship request, kept because the callback receives only the payload.
    /// </summary>
    private int _slot = 0;
    #endregion

    #region Event
    public event Action OnDataUpdate;
    public event Action<int> OnPointChange;
    public event Action OnFetchDataError;
    public event Action<bool> OnChallengeFinish;
    #endregion

    #region Static Function
    private static AnniversaryManager _instance = null;
    /// <summary>
    /// Created on first access and never replaced; Dispose clears listeners but keeps this instance
    /// and its slot data.
    /// </summary>
    public static AnniversaryManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AnniversaryManager();
            }

            return _instance;
        }
    }
    #endregion

    #region Public Functions

    /// <summary>
    /// Because _endTime starts at 0, this returns early unless EndTime or SetUp has first supplied
    /// a future end. Otherwise it subscribes to the server push and loads the kings list.
    /// </summary>
    public void Initialize() {
        if (IsFinish())
            return;

        _dataChangePort = MessageHub.inst.GetPortByAction("anniversary_kings_changed");
        _dataChangePort.AddEvent(OnServerDataChanged);

        FetchKingsDataFromLoader();
    }

    void OnServerDataChanged(object data)
    {
        Parse(data);
    }

    /// <summary>
    /// Runs once from the splash-screen hide event, so it unsubscribes itself first.
    /// </summary>
    public void OnGameReady()
    {
        //wait for the window clear and all data ready
        UIManager.inst.splashScreen.onSplashScreenHide -= OnGameReady;
        if(UIManager.inst.IsDialogClear && UIManager.inst.IsPopupClear)
        {
            OnWindowClear();
        }
        else
        {
            // Removing before adding keeps a single subscription if this path runs more than once.
            UIManager.inst.OnWindowClear -= OnWindowClear;
            UIManager.inst.OnWindowClear += OnWindowClear;
        }
    }

    void OnWindowClear()
    {
        // One-shot handler: it detaches first so later window clears do not repeat the check.
        UIManager.inst.OnWindowClear -= OnWindowClear;
        if(GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.CityMode)
        {
            return;
        }

        // Runs after a short delay. When the login-reward data is still empty it is requested
        // first, and the check is skipped if that request fails.
        Utils.ExecuteInSecs(0.001f, () => {
            if(SuperLoginPayload.Instance.SuperLoginDataDict.Count <= 0)
            {
                SuperLoginPayload.Instance.RequestServerData(delegate(bool ret, object data) {
                    if(ret)
                    {
                        CheckFirstAnniversary();
                    }
                }, false);
            }else
            {
                CheckFirstAnniversary();
            }
        });
    }

    void CheckFirstAnniversary()
    {
        if(!AnniversaryIapPayload.Instance.IsOpen)
        {
            return;
        }
        var superLoginMainInfoList = ConfigManager.inst.DB_SuperLoginMain.GetSuperLoginMainInfoListByGroup("super_log_in_1_year_celebration");
        if(superLoginMainInfoList != null)
        {
            // Sorting by day makes index CurrentDay - 1 that day's entry: on day 3 the popup test
            // reads index 2.
            superLoginMainInfoList.Sort(delegate(SuperLoginMainInfo a, SuperLoginMainInfo b) {
                return a.day.CompareTo(b.day);
            });
        }

        // The popup opens only when the activity can show, the current day lies within the list
        // and that day's reward has not been collected.
        if(SuperLoginPayload.Instance.CanActivityShow("super_log_in_1_year_celebration") && superLoginMainInfoList != null && SuperLoginPayload.Instance.CurrentDay > 0 && SuperLoginPayload.Instance.CurrentDay <= superLoginMainInfoList.Count && superLoginMainInfoList[SuperLoginPayload.Instance.CurrentDay - 1].RewardState != SuperLoginPayload.DailyRewardState.HAS_GOT)
        {
            UIManager.inst.OpenPopup("SuperLogin/FirstAnniversaryPopup", null);
        }else if(AnniversaryIapPayload.Instance.ShouldShowAnnvIap)
        {
        }        
    }

    //visit game and check worship time
    void CheckWorkship()
    {
        // Counts the king slots the player can worship now: slots held by others, with a Uid below
        // 6E9, whose last worship by this player is at least 86400 seconds (24 hours) old. Nothing
        // is counted below the configured stronghold level, which defaults to 6.
        int worshipCount = 0;
        int maxLevel = 6;
        GameConfigInfo gameConfigInfo = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_worship_city_level_limit");
        if (gameConfigInfo != null)
        {
            maxLevel = gameConfigInfo.ValueInt;
        }

        if (_anniversaryData != null && PlayerData.inst.CityData.mStronghold.mLevel >= maxLevel)
        {
            for (int slot = 0; slot < 3; slot++)
            {
                int realSlot = slot + 1;
                // Slots run 1 to 3 here, matching GetWorkshipTime.
                int worshipTime = Instance.Data.GetWorkshipTime(realSlot);
                var slotData = Instance.GetSlotData(realSlot);
                if (slotData != null && slotData.Uid == PlayerData.inst.uid)
                    continue;

                if (NetServerTime.inst.ServerTimestamp - worshipTime >= 24 * 60 * 60 && slotData != null && slotData.Uid < (long)6E9)
                {
                    ++worshipCount;
                }
            }
        }

        // Points are only added here, on top of the value Parse reset to zero; OnPointChange fires
        // again below even when nothing was added.
        if (worshipCount > 0)
        {
            AddPoint(worshipCount);
        }

        if (OnPointChange != null)
            OnPointChange(_currentPoint);
    }

    /// <summary>
    /// Clears every listener and the red point and detaches the server push. Slot data and the end
    /// time stay, so Initialize must run again to resume pushes.
    /// </summary>
    public void Dispose()
    {
        OnDataUpdate = null;
        OnChallengeFinish = null;
        OnFetchDataError = null;
        OnPointChange = null;
        _currentPoint = 0;

        if (_dataChangePort != null)
        {
            _dataChangePort.RemoveEvent(OnServerDataChanged);
            _dataChangePort = null;
        }
    }

    public bool KickOut
    {
        get
        {
            return _kickOut;
        }
        set
        {
            _kickOut = value;
        }
    }

    public int RedPoint
    {
        get
        {
            return _currentPoint;
        }
    }

    /// <summary>
    /// Non-positive counts are ignored; each change raises OnPointChange with the new total.
    /// </summary>
    public void AddPoint(int count = 1)
    {
        if (count > 0)
        {
            _currentPoint += count;
            if (OnPointChange != null)
                OnPointChange(_currentPoint);
        }
    }

    public void RemovePoint(int count = 1)
    {
        if (count > 0)
        {
            _currentPoint -= count;
            if (OnPointChange != null)
                OnPointChange(_currentPoint);
        }
    }

    /// <summary>
    /// True once the tournament start from AnniversaryIapPayload is strictly before server time.
    /// </summary>
    public bool IsStart()
    {
        return AnniversaryIapPayload.Instance.TournamentStartTime < NetServerTime.inst.ServerTimestamp;
    }

    public bool IsFinish()
    {
        // Inclusive: at the exact end timestamp the tournament already counts as finished.
        return EndTime <= NetServerTime.inst.ServerTimestamp;
    }

    public bool IsReady
    {
        get { return _isReady; }
    }

    public int EndTime
    {
        get
        {
            return _endTime;
        }
        // Setting the end raises OnDataUpdate. Parse writes _endTime directly instead and raises
        // the event once, at its end.
        set
        {
            _endTime = value;
            if (OnDataUpdate != null)
            {
                OnDataUpdate();
            }
        }
    }

    public AnniversarySlotData GetSlotData(int slot)
    {
        if (_slots.ContainsKey(slot))
            return _slots[slot];

        return null;
    }

    public AnniversaryData Data
    {
        get
        {
            return _anniversaryData;
        }
    }

    public void SetUp(object orgData)
    {
        Parse(orgData);

    }

    /// <summary>
    /// Scans the slots for the entry whose Uid equals the local player's uid and returns its Slot,
    /// or 0 when the player holds none.
    /// </summary>
    public int GetKingSlot(long uid)
    {
        var itr = _slots.Keys.GetEnumerator();
        while (itr.MoveNext())
        {
            if (_slots[itr.Current].Uid == PlayerData.inst.uid)
                return _slots[itr.Current].Slot;
        }

        return 0;
    }

    public bool IsKing()
    {
        var itr = _slots.Keys.GetEnumerator();
        while (itr.MoveNext())
        {
            if (_slots[itr.Current].Uid == PlayerData.inst.uid)
                return true;
        }

        return false;
    }
    #endregion

    #region Private Functions
    /// <summary>
    /// Central update for every server reply. "end_time", "mine" and "kings" are each applied only
    /// when present, so a partial payload keeps the rest. IsReady and OnDataUpdate follow for any
    /// Hashtable payload.
    /// </summary>
    void Parse(object orgData)
    {
        Hashtable hash = orgData as Hashtable;
        if (hash != null)
        {
            if (hash.ContainsKey("end_time") && hash["end_time"] != null)
            {
                string str = hash["end_time"].ToString();
                int.TryParse(str, out _endTime);
            }

            if (hash.ContainsKey("mine") && hash["mine"] != null)
            {
                // A fresh object replaces the old one, so fields missing from "mine" fall back to
                // their defaults.
                _anniversaryData = new AnniversaryData();
                _anniversaryData.Decode(hash["mine"] as Hashtable);
            }

            if (hash.ContainsKey("kings") && hash["kings"] != null)
            {
                // Red points are recounted from zero whenever a "kings" block arrives. IsKing is
                // read before the slots are replaced so that a lost throne can be detected.
                _currentPoint = 0;
                bool needKickOut = IsKing();
                Hashtable hashTable = hash["kings"] as Hashtable;
                if (hashTable != null && hashTable.Count > 0)
                {
                    // An empty "kings" table keeps the old slots and skips the kick-out and
                    // worship checks.
                    _slots.Clear();
                    var itr = hashTable.Keys.GetEnumerator();
                    while (itr.MoveNext())
                    {
                        string keyStr = itr.Current.ToString();
                        int slot = 0;
                        // A non-numeric key becomes slot 0.
                        int.TryParse(keyStr, out slot);
                        object valueObject = hashTable[itr.Current];
                        AnniversarySlotData anniSlodData = new AnniversarySlotData();
                        // Entries whose Decode returns false are dropped, and a repeated slot
                        // keeps its first record.
                        if (anniSlodData.Decode(valueObject as Hashtable))
                        {
                            anniSlodData.Slot = slot;
                            if (!_slots.ContainsKey(slot))
                                _slots.Add(slot, anniSlodData);

                        }

                    }

                    // The player was king before this payload and is not now. The flag and one
                    // extra red point are set only when the main anniversary dialog is not open.
                    if(needKickOut && !IsKing())
                    {
                        if (!UIManager.inst.IsDlgExist("Anniversary/AnniversaryMainDlg"))
                        {
                            _kickOut = true;
                            AddPoint();
                        }
                    }

                    CheckWorkship();
                }
            }

            _isReady = true;
            if (OnDataUpdate != null)
            {
                OnDataUpdate();
            }
        }
    }

    /// <summary>
    /// Same request as FetchKingsData but sent through SendLoader; both replies end in
    /// OnFetchDataCallBack.
    /// </summary>
    public void FetchKingsDataFromLoader()
    {
        RequestManager.inst.SendLoader("anniversary:getKingsConflictList", Utils.Hash(
           "uid", PlayerData.inst.uid
       ), OnFetchDataCallBack, true, false);
    }

    public void FetchKingsData()
    {
        RequestManager.inst.SendRequest("anniversary:getKingsConflictList", Utils.Hash(
            "uid", PlayerData.inst.uid
        ), OnFetchDataCallBack, true);
    }

    void OnFetchDataCallBack(bool success, object payload)
    {
        if (success)
        {
            Parse(payload);
        }
        else
        {
            FireError();
        }
    }

    void FireError()
    {
        if (OnFetchDataError != null)
        {
            OnFetchDataError();
        }
    }

    /// <summary>
    /// The slot is stored for OnWorkshipCallBack, which looks up its champion config using the slot
    /// number as a string key.
    /// </summary>
    public void Workship(int slot)
    {
        _slot = slot;
        RequestManager.inst.SendRequest("anniversary:worshipKing", Utils.Hash(
           "uid", PlayerData.inst.uid,
           "slot", slot
        ), OnWorkshipCallBack, true);
    }

    void OnWorkshipCallBack(bool success, object payload)
    {
        if (success)
        {
            var config = ConfigManager.inst.DB_AnniversaryChampionMain.GetData(_slot + string.Empty);
            string comment = I2.Loc.ScriptLocalization.Get("toast_1_year_tournament_praise_success", true);
            UIManager.inst.toast.Show(comment, null, 3f);

            // A worship during the tournament pays AnnvWorshipRewardId; once IsFinish is true it
            // pays WorshipRewardId.
            long rewardId = 0;
            if(!IsFinish())
            {
                rewardId = config.AnnvWorshipRewardId;
            }else
            {
                rewardId = config.WorshipRewardId;
            }

            var rewardInfo = ConfigManager.inst.DB_AnniversaryChampionRewards.GetItem(rewardId);
            //pop reward info
            if (rewardInfo != null)
            {
                // The animator queue is cleared first so that only this worship's items are
                // collected.
                RewardsCollectionAnimator.Instance.Clear();
                List<Reward.RewardsValuePair> rewardList = rewardInfo.Rewards.GetRewards();
                for (int i = 0; i < rewardList.Count; i++)
                {
                    long itemId = rewardList[i].internalID;
                    int itemCount = rewardList[i].value;
                    ItemStaticInfo itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(itemId);

                    ItemRewardInfo.Data data = new ItemRewardInfo.Data();
                    data.count = itemCount;
                    data.icon = itemStaticInfo.ImagePath;

                    RewardsCollectionAnimator.Instance.items.Add(data);
                }
                RewardsCollectionAnimator.Instance.CollectResource(false);
                RewardsCollectionAnimator.Instance.CollectItems(false);

            }

            // One red point is taken for the worship before the reply is parsed; Parse then
            // recounts all points if the reply carries "kings".
            RemovePoint();
            Parse(payload);
        }
        else
        {
            FireError();
        }
    }

    /// <summary>
    /// Sends nothing when the slot's current king differs from uid, so a stale view does not
    /// challenge a king who has been replaced.
    /// </summary>
    public void Challenge(int slot, long uid, Hashtable troops)
    {
        var slotData = GetSlotData(slot);
        if (slotData.Uid != uid)
            return;

        RequestManager.inst.SendRequest("anniversary:challengeKing", Utils.Hash(
              "uid", PlayerData.inst.uid,
              "slot", slot,
              "kuid", uid,
              "troops", troops
        ), OnChallengeCallBack, true);
    }

    void OnChallengeCallBack(bool success, object payload)
    {
        if (success)
        {
            Parse(payload);
        }
        else
        {
            FireError();
        }

        // Listeners hear the outcome on both success and failure, after the data update or the
        // error event.
        if (OnChallengeFinish != null)
            OnChallengeFinish(success);
    }

    /// <summary>
    /// The reply is parsed like a fetch, and a failure raises OnFetchDataError.
    /// </summary>
    public void SaveChallengeTroops(Hashtable troops)
    {
        RequestManager.inst.SendRequest("anniversary:saveKingsConflictTroops", Utils.Hash(
         "uid", PlayerData.inst.uid,
         "troops", troops
        ), OnSaveTroopsCallBack, true);
    }

    void OnSaveTroopsCallBack(bool success, object payload)
    {
        if (success)
        {
            Parse(payload);
        }
        else
        {
            FireError();
        }
    }

    #endregion

}
