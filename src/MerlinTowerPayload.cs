/*
 * Keeps the client-side state for a tower-and-mine-field game mode and syncs it with the server.
 * The lazily created MerlinTowerPayload singleton sends named requests through MessageHub or
 * RequestManager. In each success callback it replaces or patches the UserMerlinTowerData and
 * MerlinKingdomData it owns, and the push handlers wired in Initialize do the same for events the
 * server sends on its own. The plain data classes are filled by turning a response Hashtable into
 * JSON and deserialising it, so their field names must match the server's keys. Cooldown
 * properties compare stored server timestamps with NetServerTime.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Pathfinding.Serialization.JsonFx;
using DB;
using I2.Loc;
using UI;

/// <summary>
/// Per-player tower state, deserialised by JsonReader from the server's userData or user_data
/// object, so each public field name must match its key exactly. Apart from deserialisation,
/// lastFindTime is written in this file only when a findFreeMine request fails.
/// </summary>
public class UserMerlinTowerData
{
    public long magic;
    public long mineFieldJobId;
    public int mineId;
    public long mineJobId;
    public long towerId;
    public long maxCapacity;
    public long capacity;
    public long battleCdTime;
    public long canBattle;
    public int showRedPoint;
    public List<int> shopItems;
    public long cleared;
    public long version;
    /// <summary>
    /// 本地数据，快捷巡逻前需要cd
    /// </summary>
    public int lastFindTime;

    /// <summary>
    /// Looks up the config row for towerId on every read, so it follows towerId whenever userData
    /// is replaced; it may return null, which is why the callers below test for it.
    /// </summary>
    public MagicTowerMainInfo CurrentTowerMainInfo
    {
        get
        {
            return ConfigManager.inst.DB_MagicTowerMain.GetData(towerId);
        }
    }

    /// <summary>
    /// Seconds left before a quick search is allowed, computed as lastFindTime plus the configured
    /// cooldown minus server time. Example: lastFindTime 1000, cooldown 60, now 1030 gives 30.
    /// Unlike BattleCd it is not clamped, so it goes negative once the wait has passed, and it
    /// returns 0 when the config row is missing.
    /// </summary>
    public int QuickSearchCd
    {
        get
        {
            GameConfigInfo configInfo = ConfigManager.inst.DB_GameConfig.GetData("magic_tower_fast_occupy_CD");
            if (configInfo != null)
            {
                return lastFindTime + configInfo.ValueInt - NetServerTime.inst.ServerTimestamp;
            }
            return 0;
        }
    }

    /// <summary>
    /// IsInTower and IsInKingdom are exact complements, both decided only by whether mineFieldJobId
    /// is zero.
    /// </summary>
    public bool IsInTower
    {
        get
        {
            return mineFieldJobId == 0;
        }
    }

    public bool IsInKingdom
    {
        get
        {
            return mineFieldJobId != 0;
        }
    }

    /// <summary>
    /// True only when the current tower has a monster id configured and cleared is still 0; an
    /// unknown tower gives false.
    /// </summary>
    public bool HasMonster
    {
        get
        {
            MagicTowerMainInfo mainInfo = CurrentTowerMainInfo;
            if (mainInfo != null && mainInfo.TowerMonsterId != 0)
            {
                return cleared == 0;
            }
            return false;
        }
    }

    /// <summary>
    /// One-based page of the mine grid holding mineId, at 9 mines per page. Example: mineId 1 to 9
    /// gives page 1, and mineId 10 gives (9 / 9) + 1 = 2. Towers with novice protection always
    /// report page 1.
    /// </summary>
    public int CurrentPage
    {
        get
        {
            MagicTowerMainInfo mainInfo = CurrentTowerMainInfo;
            if (mainInfo != null && mainInfo.NoviceProtection > 0)
            {
                return 1;
            }

            int maxSingleLineGridNum = 9;
            // C# integer division truncates toward zero, so mineId 0 gives (-1 / 9) + 1 = 1 rather
            // than 0.
            return (mineId - 1) / maxSingleLineGridNum + 1;
        }
    }

    /// <summary>
    /// 战斗结束后休息cd（秒）
    /// </summary>
    public long BattleCd
    {
        get
        {
            // Clamped so that an expired rest time reads 0 and never a negative number.
            long cd = battleCdTime - NetServerTime.inst.ServerTimestamp;
            return Math.Max(0, cd);
        }
    }

    /// <summary>
    /// Works like BattleCd but counts down to canBattle instead; IsInCd below is true exactly when
    /// this value is above zero.
    /// </summary>
    public long LeftCdTime
    {
        get
        {
            long cd = canBattle - NetServerTime.inst.ServerTimestamp;
            return Math.Max(0, cd);
        }
    }

    public bool IsInCd
    {
        get { return canBattle > NetServerTime.inst.ServerTimestamp; }
    }
}

/// <summary>
/// The buyItem response, deserialised as one whole object by DecodeBoughtBenefitData.
/// </summary>
public class BoughtBenefitData
{
    public long magic;
    public long capacity;
    public List<int> shopItems;
}

/// <summary>
/// One entry of MerlinKingdomData.mine_list. Its snake_case names mirror the server keys, and
/// end_time is a server timestamp in seconds.
/// </summary>
public class MerlinMineData
{
    public long uid;
    public int world_id;
    public string name;
    public long alliance_id;
    public string alliance_name;
    public string tag;
    public string symbol_code;
    public int end_time;
    public Hashtable troops = new Hashtable();
    public string with_dragon;

    public bool IsGatherFinished
    {
        get
        {
            // Strict comparison, so at the exact end second the gathering still counts as
            // unfinished.
            return end_time < NetServerTime.inst.ServerTimestamp;
        }
    }
}

/// <summary>
/// One page of the mine field. Several responses replace it as a whole. OnAttacked and
/// OnJobFinished compare its page with incoming pushes to decide whether a push applies to the page
/// being held.
/// </summary>
public class MerlinKingdomData
{
    public int max_page;
    public int exit_time;
    public int page;
    public int show_index;
    public string with_dragon;
    public List<MerlinMineData> mine_list = new List<MerlinMineData>();

    public int LeftTime
    {
        get
        {
            // Seconds until exit_time, clamped at 0 by Mathf.Max.
            var left = exit_time - NetServerTime.inst.ServerTimestamp;
            return UnityEngine.Mathf.Max(0, left);
        }
    }
}

/// <summary>
/// Reuses the base rank parsing and maps the server's "crystal" key into number and "capacity" into
/// lostedNumber.
/// </summary>
public class MerlinTowerRankData : MerlinTrialsPayload.RankData
{
    public MerlinTowerRankData(Hashtable data) : base(data){}
    protected override void ParseOther(Hashtable data)
    {
        if (data != null)
        {
            DatabaseTools.UpdateData(data, "crystal", ref number);
            DatabaseTools.UpdateData(data, "capacity", ref lostedNumber);
        }
    }
}

/// <summary>
/// Singleton that owns the mode's state and every request to the server for it. Most success
/// handlers swap in a newly deserialised object instead of editing the old one, so a reference
/// taken earlier from UserData or KingdomData can go out of date.
/// </summary>
public class MerlinTowerPayload
{
    #region member

    #region const variable

    public const string MERLIN_TOWER_SHOP_ITEM = "item_magic_tower_coin_1";

    #endregion

    #region private variable

    /// <summary>
    /// Backing field for Instance; Dispose sets it back to null.
    /// </summary>
    private static MerlinTowerPayload instance;
    /// <summary>
    /// Created up front so that UserData is not null before the first getInfo response arrives.
    /// </summary>
    private UserMerlinTowerData userData = new UserMerlinTowerData();
    private bool isActivityOn;
    /// <summary>
    /// Written again on every TowerState read, so it holds the last computed state rather than
    /// state of its own.
    /// </summary>
    private MerlinTowerState towerState;
    private BoughtBenefitData boughtBenefit;
    private MerlinKingdomData kingdomData = new MerlinKingdomData();
    /// <summary>
    /// Holds the whole challengeTower response, and only when that response has a "detail" key;
    /// each new response first resets it to null.
    /// </summary>
    private Hashtable _battleResult;
    private Hashtable _pvpBattleResult;
    private List<MerlinTowerWarLogData> _datas = new List<MerlinTowerWarLogData>();
    private List<MerlinTowerWarLogRevengeData> _enemyDatas = new List<MerlinTowerWarLogRevengeData>();
    /// <summary>
    /// Caches the last value read from config. If the config row is never found it stays 0, so
    /// TowerState reports Opened at any stronghold level of 0 or above.
    /// </summary>
    private int openLevel;
    private bool isTroopCapacityFull = false;
    /// <summary>
    /// Set from getInfo's top_level and raised after a successful climbTower; it never goes down in
    /// this class.
    /// </summary>
    private long _maxHistoryLevel = 0;
    /// <summary>
    /// Invoked after the callback, and only when a buyItem request succeeds.
    /// </summary>
    public Action onBoughtCompleteResponse;
    /// <summary>
    /// 大本兑换的重置使用
    /// </summary>
    public bool Reset;
    /// <summary>
    /// 将要删除的id
    /// </summary>
    private List<long> _deleteList;
    /// <summary>
    /// Set by Revenge and read by OnComfirnHandler once the march dialog is confirmed; a second
    /// Revenge call before that confirmation overwrites it.
    /// </summary>
    private long _revengeUid;



    #endregion

    #region public variable

    /// <summary>
    /// Stays -1 until a successful enterMineField response, which copies in the openMineIndex
    /// passed to that request.
    /// </summary>
    public long RequestOpenMienIndex = -1;

    #endregion

    #endregion

    #region property

    /// <summary>
    /// Created on first access. After Dispose, the next access builds a fresh instance with default
    /// data.
    /// </summary>
    public static MerlinTowerPayload Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new MerlinTowerPayload();
            }
            return instance;
        }
    }

    public bool IsActivityOn
    {
        get
        {
            return isActivityOn;
        }
    }

    public MerlinTowerState TowerState
    {
        get
        {
            // Example: a stronghold level of 10 with an open level of 10 gives Opened, because the
            // comparison is >=.
            if (PlayerData.inst.CityData.mStronghold.mLevel >= OpenLevel)
            {
                towerState = MerlinTowerState.Opened;
            }
            else
            {
                towerState = MerlinTowerState.Unopened;
            }

            return towerState;
        }
    }

    public UserMerlinTowerData UserData
    {
        get
        {
            return userData;
        }
    }

    public BoughtBenefitData BoughtBenefit
    {
        get
        {
            return boughtBenefit;
        }
    }

    public MerlinKingdomData KingdomData
    {
        get
        {
            return kingdomData;
        }
    }

    public bool IsGatherWithDragon
    {
        get
        {
            // The flag is a string compared with "1"; any other value, including null, gives
            // false.
            return kingdomData != null && kingdomData.with_dragon == "1";
        }
    }

    public Hashtable BattleResult
    {
        get
        {
            return _battleResult;
        }
    }

    public Hashtable PvpBattleResult
    {
        get
        {
            return _pvpBattleResult;
        }
    }

    public List<MerlinTowerWarLogData> WarLogs
    {
        get
        {
            return _datas;
        }
    }

    public List<MerlinTowerWarLogRevengeData> RevengesData
    {
        get
        {
            return _enemyDatas;
        }
    }

    public int OpenLevel
    {
        get
        {
            // Reads config on every call. When the row is missing it falls back to the last value
            // it read.
            GameConfigInfo configInfo = ConfigManager.inst.DB_GameConfig.GetData("magic_tower_open_level");
            if (configInfo != null)
            {
                openLevel = configInfo.ValueInt;
            }

            return openLevel;
        }
    }

    public bool IsTroopCapacityFull
    {
        get
        {
            bool isFull = false;
            if (userData != null)
            {
                // Full only when capacity equals maxCapacity exactly, so a capacity above the
                // maximum reads as not full.
                isFull = userData.capacity == userData.maxCapacity;
            }
            else
            {
                isFull = true;
            }

            return isFull;
        }
    }

    public long MaxHistoryLevel
    {
        get { return _maxHistoryLevel; }
    }

    /// <summary>
    /// Returns true when no shop item of layer `level` has been bought yet and at least one item of
    /// that layer, other than a Capacity item, costs no more than the current magic. Example: layer
    /// items priced 50 and 80, magic 60 and nothing bought gives true; once either item is bought
    /// it gives false.
    /// </summary>
    public bool CanShowTipInCurrentLevel(int level)
    {
        bool isSomeBuy = false;
        bool isCurrentBuy = false;
        bool isCurrentCanBuy = false;
        List<int> tShopItems = UserData.shopItems;
        List<MagicTowerShopInfo> infos = ConfigManager.inst.DB_MagicTowerShop.GetWithLayer(level);
        for (int i = 0; i < infos.Count; i++)
        {
            if (tShopItems != null)
            {
                for (int j = 0; j < tShopItems.Count; j++)
                {
                    // An item counts as bought for this layer only when its id is in shopItems and
                    // its tower's configured level equals `level`. The break leaves only the inner
                    // loop, so the affordability check below still runs for every item.
                    if (infos[i].internalId == tShopItems[j])
                    {
                        MagicTowerMainInfo tMain = ConfigManager.inst.DB_MagicTowerMain.GetData(infos[i].MagicTowerMainId);
                        int layer = tMain.Level;
                        if (level == layer)
                        {
                            isCurrentBuy = true;
                            break;
                        }
                    }
                }
            }
            if (infos[i].type != MerlinTower.MBenefitType.Capacity && UserData.magic >= infos[i].price)
            {
                isCurrentCanBuy = true;
            }
        }
        isSomeBuy = !isCurrentBuy && isCurrentCanBuy;
        return isSomeBuy;
    }
    #endregion

    #region method

    /// <summary>
    /// Parses the getInfo payload. If "opened" is absent or null, isActivityOn keeps its earlier
    /// value. Otherwise the value is trimmed and lowercased, so "True " counts as on and anything
    /// other than "true" counts as off.
    /// </summary>
    private void DecodeUserInfo(object data)
    {
        if (data == null)
        {
            return;
        }

        Hashtable hashData = data as Hashtable;
        if (hashData.ContainsKey("opened"))
        {
            if (hashData["opened"] != null)
            {
                string openState = hashData["opened"].ToString();
                openState = openState.Trim();
                openState = openState.ToLower();
                if (openState == "true")
                {
                    isActivityOn = true;
                }
                else
                {
                    isActivityOn = false;
                }
            }
        }

        // Reset before the key is checked, so a payload without userData, or one that fails to
        // parse, leaves default values instead of the previous player state.
        userData = new UserMerlinTowerData();
        if (hashData.ContainsKey("userData"))
        {
            if (hashData["userData"] != null)
            {
                var json = Utils.Object2Json(hashData["userData"]);
                var tUserData = JsonReader.Deserialize<UserMerlinTowerData>(json);
                if (tUserData != null)
                {
                    userData = tUserData;
                }
            }
        }
    }

    /// <summary>
    /// Replaces boughtBenefit with the deserialised response; a null payload leaves the previous
    /// value in place.
    /// </summary>
    private void DecodeBoughtBenefitData(object data)
    {
        if (data == null)
        {
            return;
        }
        string json = Utils.Object2Json(data);
        boughtBenefit = JsonReader.Deserialize<BoughtBenefitData>(json);
    }

    /// <summary>
    /// On success, reads top_level into _maxHistoryLevel before decoding the user info, so the
    /// callback sees both. The callback runs only on success; a failed request never reaches it.
    /// </summary>
    public void SendGetUserInfoRequest(Action<bool, object> callback, bool blockScreen = true)
    {
        MessageHub.inst.GetPortByAction("magicTower:getInfo")
                .SendRequest(null, (ret, data) =>
                {
                    if (ret)
                    {
                        Hashtable hash = data as Hashtable;
                        if (hash != null)
                        {
                            DatabaseTools.UpdateData(hash, "top_level", ref _maxHistoryLevel);
                        }
                        DecodeUserInfo(data);
                    }
                    if (ret && callback != null)
                    {
                        callback(ret, data);
                    }
                }
            , blockScreen
        );
    }


    /// <summary>
    /// Registers the push handlers for combat failure, gather completion and mode end. Dispose must
    /// later remove the same delegates.
    /// </summary>
    public void Initialize()
    {
        var port = MessageHub.inst.GetPortByAction("magic_tower_combat_failure");
        port.AddEvent(OnAttacked);
        port = MessageHub.inst.GetPortByAction("magic_tower_gather_done");
        port.AddEvent(OnJobComplete);
        port = MessageHub.inst.GetPortByAction("magic_tower_over");
        port.AddEvent(OnMerlinTowerOver);
    }

    /// <summary>
    /// Removes the handlers added in Initialize and drops the singleton, so the next Instance
    /// access starts with empty state.
    /// </summary>
    public void Dispose()
    {
        var port = MessageHub.inst.GetPortByAction("magic_tower_combat_failure");
        port.RemoveEvent(OnAttacked);
        port = MessageHub.inst.GetPortByAction("magic_tower_gather_done");
        port.RemoveEvent(OnJobComplete);
        port = MessageHub.inst.GetPortByAction("magic_tower_over");
        port.RemoveEvent(OnMerlinTowerOver);

        instance = null;
    }

    /// <summary>
    /// Gather-done push; payloads that are not a Hashtable are ignored, and the rest go to
    /// OnJobFinished.
    /// </summary>
    protected void OnJobComplete(object data)
    {
        Hashtable hashData = data as Hashtable;
        if (hashData != null)
        {
            OnJobFinished(hashData);
        }
    }

    /// <summary>
    /// Mode-end push: both state objects go back to defaults, which makes IsInTower true and
    /// HasMonster false again.
    /// </summary>
    protected void OnMerlinTowerOver(object data)
    {
        userData = new UserMerlinTowerData();
        kingdomData = new MerlinKingdomData();
    }

    /// <summary>
    /// Combat-failure push. The player's user_data replaces userData. The whole push is then read
    /// as kingdom data, and it replaces the held page only when its page number matches. Example: a
    /// push for page 2 while page 1 is held changes only userData.
    /// </summary>
    protected void OnAttacked(object data)
    {
        Hashtable hashData = data as Hashtable;
        if (hashData == null)
        {
            return;
        }
        if (hashData.ContainsKey("user_data"))
        {
            var json = Utils.Object2Json(hashData["user_data"]);
            var tUserData = JsonReader.Deserialize<UserMerlinTowerData>(json);
            if (tUserData != null)
            {
                userData = tUserData;
            }
        }
        var rawJson = Utils.Object2Json(hashData);
        var pushedKingdomData = JsonReader.Deserialize<MerlinKingdomData>(rawJson);
        if (pushedKingdomData != null && pushedKingdomData.page == this.kingdomData.page)
        {
            kingdomData = pushedKingdomData;
        }
    }

    // 购买大本兑换的回调
    public void SendBuyBenefitRequest(Action<bool, object> callback, long shopId, bool blockScreen = true)
    {
        // On success the benefit data is decoded before the callback and onBoughtCompleteResponse
        // run, so both see the new boughtBenefit; on failure neither of them fires.
        Hashtable postData = new Hashtable();
        postData["shopId"] = shopId;

        MessageHub.inst.GetPortByAction("magicTower:buyItem")
                .SendRequest(postData, (ret, data) =>
                {
                    if (ret)
                    {
                        DecodeBoughtBenefitData(data);
                    }
                    if (ret)
                    {
                        if (callback != null)
                        {
                            callback(ret, data);
                        }
                        if (onBoughtCompleteResponse != null)
                        {
                            onBoughtCompleteResponse();
                        }
                    }
                }
                , blockScreen
        );
    }

    /// <summary>
    /// Sends the request with no body. _battleResult is reset at the start of every response, so a
    /// failed or detail-less response leaves it null.
    /// </summary>
    public void SendChallengeTowerRequest(long towerInternalId)
    {
        MessageHub.inst.GetPortByAction("magicTower:challengeTower")
                .SendRequest(null, (ret, data) =>
                {
                    _battleResult = null;
                    if (ret)
                    {
                        Hashtable alldata = data as Hashtable;
                        if (alldata != null)
                        {
                            //user数据需要刷新
                            if (alldata.ContainsKey("userData"))
                            {
                                Hashtable hash = alldata["userData"] as Hashtable;
                                if (hash != null)
                                {
                                    // Patches only these four fields in place. Fields such as
                                    // canBattle and battleCdTime keep their earlier values, unlike
                                    // the handlers that replace userData whole.
                                    DatabaseTools.UpdateData(hash, "towerId", ref userData.towerId);
                                    DatabaseTools.UpdateData(hash, "capacity", ref userData.capacity);

                                    DatabaseTools.UpdateData(hash, "magic", ref userData.magic);
                                    DatabaseTools.UpdateData(hash, "cleared", ref userData.cleared);

                                }
                            }

                            if (alldata.ContainsKey("detail"))
                            {
                                _battleResult = alldata;
                            }
                        }
                    }
                }
                , true
        );
    }

    #region battle report
    /// <summary>
    /// On success, both log lists are cleared and refilled only with entries whose Decode returns
    /// true. On failure the old lists stay. onFetchFinish runs in both cases.
    /// </summary>
    public void OnFetchBattleLogs(Action onFetchFinish)
    {
        Hashtable data = new Hashtable();
        data.Add("uid", PlayerData.inst.uid);

        RequestManager.inst.SendRequest("magicTower:getBattleLog", data, (ret, playload) =>
        {
            if (ret)
            {
                // Cleared before the payload is checked, so a success with a non-Hashtable payload
                // leaves both lists empty.
                _datas.Clear();
                _enemyDatas.Clear();   
                Hashtable logTable = playload as Hashtable;
                if (logTable != null)
                {
                    if (logTable.ContainsKey("logs") && logTable["logs"] != null)
                    {
                        ArrayList warData = logTable["logs"] as ArrayList;
                        if (warData != null)
                        {
                            for (int i = 0; i < warData.Count; i++)
                            {
                                Hashtable war = warData[i] as Hashtable;
                                MerlinTowerWarLogData warReport = new MerlinTowerWarLogData();
                                if (warReport.Decode(war))
                                {
                                    _datas.Add(warReport);
                                }
                            }
                        }
                    }

                    if (logTable.ContainsKey("revenge_list") && logTable["revenge_list"] != null)
                    {
                        ArrayList enemyData = logTable["revenge_list"] as ArrayList;
                        if (enemyData != null)
                        {
                            for (int i = 0; i < enemyData.Count; i++)
                            {
                                MerlinTowerWarLogRevengeData tData = new MerlinTowerWarLogRevengeData();
                                if (tData.Decode(enemyData[i]))
                                {
                                    _enemyDatas.Add(tData);
                                }
                            }
                        }
                    }
                }
            }

            if (onFetchFinish != null)
            {
                onFetchFinish();
            }
        }, true);
    }
    #endregion
    /// <summary>
    /// Posts towerId and replaces userData with the returned object. The history maximum then rises
    /// to the new tower's level if that is higher. Example: a maximum of 5 with a new tower level
    /// of 7 gives 7, while a level of 4 keeps 5.
    /// </summary>
    public void SendClaimbTowerRequest(long towerInternalId)
    {
        RequestManager.inst.SendRequest("magicTower:climbTower", Utils.Hash("towerId",towerInternalId), (result, data) =>
        {
            if (result)
            {
                Hashtable hash = data as Hashtable;
                if (hash != null)
                {
                    if (hash.ContainsKey("userData"))
                    {
                        var json = Utils.Object2Json(hash["userData"]);
                        var tUserData = JsonReader.Deserialize<UserMerlinTowerData>(json);
                        if (tUserData != null)
                        {
                            userData = tUserData;
                        }
                    }

                    if (userData.CurrentTowerMainInfo!=null)
                    {

                        _maxHistoryLevel = UnityEngine.Mathf.Max((int)_maxHistoryLevel, userData.CurrentTowerMainInfo.Level);
                    }
                }
            }
        }, true);
    }

    /// <summary>
    /// Only the page goes to the server. openMineIndex stays on the client and is handed to
    /// RequestOpenMienIndex after a successful response, which is how StrikeBack marks the mine to
    /// open.
    /// </summary>
    public void SendEnterMineFieldRequest(long pageIndex,long openMineIndex=-1)
    {
        Hashtable postData = null;
        postData = new Hashtable();
        postData["page"] = pageIndex;
       
        RequestManager.inst.SendRequest("magicTower:enterMineField", postData, (result, data) =>
        {
            if (result)
            {
                Hashtable hashData = data as Hashtable;
                if (hashData != null)
                {
                    var json = Utils.Object2Json(hashData);
                    var rData = JsonReader.Deserialize<MerlinKingdomData>(json);
                    if (rData != null)
                    {
                        kingdomData = rData;
                    }
                    else
                    {
                        // A payload that does not deserialise clears the held page instead of
                        // keeping the old one.
                        kingdomData = new MerlinKingdomData();
                    }
                }
                // Assigned on every success, even when the payload was not a Hashtable and
                // kingdomData was left as it was.
                RequestOpenMienIndex = openMineIndex;
            }
        }, true);
    }

    /// <summary>
    /// Posts troops, the dragon flag and the target slot. A parsed response replaces kingdomData;
    /// unlike enterMineField, a parse failure keeps the old page. user_data then replaces userData.
    /// </summary>
    public void SendGatherRequest(Hashtable troops, bool withDragon,int pageIndex, int index)
    {
        Hashtable postData = new Hashtable();
        postData["troops"] = troops;
        postData["with_dragon"] = withDragon;

        postData["page"] = pageIndex;
        postData["index"] = index;

        RequestManager.inst.SendRequest("magicTower:gather", postData, (result, data) =>
        {
            if (result)
            {
                Hashtable hash = data as Hashtable;
                if (hash != null)
                {
                    var json =Utils.Object2Json(hash);
                    var tkingdomData = JsonReader.Deserialize<MerlinKingdomData>(json);
                    if (tkingdomData != null)
                    {
                        kingdomData = tkingdomData;
                    }
                    if (hash.ContainsKey("user_data"))
                    {
                       var jsonUser =Utils.Object2Json(hash["user_data"]);
                        var tuserData = JsonReader.Deserialize<UserMerlinTowerData>(jsonUser);
                        if (tuserData!=null)
                        {
                            userData = tuserData;
                        }
                    }
                }
            }
        }, true);
    }

    public void SendPvPBattleRequest(Hashtable troops, bool withDragon, int pageIndex,int index,long targetUid)
    {
        Hashtable postData = new Hashtable();
        postData["troops"] = troops;
        postData["with_dragon"] = withDragon;

        postData["page"] = pageIndex;
        postData["index"] = index;
        postData["target_uid"] = targetUid;

        RequestManager.inst.SendRequest("magicTower:pvpBattle", postData, (result, data) =>
        {
            // Reset at the start of each response, so after a failed request PvpBattleResult reads
            // null.
            _pvpBattleResult = null;
            if (result)
            {
                Hashtable hashData = data as Hashtable;
                if (hashData != null)
                {
                    // The page is replaced only on a win, with the flag compared as a lowercase
                    // string "true"; on a loss the held page stays as it was.
                    if (hashData.ContainsKey("win") && hashData["win"].ToString().ToLower() == "true")
                    {
                        var json = Utils.Object2Json(hashData);
                        var tkingdomData = JsonReader.Deserialize<MerlinKingdomData>(json);
                        if (tkingdomData != null)
                        {
                            kingdomData = tkingdomData;
                        }
                    }

                    if (hashData.ContainsKey("user_data"))
                    {
                      var jsonUser =Utils.Object2Json(hashData["user_data"]);
                        var tuserData = JsonReader.Deserialize<UserMerlinTowerData>(jsonUser);
                        if (tuserData != null)
                        {
                            userData = tuserData;
                        }
                    }
                }

                // Stored on every success, even when the payload was not a Hashtable, in which
                // case the value is null.
                _pvpBattleResult = hashData;
            }
        }, true);
    }

    /// <summary>
    /// On success, applies the returned page, or clears it if parsing fails, and then the user
    /// data.
    /// </summary>
    public void SendFindFreeMineRequest(Hashtable troops,bool withDragon)
    {
        Hashtable postData = new Hashtable();
        postData["troops"] = troops;
        postData["with_dragon"] = withDragon;

        RequestManager.inst.SendRequest("magicTower:findFreeMine", postData, (result, data) =>
        {
            if (result)
            {
                Hashtable hashData = data as Hashtable;
                if (hashData != null)
                {
                    var json = Utils.Object2Json(hashData);
                    var tkingdomData = JsonReader.Deserialize<MerlinKingdomData>(json);
                    if (tkingdomData != null)
                    {
                        kingdomData = tkingdomData;
                    }
                    else
                    {
                        kingdomData = new MerlinKingdomData();
                    }
                }

                // This check sits outside the null test above, so it tests for a missing table
                // itself.
                if (hashData != null && hashData.ContainsKey("user_data"))
                {
                   var jsonUser =Utils.Object2Json(hashData["user_data"]);
                    var tuserData = JsonReader.Deserialize<UserMerlinTowerData>(jsonUser);
                    if (tuserData!=null)
                    {
                        userData = tuserData;
                    }
                }
            }
            else
            {
                // Stamps the failure time, which starts the QuickSearchCd countdown. Example: a
                // failure at 5000 with a 60-second cooldown gives 60 at 5000 and 0 at 5060.
                userData.lastFindTime = NetServerTime.inst.ServerTimestamp;
            }
        }, true);
    }


    /// <summary>
    /// On success, clears userData and raises Reset. Nothing in this class sets Reset back to
    /// false.
    /// </summary>
    public void SendResetRequest()
    {
        RequestManager.inst.SendRequest("magicTower:reset", null,(result, data) =>
        {
            if (result)
            {
                userData = new UserMerlinTowerData();
                Reset = true;
            }
        }, true);
    }


    /// <summary>
    /// Applies a gather-done payload: user_data replaces userData, and the kingdom page is replaced
    /// only when the pushed page matches the held one.
    /// </summary>
    public void OnJobFinished(Hashtable hashData)
    {
        if (hashData.ContainsKey("user_data"))
        {
            var json = Utils.Object2Json(hashData["user_data"]);
            var tUserData = JsonReader.Deserialize<UserMerlinTowerData>(json);
            if (tUserData != null)
            {
                userData = tUserData;
            }
        }
        
        // Both sides are compared as strings, so a numeric 3 and the string "3" match.
        if (hashData.ContainsKey("page") && hashData["page"].ToString() == kingdomData.page.ToString())
        {
            var json = Utils.Object2Json(hashData);
            var rData = JsonReader.Deserialize<MerlinKingdomData>(json);
            if (rData != null)
            {
                kingdomData = rData;
            }
        }
    }

    /// <summary>
    /// Stores the list and opens a confirm popup. Nothing is sent until the right button is
    /// pressed, and a null or empty list does nothing.
    /// </summary>
    public void OnDeleteEnemyFromList(List<long> list)
    {
        if (list != null && list.Count > 0)
        {
            _deleteList = list;
            DoubleButtonPopup.Parameter parm = new DoubleButtonPopup.Parameter();
            parm.description = ScriptLocalization.Get("tower_revenge_log_delete_description", true);
            parm.rightButtonClickEvent = () =>
            {
                OnComfirmDelete();
            };
            parm.title = Utils.XLAT("id_uppercase_confirm");
            UIManager.inst.OpenPopup("DoubleButtonPopup", parm);
        }
    }

    private void OnComfirmDelete()
    {
        if (_deleteList != null && _deleteList.Count > 0)
        {
            // The request carries the whole stored list under the "index" key. OnTriggerRefresh
            // fires only on success.
            RequestManager.inst.SendRequest("magicTower:deleteLogByIndex", Utils.Hash("index", _deleteList), (ret, data) =>
            {
                if (ret && OnTriggerRefresh != null)
                {
                    OnTriggerRefresh();
                }
            }, true);
            // Cleared as soon as the request is sent, not when the response arrives, so a second
            // confirm does nothing.
            _deleteList = null;
        }
    }

    /// <summary>
    /// Raised after a successful log deletion and after a successful revenge response.
    /// </summary>
    public event Action OnTriggerRefresh;

    /// <summary>
    /// When canBattle is strictly before server time, remembers the target and opens the march
    /// dialog with the troop count set to userData.capacity. Otherwise it offers the gold popup
    /// that clears the cooldown. At exact equality it takes the cooldown path, even though IsInCd
    /// is already false then.
    /// </summary>
    public void Revenge(long uid)
    {
        if (UserData.canBattle < NetServerTime.inst.ServerTimestamp)
        {
            _revengeUid = uid;
            MerlinTowerOreMarchAllocDlg.Parameter parameter = new MerlinTowerOreMarchAllocDlg.Parameter();
            parameter.marchType = MarchAllocDlg.MarchType.gatherAttack;
            parameter.desTroopCount = Instance.UserData.capacity;
            parameter.isRally = false;
            parameter.confirmCallback = OnComfirnHandler;

            UIManager.inst.OpenDlg("MerlinTower/MerlinTowerOreMarchAllocDlg", parameter, true, true, true);
        }
        else
        {
            ClearCDTime();
        }
    }
    /// <summary>
    /// Builds the gold popup from the remaining seconds and the configured seconds-per-gold value,
    /// which defaults to 1 when the row is missing. Confirming it calls ConfirmCallBack.
    /// </summary>
    public void ClearCDTime()
    {
        long unitPrice = 0;
        GameConfigInfo gameconfig = ConfigManager.inst.DB_GameConfig.GetData("alliance_donate_cd_second_per_gold");
        int cost = 1;
        if (gameconfig != null)
        {
            cost = gameconfig.ValueInt;
        }
        long lefttime = UserData.canBattle - NetServerTime.inst.ServerTimestamp;
        unitPrice = ItemBag.CalculateCost(lefttime, cost);
        GoldConsumePopup.Parameter data = new GoldConsumePopup.Parameter();
        data.confirmButtonClickEvent = ConfirmCallBack;
        data.closeButtonCallbackEvent = null;
        data.lefttime = lefttime;
        data.goldNum = unitPrice;
        data.unitprice = cost;
        data.description = ScriptLocalization.Get("tower_troops_resting_description", true);
        UIManager.inst.OpenPopup("GoldConsumePopup", data);
    }

    /// <summary>
    /// Posts the player uid. On success, both cooldown timestamps in userData are overwritten with
    /// the server's values.
    /// </summary>
    private void ConfirmCallBack()
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        RequestManager.inst.SendRequest("magicTower:clearCdTime", postData, (ret, result) =>
        {
            if (ret)
            {
                Hashtable hashdata = result as Hashtable;
                if (hashdata != null)
                {
                    long tData = 0;
                    DatabaseTools.UpdateData(hashdata, "battle_cd_time", ref tData);
                    userData.battleCdTime = tData;
                    // Reset to 0 between the two reads so that battle_cd_time cannot carry over
                    // into canBattle.
                    tData = 0;
                    DatabaseTools.UpdateData(hashdata, "can_battle", ref tData);
                    userData.canBattle = tData;
                }
            }
        }, true);
    }

    /// <summary>
    /// 反击选矿(进入矿山)
    /// </summary>
    public void StrikeBack(long pageIndex, long oreIndex)
    {
        // Only one mine job at a time: a live mineJobId shows a toast and stops before any request
        // is sent.
        if (userData.mineJobId > 0)
        {
            string str = Utils.XLAT("toast_mine_occupy_only_one");
            UIManager.inst.toast.Show(str, null, 3.0f, false);
            return;
        }
        SendEnterMineFieldRequest(pageIndex, oreIndex);
    }
    #endregion

    #region private method

    #region stike back
    /// <summary>
    /// Confirm callback of the march dialog opened by Revenge. It sends the chosen troops against
    /// _revengeUid, which Revenge stored before opening the dialog.
    /// </summary>
    private void OnComfirnHandler(Hashtable troops, bool withDragon)
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("troops", troops);
        postData.Add("with_dragon", withDragon);
        postData.Add("opp_uid", _revengeUid);
        RequestManager.inst.SendRequest("magicTower:revenge", postData, OnRevengeHandler, true);
    }


    /// <summary>
    /// Only a successful response is handled. On a loss it shows a toast with the configured rest
    /// time. In every success case it stores the result as the PvP result, replaces userData if
    /// user_data parses, and raises OnTriggerRefresh.
    /// </summary>
    private void OnRevengeHandler(bool success, object payload)
    {
        if (success)
        {
            Hashtable hashData = payload as Hashtable;
            if (hashData != null && hashData.ContainsKey("win") && hashData["win"].ToString().ToLower() == "false")
            {
                GameConfigInfo configInfo = ConfigManager.inst.DB_GameConfig.GetData("magic_tower_battle_cd");
                if (configInfo != null)
                {
                    Dictionary<string, string> tData = new Dictionary<string, string>();
                    tData.Add("0", Utils.FormatTime(configInfo.ValueInt, false, false, true));
                    string str = ScriptLocalization.GetWithPara("tower_revenge_defeat_subtitle", tData, true);
                    UIManager.inst.toast.Show(str, null, 3.0f, false);
                }
            }
            _pvpBattleResult = hashData;
            if (hashData != null && hashData.ContainsKey("user_data"))
            {
                var json =Utils.Object2Json(hashData["user_data"]);
                var data = JsonReader.Deserialize<UserMerlinTowerData>(json);
                if (data!=null)
                {
                    userData = data;
                }
            }
            if (OnTriggerRefresh != null)
            {
                OnTriggerRefresh();
            }
        }
    }
    #endregion
    #endregion
}
