/*
 * Acts as the shared front end for a staged alliance competition: preliminaries, quarter-finals,
 * semi-finals and finals. It keeps the activity data fresh by listening to three server pushes
 * plus a once-per-second tick, and reloads only while one of its dialogs is open. It sends
 * register, rank, phase, reward and search requests, and stores their results in per-phase caches
 * keyed by phase strings such as "quarter_finals". It also opens the matching dialogs and toasts.
 * Its helpers translate between RoundType, phase strings and activity State, and the cheer-up
 * checks gate actions by the current state. Initialize must run before any pushes or ticks are
 * handled, and Dispose removes the same four handlers.
 */
using UnityEngine;
using DB;
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using I2.Loc;

/// <summary>
/// A single shared object reached through Instance; its caches live as long as that object and are
/// only cleared entry by entry by the load methods below.
/// </summary>
public class PeakednessBattlePayload
{
    /// <summary>
    /// Number of ticks between refresh checks in OnSecondTick. It also serves as the fallback in
    /// GetCheerupAllianceLimitCount, so changing it changes that limit too.
    /// </summary>
    protected const int CheckInterval = 10;
    public const string ANN_ALLIANCE_WAR_FLAG_NAME = "icon_ann_alliance_wars";
    public const string CONQUEST_SHOP_GROUP_ID = "event_kingdom_conquest_shop";
    /// <summary>
    /// Created on first read of Instance and never set back to null in this class, so Dispose
    /// leaves the object and its caches in place.
    /// </summary>
    private static PeakednessBattlePayload instance;
    /// <summary>
    /// Incremented once per second tick and never reset; only its remainder modulo CheckInterval
    /// matters. A reload can therefore only happen on ticks 10, 20, 30 and so on, counted from the
    /// first tick, not from the push.
    /// </summary>
    protected int _checkCd = 0;
    /// <summary>
    /// Set by the register-end and battle-end pushes. It is cleared either when the reload fires or
    /// on any tick where none of the watched dialogs is open.
    /// </summary>
    protected bool _dataDirty = false;

    /// <summary>
    /// Open state seen on the previous tick; comparing it with the current state detects the tick
    /// where the activity closes.
    /// </summary>
    private bool _preFrameIsOpen = false;
    /// <summary>
    /// Paged kingdom ranking; LoadRankData with page 1 empties it before refilling.
    /// </summary>
    public PeakednessBattleRankData RankData = new PeakednessBattleRankData();
    /// <summary>
    /// Player's own score per phase string. Both LoadHistoryPahseInfo ("my_score") and
    /// LoadUserHistoryScoreRewardInfo ("score") overwrite it, so whichever response arrives last
    /// wins.
    /// </summary>
    public Dictionary<string, long> _historyScore = new Dictionary<string, long>();
    /// <summary>
    /// Alliance list per phase string. The list instance for a phase is created once and afterwards
    /// only cleared and refilled, so references handed out stay live.
    /// </summary>
    public Dictionary<string, List<AllianceGroupData>> _historyGroupData = new Dictionary<string, List<AllianceGroupData>>();
    /// <summary>
    /// Reward ids the player has received per phase; filled by LoadUserHistoryScoreRewardInfo and
    /// appended to by SendReceiveScoreRewardRequest.
    /// </summary>
    private Dictionary<string, List<string>> _historyUserReward = new Dictionary<string, List<string>>();
    /// <summary>
    /// Alliance reward item ids per phase; filled by LoadAlliannceHistoryScoreRewardInfo.
    /// </summary>
    private Dictionary<string, List<string>> _historyAllianceReward = new Dictionary<string, List<string>>();
    /// <summary>
    /// Parameter map reused by every GetCheerupSubDescription call and cleared at its start, so it
    /// only holds the values of the latest call.
    /// </summary>
    private Dictionary<string, string> _descKeyParam = new Dictionary<string, string>();
    public Action<PeakednessBattleGroupAllianceData> OnGroupAllianceDataPicked;
    public Action<int> OnCheerupSupportSuccess;

    /// <summary>
    /// Lazily constructs the object on first access; construction subscribes nothing, which is why
    /// Initialize is a separate step.
    /// </summary>
    public static PeakednessBattlePayload Instance
    {
        get
        {
            if (instance == null)
            {

                instance = new PeakednessBattlePayload();

            }
            return instance;
        }
    }

    /// <summary>
    /// Clears the dirty flag and attaches the push handlers and the tick handler. Each call adds
    /// subscriptions, so it pairs with one Dispose call, which removes the same handlers.
    /// </summary>
    public void Initialize()
    {
        _dataDirty = false;
        // A "no fight" push marks the activity data as force-closed instead of reloading it.
        MessageHub.inst.GetPortByAction("anniversary2_no_fight").AddEvent(OnAnnivesary2NoFight);
        // Register-end and battle-end pushes only mark data dirty; the reload itself is deferred
        // to OnSecondTick.
        MessageHub.inst.GetPortByAction("anniversary2_register_end").AddEvent(OnRegisterEnd);
        MessageHub.inst.GetPortByAction("anniversary2_battle_end").AddEvent(OnBattleEnd);
        // The per-second tick drives both the throttled reload and the detection of the activity
        // closing.
        Oscillator.Instance.secondEvent += OnSecondTick;
    }

    public void Dispose()
    {
        // Removes exactly the delegates added in Initialize; the method-group delegates compare
        // equal, so removal matches them.
        MessageHub.inst.GetPortByAction("anniversary2_no_fight").RemoveEvent(OnAnnivesary2NoFight);
        MessageHub.inst.GetPortByAction("anniversary2_register_end").RemoveEvent(OnRegisterEnd);
        MessageHub.inst.GetPortByAction("anniversary2_battle_end").RemoveEvent(OnBattleEnd);
        Oscillator.Instance.secondEvent -= OnSecondTick;
    }

    /// <summary>
    /// Read through to ActivityManager on every access rather than cached, so it always reflects
    /// the manager's current object. Members that use it without a null check assume the activity
    /// data exists.
    /// </summary>
    protected PeakednessBattleActivityData ActivtyData
    {
        get
        {
            return ActivityManager.Intance.PeakednessBattle;
        }
    }

    /// <summary>
    /// Runs once per second. Example: a battle-end push at tick 23 with the main dialog open sets
    /// the flag, and tick 30 (30 % 10 == 0) triggers one reload. If the dialog is closed at tick
    /// 25, that tick clears the flag and no reload happens.
    /// </summary>
    protected void OnSecondTick(int delta)
    {
        // The counter advances even when the activity is closed, keeping the ten-tick cadence
        // fixed rather than restarting each time the activity opens.
        _checkCd++;
        var data = ActivityManager.Intance.PeakednessBattle;
        if (data != null && data.IsOpend)
        {
            // Only these three dialogs count as showing activity data; this set is narrower than
            // the six dialogs CloseActivityDialogs checks.
            bool isOpen = UIManager.inst.IsDlgExist("PeakednessBattle/PeakednessBattleSignUpDlg") || UIManager.inst.IsDlgExist("PeakednessBattle/PeakednessMainDlg") || UIManager.inst.IsDlgExist("Activity/ActivityMainDlg");
            if (!isOpen)
            {
                // Dropping the flag while no watched dialog is open means a push received then
                // never causes a later reload, even if a dialog opens afterwards.
                _dataDirty = false;
            }
            // All three conditions must hold on the same tick, so a push followed by the dialog
            // closing before the next multiple of ten is discarded.
            if (_checkCd % CheckInterval == 0 && isOpen && _dataDirty)
            {
                // The flag is cleared before the request is sent, so a push arriving while the
                // request is in flight marks data dirty again for a later tick.
                _dataDirty = false;
                LoadInformation(null);
            }
        }

        // Unlike the block above, this runs even when no activity data exists, which counts as
        // closed; it fires once on the tick where the activity goes
        // from open to closed, closing its dialogs and refreshing the activity list.
        if (_preFrameIsOpen && (data == null || !data.IsOpend))
        {
            CloseActivityDialogs();
            ActivityManager.Intance.RefreshActivty();
        }
        // Recorded after the edge check so the close handling fires on only one tick per
        // open-to-closed transition.
        _preFrameIsOpen = data != null && data.IsOpend;

    }

    /// <summary>
    /// If any of the six activity dialogs exists, closes all popups and then calls CloseDlg once.
    /// With several of these dialogs stacked, one call is made, not one per dialog.
    /// </summary>
    public void CloseActivityDialogs()
    {
        if (UIManager.inst.IsDlgExist("PeakednessBattle/PeakednessBattleSignUpDlg")
            || UIManager.inst.IsDlgExist("PeakednessBattle/PeakednessMainDlg")
            || UIManager.inst.IsDlgExist("PeakednessBattle/PeakednessBattleCheerupDlg")
            || UIManager.inst.IsDlgExist("PeakednessBattle/PeakednessBattleFinalsResultDlg")
            || UIManager.inst.IsDlgExist("PeakednessBattle/PeakednessBattleGroupResultDlg")
            || UIManager.inst.IsDlgExist("PeakednessBattle/PeakednessBattleKingdomRankDlg"))
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
        }
    }

    /// <summary>
    /// Reaches the activity data through ActivityManager without a null check; the flag is read
    /// elsewhere.
    /// </summary>
    protected void OnAnnivesary2NoFight(object data)
    {
        ActivityManager.Intance.PeakednessBattle.ForceClosed = true;
    }

    /// <summary>
    /// Only marks data dirty; the reload waits for the next tick that is a multiple of
    /// CheckInterval while a watched dialog is open.
    /// </summary>
    protected void OnRegisterEnd(object data)
    {
        _dataDirty = true;
    }

    protected void OnBattleEnd(object data)
    {
        _dataDirty = true;
    }

    /// <summary>
    /// True as soon as one round qualifies. A round qualifies when it has data, is Valid, has
    /// BattleCompleted set, has no stored "seen" flag (value 1), and the player has a support count
    /// above zero in it. Example: if QuarterFinals is completed with two supports and its flag is
    /// 0, the tip shows until ClearSupportTip marks it.
    /// </summary>
    public bool NeedSupportTip
    {
        get
        {
            RoundType[] roundTypeArray = ActivtyData.AllRoundType;
            for (int i = 0; i < roundTypeArray.Length; i++)
            {

                RoundData data = ActivtyData.GetRoundData(roundTypeArray[i]);
                if (data != null && data.Valid && data.BattleCompleted)
                {
                    // GetIntByUid defaults to 0, so a round whose flag was never written counts as
                    // not yet seen.
                    bool value = PlayerPrefsEx.GetIntByUid(GetRoundTypeSupportTipKey(roundTypeArray[i]), 0) == 1;
                    if (!value && ActivtyData.GetSupportCount(data.RoundType) > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Sets the seen flag for every round in AllRoundType up to and including roundType, in array
    /// order. Example: for an array [A, B, C] and roundType B, flags A and B become 1 and C is left
    /// as is. If roundType is not in the array, every round is marked.
    /// </summary>
    public void ClearSupportTip(RoundType roundType)
    {
        RoundType[] roundTypeArray = ActivtyData.AllRoundType;
        for (int i = 0; i < roundTypeArray.Length; i++)
        {
            PlayerPrefsEx.SetIntByUid(GetRoundTypeSupportTipKey(roundTypeArray[i]), 1);
            if (roundTypeArray[i] == roundType)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Sets every round's flag back to 0, making NeedSupportTip depend only on round completion and
    /// support counts again.
    /// </summary>
    public void ResetSupportTip()
    {
        RoundType[] roundTypeArray = ActivtyData.AllRoundType;
        for (int i = 0; i < roundTypeArray.Length; i++)
        {
            PlayerPrefsEx.SetIntByUid(GetRoundTypeSupportTipKey(roundTypeArray[i]), 0);
        }
    }

    /// <summary>
    /// Builds the per-user prefs key from a fixed prefix, the activity StartTime and the round enum
    /// name. Example: StartTime 12345 and QuarterFinals give
    /// "PeakednessBattleSupport12345QuarterFinals". A new activity with a different StartTime
    /// therefore starts with no flags set.
    /// </summary>
    protected string GetRoundTypeSupportTipKey(RoundType roundType)
    {
        var startTime = ActivtyData.StartTime;
        return string.Format("{0}{1}{2}", "PeakednessBattleSupport", startTime.ToString(), roundType);
    }

    /// <summary>
    /// Opens the shared plot instruction popup with a localized title and description and a fixed
    /// banner texture.
    /// </summary>
    public void ShowPlogIntroductionPopup()
    {
        GeneralPlotInstructionPopup.Parameter parameter = new GeneralPlotInstructionPopup.Parameter();
        parameter.tile = Utils.XLAT("event_kingdom_conquest_title");
		parameter.description = Utils.XLAT("event_kingdom_conquest_arthur_soul_description");
        parameter.bgPath = "Texture/GUI_Textures/ann_alliancewar_plot_banner";
        UIManager.inst.OpenPopup("General/GeneralPlotInstructionPopup", parameter);
    }

    /// <summary>
    /// Fetches the whole activity state and decodes it into the ActivityManager's activity data.
    /// The callback runs only when the request succeeds and the response is a Hashtable; on failure
    /// it is never called, so callers must not wait on it.
    /// </summary>
    public void LoadInformation(Action callback)
    {
        RequestManager.inst.SendLoader("anniversary2:getInfo", null, delegate (bool result, object data)
        {
            if (result)
            {
                var response = data as Hashtable;
                if (response != null)
                {
                    ActivityManager.Intance.PeakednessBattle.Decode(response);
                    if (callback != null)
                    {
                        callback();
                    }
                }
            }
        }, true, false);
    }

    /// <summary>
    /// On success, marks the player as signed up before reading the body, then copies the kingdom
    /// count and sign-up cooldown from the body when it is a Hashtable. The callback always
    /// receives the raw result flag, including on failure.
    /// </summary>
    public void SendSignUpRequest(Action<bool> callback)
    {
        RequestManager.inst.SendRequest("anniversary2:register", null, delegate (bool result, object data)
        {
            if (result)
            {
                // Set even when the body is not a Hashtable, so the signed-up state depends only
                // on the result flag.
                ActivtyData.SignUpInformation.AlreadySignUp = true;
                Hashtable body = data as Hashtable;
                if (body != null)
                {
                    DatabaseTools.UpdateData(body, "world_num", ref ActivtyData.SignUpInformation.KingdomCount);
                    DatabaseTools.UpdateData(body, "register_cd_time", ref ActivtyData.SignUpInformation.SignUpCdTime);
                }
            }
            if (callback != null)
            {
                callback(result);
            }
        }, true);
    }

    /// <summary>
    /// Mirror of SendSignUpRequest: on success it clears AlreadySignUp and refreshes the same two
    /// fields, and the callback always gets the result.
    /// </summary>
    public void SendCancelSignUpRequest(Action<bool> callback)
    {
        RequestManager.inst.SendRequest("anniversary2:unregister", null, delegate (bool result, object data)
        {
            if (result)
            {

                ActivtyData.SignUpInformation.AlreadySignUp = false;
                Hashtable body = data as Hashtable;
                if (body != null)
                {
                    DatabaseTools.UpdateData(body, "world_num", ref ActivtyData.SignUpInformation.KingdomCount);
                    DatabaseTools.UpdateData(body, "register_cd_time", ref ActivtyData.SignUpInformation.SignUpCdTime);
                }
            }
            if (callback != null)
            {
                callback(result);
            }
        }, true);
    }

    /// <summary>
    /// Page 1 means a fresh list: CurrentPage and AllKingdomData are reset before the request is
    /// sent, so the list is empty while that request is in flight. Other pages leave existing data
    /// and let Decode merge the given page. The callback fires on success and on failure.
    /// </summary>
    public void LoadRankData(int pageIndex = 1, Action<bool> callback = null)
    {
        if (pageIndex == 1)
        {
            this.RankData.CurrentPage = 0;
            this.RankData.AllKingdomData.Clear();
        }
        Hashtable hashtable = new Hashtable();
        hashtable.Add("page", pageIndex);
        RequestManager.inst.SendLoader("anniversary2:getKingdomRanks", hashtable, delegate (bool success, object data)
        {
            if (success)
            {
                this.RankData.Decode(data, pageIndex);
            }
            if (callback != null)
            {
                callback(success);
            }
        }, true, false);
    }

    /// <summary>
    /// Creates an empty list the first time a phase is asked for and then always returns that same
    /// instance. Callers holding it see later loads clear and refill it.
    /// </summary>
    public List<AllianceGroupData> GetHistoryGroupData(string phase)
    {
        if (!_historyGroupData.ContainsKey(phase))
        {
            _historyGroupData.Add(phase, new List<AllianceGroupData>());
        }
        return _historyGroupData[phase];
    }


    /// <summary>
    /// Returns the stored score for the phase, or 0 when no load has stored one, so "no data" and
    /// "score 0" look the same.
    /// </summary>
    public long GetHistoryScore(string phase)
    {
        long score = 0;

        if (_historyScore.TryGetValue(phase, out score))
        {
            return score;
        }

        return 0;
    }

    /// <summary>
    /// Loads one group's alliances for a phase into the shared list for that phase and updates the
    /// player's score for the phase. The list is cleared before checking the result, so a failed
    /// request leaves it empty rather than stale. The callback always gets the result flag.
    /// </summary>
    public void LoadHistoryPahseInfo(string phase, long groupId, Action<bool> callback)
    {
        Hashtable postData = new Hashtable();
        postData.Add("phase", phase);
        postData.Add("group_id", groupId);

        MessageHub.inst.GetPortByAction("anniversary2:getPhaseInfo").SendLoader(postData, (bool ret, object data) =>
        {
            // Fetched inside the callback, so the same list instance earlier handed out by
            // GetHistoryGroupData is cleared and refilled in place.
            var historyGroupData = GetHistoryGroupData(phase);
            historyGroupData.Clear();

            if (ret)
            {
                Hashtable hashTable = data as Hashtable;
                if (hashTable != null)
                {
                    if (hashTable.ContainsKey("alliances"))
                    {
                        ArrayList list = hashTable["alliances"] as ArrayList;

                        for (int i = 0; i < list.Count; ++i)
                        {
                            var h = list[i] as Hashtable;
                            if (h != null)
                            {
                                var groupData = new AllianceGroupData();

                                DatabaseTools.UpdateData(h, "alliance_id", ref groupData.alliance_id);
                                // world_id and symbol_code are read into a long and then narrowed
                                // to int, because the target fields are int.
                                long worldId = 0;
                                DatabaseTools.UpdateData(h, "world_id", ref worldId);
                                groupData.world_id = (int)worldId;
                                DatabaseTools.UpdateData(h, "score", ref groupData.score);
                                DatabaseTools.UpdateData(h, "ore", ref groupData.ore);
                                long symbolCode = 0;
                                DatabaseTools.UpdateData(h, "symbol_code", ref symbolCode);
                                groupData.symbol_code = (int)symbolCode;
                                DatabaseTools.UpdateData(h, "alliance_name", ref groupData.name);
                                DatabaseTools.UpdateData(h, "alliance_tag", ref groupData.acronym);
                                DatabaseTools.UpdateData(h, "rank", ref groupData.rank);

                                historyGroupData.Add(groupData);
                            }
                        }
                    }
                    // The old score is removed first because Dictionary.Add throws on an existing
                    // key. If the response then has no "my_score", the phase is left with no entry
                    // and GetHistoryScore returns 0.
                    if (_historyScore.ContainsKey(phase))
                    {
                        _historyScore.Remove(phase);
                    }

                    if (hashTable.ContainsKey("my_score"))
                    {
                        long score = 0;
                        DatabaseTools.UpdateData(hashTable, "my_score", ref score);
                        _historyScore.Add(phase, score);
                    }
                }
            }

            // Sorts ascending by rank; for example, ranks 3, 1, 2 become 1, 2, 3. This also runs
            // after a failure, on the empty list.
            historyGroupData.Sort((a, b) =>
            {
                return a.rank.CompareTo(b.rank);
            });

            if (callback != null)
            {
                callback(ret);
            }
        }, true, false);
    }

    /// <summary>
    /// Same lazy creation as GetHistoryGroupData: one list per phase, created empty and reused
    /// thereafter.
    /// </summary>
    public List<string> GetHistoryUserReward(string phase)
    {
        if (!_historyUserReward.ContainsKey(phase))
        {
            _historyUserReward.Add(phase, new List<string>());
        }
        return _historyUserReward[phase];
    }


    /// <summary>
    /// One list per phase for alliance rewards, created on first request and reused so references
    /// stay valid across reloads.
    /// </summary>
    public List<string> GetHistoryAllianceReward(string phase)
    {
        if (!_historyAllianceReward.ContainsKey(phase))
        {
            _historyAllianceReward.Add(phase, new List<string>());
        }
        return _historyAllianceReward[phase];
    }

    /// <summary>
    /// On success with a Hashtable body, replaces the phase's alliance reward list with the item_id
    /// of each reward_list entry whose uid is non-zero. If the body is not a Hashtable, the method
    /// returns before the callback, so the callback is not invoked in that case.
    /// </summary>
    public void LoadAlliannceHistoryScoreRewardInfo(string phase, long groupId, Action<bool> callback = null)
    {

        Hashtable postData = new Hashtable();
        postData.Add("phase", phase);
        postData.Add("group_id", groupId);
        MessageHub.inst.GetPortByAction("anniversary2:getPhaseAllianceRewardInfo").SendLoader(postData, (bool ret, object data) =>
        {

            if (ret)
            {
                Hashtable body = data as Hashtable;
                if (body == null)
                {
                    return;
                }
                var reward = GetHistoryAllianceReward(phase);

                // Cleared only once the body is known to be a Hashtable, so a failed request keeps
                // the previous list.
                reward.Clear();
                if (body.ContainsKey("reward_list") && body["reward_list"] != null)
                {
                    var rewardList = body["reward_list"] as ArrayList;
                    if (rewardList != null)
                    {
                        foreach (var rewardId in rewardList)
                        {
                            Hashtable item = rewardId as Hashtable;

                            var id = string.Empty;

                            long uid = 0;
                            DatabaseTools.UpdateData(item, "item_id", ref id);
                            DatabaseTools.UpdateData(item, "uid", ref uid);
                            // Example: entries {item_id:"a", uid:5} and {item_id:"b", uid:0} leave
                            // the list as ["a"].
                            if (uid != 0)
                            {
                                reward.Add(id);
                            }
                        }
                    }
                }
            }
            if (callback != null)
            {
                callback(ret);
            }
        }, true, false);
    }

    /// <summary>
    /// On success, stores the player's phase score and replaces the received-reward list with the
    /// "received" entries converted to strings. As in the alliance variant, a body that is not a
    /// Hashtable returns early without calling the callback.
    /// </summary>
    public void LoadUserHistoryScoreRewardInfo(string phase, long groupId, Action<bool> callback = null)
    {

        Hashtable postData = new Hashtable();
        postData.Add("phase", phase);
        postData.Add("group_id", groupId);
        MessageHub.inst.GetPortByAction("anniversary2:getPhaseUserRewardInfo").SendLoader(postData, (bool ret, object data) =>
        {
            if (ret)
            {
                Hashtable body = data as Hashtable;
                if (body == null)
                {
                    return;
                }
                if (body.ContainsKey("score") && body["score"] != null)
                {
                    // The old entry is removed only when the response carries a score, so a
                    // response without "score" keeps the previous value.
                    if (_historyScore.ContainsKey(phase))
                    {
                        _historyScore.Remove(phase);
                    }
                    long score = 0;
                    // The value is parsed from its string form. For example, "1500" becomes 1500,
                    // while a value that does not parse leaves 0, and that 0 is still stored.
                    long.TryParse(body["score"].ToString(), out score);

                    _historyScore.Add(phase, score);
                }

                var receivedList = GetHistoryUserReward(phase);

                // Cleared only after a successful Hashtable response, so failures keep the last
                // known received list.
                receivedList.Clear();
                if (body.ContainsKey("received") && body["received"] != null)
                {
                    var rewardList = body["received"] as ArrayList;
                    if (rewardList != null)
                    {
                        foreach (var rewardId in rewardList)
                        {
                            receivedList.Add(rewardId.ToString());
                        }
                    }
                }
            }
            if (callback != null)
            {
                callback(ret);
            }
        }, true, false);
    }

    /// <summary>
    /// Claims one score reward for a phase. On success it appends the reward id to the phase's
    /// received list, which is what marks the reward as claimed locally. The callback always gets
    /// the result flag.
    /// </summary>
    public void SendReceiveScoreRewardRequest(string phase, AllianceWarScoreRewardInfo rewardInfo, Action<bool> callback)
    {
        Hashtable postData = new Hashtable();
        postData.Add("phase", phase);
        postData.Add("reward_id", rewardInfo.ID);
        // The list reference is taken before sending. Because lists are only cleared and refilled,
        // never replaced, the append still lands in the list that readers see.
        var allReward = GetHistoryUserReward(phase);
        MessageHub.inst.GetPortByAction("anniversary2:receivePhaseScoreReward").SendRequest(postData, (bool ret, object data) =>
        {
            if (ret)
            {
                allReward.Add(rewardInfo.ID);
            }
            if (callback != null)
            {
                callback(ret);
            }
        }, true);
    }

    /// <summary>
    /// Converts a round to the phase string the server expects. A value outside the four rounds
    /// yields an empty string, which is then sent as the phase.
    /// </summary>
    public string GetPhaseByRoundType(RoundType roundType)
    {
        switch (roundType)
        {
            case RoundType.Preliminaries:
                return "preliminaries";
            case RoundType.QuarterFinals:
                return "quarter_finals";
            case RoundType.SemiFinals:
                return "semi_finals";
            case RoundType.Finals:
                return "finals";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Inverse of GetPhaseByRoundType, except that any unrecognized string, including the empty
    /// string, maps to Finals.
    /// </summary>
    public RoundType GetRoundTypeByPhase(string phase)
    {
        switch (phase)
        {
            case "preliminaries":
                return RoundType.Preliminaries;
            case "quarter_finals":
                return RoundType.QuarterFinals;
            case "semi_finals":
                return RoundType.SemiFinals;
            case "finals":
                return RoundType.Finals;
            default:
                return RoundType.Finals;
        }
    }

    /// <summary>
    /// Maps each round's Match, Prepare, Battle and Reward states to that round. FinalsReward,
    /// Finished, Register and any other state fall to the default and also report Finals.
    /// </summary>
    public RoundType GetRoundTypeByState(PeakednessBattleActivityData.State state)
    {
        switch (state)
        {
            case PeakednessBattleActivityData.State.PreliminariesMatch:
            case PeakednessBattleActivityData.State.PreliminariesPrepare:
            case PeakednessBattleActivityData.State.PreliminariesBattle:
            case PeakednessBattleActivityData.State.PreliminariesReward:
                return RoundType.Preliminaries;
            case PeakednessBattleActivityData.State.QuarterFinalsMatch:
            case PeakednessBattleActivityData.State.QuarterFinalsPrepare:
            case PeakednessBattleActivityData.State.QuarterFinalsBattle:
            case PeakednessBattleActivityData.State.QuarterFinalsReward:
                return RoundType.QuarterFinals;
            case PeakednessBattleActivityData.State.SemiFinalsMatch:
            case PeakednessBattleActivityData.State.SemiFinalsPrepare:
            case PeakednessBattleActivityData.State.SemiFinalsBattle:
            case PeakednessBattleActivityData.State.SemiFinalsReward:
                return RoundType.SemiFinals;
            case PeakednessBattleActivityData.State.FinalsMatch:
            case PeakednessBattleActivityData.State.FinalsPrepare:
            case PeakednessBattleActivityData.State.FinalsBattle:
                return RoundType.Finals;
            default:
                return RoundType.Finals;
        }
    }

    /// <summary>
    /// Requests the situation of the group containing the picked alliance and passes the callback
    /// the decoded group plus the matching alliance from that fresh data. On failure the callback
    /// gets a null group and the alliance object it was given.
    /// </summary>
    public void RequestBattleSituationData(RoundType roundType, PeakednessBattleGroupAllianceData pickedGroupAllianeData, Action<PeakednessBattleGroupData, PeakednessBattleGroupAllianceData> callback)
    {
        var phase = GetPhaseByRoundType(roundType);
        Hashtable postData = new Hashtable();
        postData.Add("phase", phase);
        // A positive currentGroup wins; otherwise the group id recorded for this phase is used.
        // For example, currentGroup 0 makes the request use GetGroupIdByPhase("semi_finals") for
        // the semi-finals.
        postData.Add("group_id", pickedGroupAllianeData.currentGroup > 0 ? pickedGroupAllianeData.currentGroup : pickedGroupAllianeData.GetGroupIdByPhase(phase));
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("info_alliance_id", pickedGroupAllianeData.allianceId);
        MessageHub.inst.GetPortByAction("anniversary2:getPhaseInfo").SendRequest(postData, (bool ret, object data) =>
        {
            PeakednessBattleGroupData info = null;
            if (ret)
            {
                info = new PeakednessBattleGroupData(data);
                // The caller's object is replaced by the entry found in the new data by world id
                // and alliance id, so the dialog works with server-fresh values.
                pickedGroupAllianeData = info.FindGroupAllianceData(pickedGroupAllianeData.worldId, pickedGroupAllianeData.allianceId);
            }
            if (callback != null)
            {
                callback(info, pickedGroupAllianeData);
            }
        }, true);
    }

    /// <summary>
    /// The leaderboard opens only once a Finals round exists and its match time has been reached.
    /// For example, a MatchTime of 500 with a server time of 400 shows the "qualifying ongoing"
    /// toast instead.
    /// </summary>
    public void ShowLeaderboard()
    {
        var roundData = ActivityManager.Intance.PeakednessBattle.GetRoundData(RoundType.Finals);
        if (roundData == null || roundData.MatchTime > NetServerTime.inst.ServerTimestamp)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_qualifying_ongoing"), null, 3f, false);
        }
        else
        {
            UIManager.inst.OpenDlg("PeakednessBattle/AllianceWarPersonalRankLeaderDialog", null, true, true);
        }
    }

    /// <summary>
    /// Fetches the group situation first and opens the dialog only when the callback returns
    /// alliance data. The phase string passed to the dialog is recomputed from roundType.
    /// </summary>
    public void ShowBattleSituation(RoundType roundType, PeakednessBattleGroupAllianceData pickedGroupAllianeData)
    {
        RequestBattleSituationData(roundType, pickedGroupAllianeData, (PeakednessBattleGroupData groupData, PeakednessBattleGroupAllianceData groupAllianceData) =>
        {
            if (groupAllianceData != null)
            {
                UIManager.inst.OpenDlg("PeakednessBattle/PeakednessBattleSituationDlg", new PeakednessBattleSituationDlg.Parameter()
                {
                    groupData = groupData,
                    pickedAllianceData = groupAllianceData,
                    phase = GetPhaseByRoundType(roundType)
                }, true, true);
            }
        });
    }

    /// <summary>
    /// Loads one group's phase result and picks a dialog. If the group has no alliances yet, it
    /// shows a "matching not over" toast naming the round. Finals combined with the default
    /// BATTLE_GROUP_RESULT opens the finals result dialog, and every other combination opens the
    /// generic group result dialog. A failed request shows nothing.
    /// </summary>
    public void ShowGroupBattleResult(RoundType roundType, PeakednessBattleGroupResultDlg.GroupType groupType = PeakednessBattleGroupResultDlg.GroupType.BATTLE_GROUP_RESULT, long groupId = 1)
    {
        Hashtable postData = new Hashtable();
        postData.Add("phase", GetPhaseByRoundType(roundType));
        postData.Add("group_id", groupId);
        postData.Add("uid", PlayerData.inst.uid);
        MessageHub.inst.GetPortByAction("anniversary2:getPhaseInfo").SendRequest(postData, (bool ret, object data) =>
        {
            if (ret)
            {
                var info = new PeakednessBattleGroupData(data);
                // An empty alliance list means matching for this round has not produced groups, so
                // no dialog is opened.
                if (info.allianceDataList == null || info.allianceDataList.Count <= 0)
                {
                    var dictionary = new Dictionary<string, string>();
                    dictionary.Add("0", GetRoundName(roundType));

                    UIManager.inst.toast.Show(ScriptLocalization.GetWithPara("toast_kingdom_conquest_matching_not_over", dictionary, true));
                    return;
                }
                if (roundType == RoundType.Finals && groupType == PeakednessBattleGroupResultDlg.GroupType.BATTLE_GROUP_RESULT)
                {
                    UIManager.inst.OpenDlg("PeakednessBattle/PeakednessBattleFinalsResultDlg", new PeakednessBattleFinalsResultDlg.Parameter()
                    {
                        groupData = info
                    }, true, true);
                }
                else
                {
                    UIManager.inst.OpenDlg("PeakednessBattle/PeakednessBattleGroupResultDlg", new PeakednessBattleGroupResultDlg.Parameter()
                    {
                        groupData = info,
                        groupType = groupType,
                        roundType = roundType,
                        groupId = groupId
                    }, true, true);
                }
            }
        }, true);
    }

    /// <summary>
    /// Always requests group 1 of the round's phase and opens the group result dialog in PICK_GROUP
    /// mode. pickedIndex (default -1) is passed through as replaceIndex, and type as the pick type.
    /// </summary>
    public void ShowCheerupPickUI(RoundType roundType, int pickedIndex = -1, int type = 0)
    {
        Hashtable postData = new Hashtable();
        postData.Add("phase", GetPhaseByRoundType(roundType));
        postData.Add("group_id", 1);
        postData.Add("uid", PlayerData.inst.uid);
        MessageHub.inst.GetPortByAction("anniversary2:getPhaseInfo").SendRequest(postData, (bool ret, object data) =>
        {
            if (ret)
            {
                var info = new PeakednessBattleGroupData(data);
                if (info.allianceDataList == null || info.allianceDataList.Count <= 0)
                {
                    var dictionary = new Dictionary<string, string>();
                    dictionary.Add("0", GetRoundName(roundType));

                    UIManager.inst.toast.Show(ScriptLocalization.GetWithPara("toast_kingdom_conquest_matching_not_over", dictionary, true));
                    return;
                }
                UIManager.inst.OpenDlg("PeakednessBattle/PeakednessBattleGroupResultDlg", new PeakednessBattleGroupResultDlg.Parameter()
                {
                    groupData = info,
                    groupType = PeakednessBattleGroupResultDlg.GroupType.PICK_GROUP,
                    roundType = roundType,
                    replaceIndex = pickedIndex,
                    pickType = type
                }, true, true);
            }
        }, true);
    }

    public void ShowCheerupResult()
    {
        UIManager.inst.OpenDlg("PeakednessBattle/PeakednessBattleCheerupDlg", null, true, true);
    }

    /// <summary>
    /// Splits rounds into the two cheer-up brackets used by every "type" parameter in this class: 0
    /// for Preliminaries and QuarterFinals, 1 for SemiFinals and Finals. Any other round value,
    /// such as None, also gives 0.
    /// </summary>
    public int GetCheerupTypeByRoundType(RoundType roundType)
    {
        if (roundType == RoundType.SemiFinals || roundType == RoundType.Finals)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// The cheer-up currency is whatever cost item the shop group CONQUEST_SHOP_GROUP_ID uses. It
    /// is looked up again on every access, and the three properties below each call it.
    /// </summary>
    public string ItemCheerupShopCostId
    {
        get
        {
            ShopCommonGroup shopGroup = ConfigManager.inst.DB_ShopCommonGroup.Get(CONQUEST_SHOP_GROUP_ID);
            if (shopGroup != null)
            {
                return ShopCommonPayload.Instance.GetCostItemName(shopGroup.internalId);
            }

            return string.Empty;
        }
    }

    public string CheerupShopCostItemImagePath
    {
        get
        {
            // Returns the currency item's image path, or an empty string when no item config
            // matches the id.
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(ItemCheerupShopCostId);
            if (itemInfo != null)
            {
                return itemInfo.ImagePath;
            }

            return string.Empty;
        }
    }

    public string CheerupShopCostItemName
    {
        get
        {
            // Returns the currency item's localized name, or an empty string when no item config
            // matches.
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(ItemCheerupShopCostId);
            if (itemInfo != null)
            {
                return itemInfo.LocName;
            }

            return string.Empty;
        }
    }

    public long CheerupShopCostItemCurrentCount
    {
        get
        {
            // Current bag count of the cheer-up currency item.
            var count = ItemBag.Instance.GetItemCount(ItemCheerupShopCostId);
            return count;
        }
    }

    public void ShowCheerupShop()
    {
        // Reuses a generic store dialog, configured with the conquest shop group and its currency
        // item.
        UIManager.inst.OpenDlg("DragonKnight/DungeonAncientStoreDialog", new DungeonAncientStoreDialog.Parameter()
        {
            group = CONQUEST_SHOP_GROUP_ID,
            currency = ItemCheerupShopCostId
        }, true, true);
    }

    /// <summary>
    /// Sends the phase and world id and hands the raw result and data straight to the caller's
    /// callback, without caching anything.
    /// </summary>
    public void SearchWorldAllianceInfo(RoundType roundType, long worldId, Action< bool, object> callback)
    {
        Hashtable postData = new Hashtable();
        postData.Add("phase", GetPhaseByRoundType(roundType));
        postData.Add("search_world_id", worldId);
        MessageHub.inst.GetPortByAction("anniversary2:searchWorldAlliance").SendRequest(postData, callback, true);
    }


    /// <summary>
    /// Builds the status line for the picked alliance in a cheer-up bracket and returns viewType,
    /// battleResultType and subActivityPhase through ref. viewType is 0 in a prepare state, 1 in
    /// battle, 3 in reward and 2 otherwise. battleResultType comes from the alliance, except in the
    /// preliminaries and semi-finals reward states, where it is -1. groupAllianceData is
    /// dereferenced in every other branch, so it must be non-null there. A type other than 0 or 1
    /// leaves the ref values as they came in.
    /// </summary>
    public string GetActivityStateHintInCheerup(int type, PeakednessBattleGroupAllianceData groupAllianceData, ref int viewType, ref int battleResultType, ref string subActivityPhase)
    {
        var result = string.Empty;
        string descKey = string.Empty;
        var stopPhase = string.Empty;
        var descKeyParam = new Dictionary<string, string>();
        var currentState = ActivityManager.Intance.PeakednessBattle.CurrentState;
        // States outside any round, such as Finished, map to Finals here; this only matters for
        // the type 0 check below.
        var currentRound = GetRoundTypeByState(currentState);
        if (type == 0)
        {
            if (currentState == PeakednessBattleActivityData.State.PreliminariesPrepare)
            {
                subActivityPhase = GetPhaseByRoundType(RoundType.Preliminaries);
                descKey = "event_kingdom_conquest_preparing_status";
                battleResultType = groupAllianceData.GetBattleResultType(subActivityPhase, ref stopPhase);
                viewType = 0;
            }
            else if (currentState == PeakednessBattleActivityData.State.PreliminariesBattle)
            {
                subActivityPhase = GetPhaseByRoundType(RoundType.Preliminaries);
                descKey = "event_kingdom_conquest_entering_status";
                battleResultType = groupAllianceData.GetBattleResultType(subActivityPhase, ref stopPhase);
                viewType = 1;
            }
            else if (currentState == PeakednessBattleActivityData.State.PreliminariesReward)
            {
                subActivityPhase = GetPhaseByRoundType(RoundType.Preliminaries);
                descKey = "event_kingdom_conquest_aduting_support_status";
                battleResultType = -1;
                viewType = 3;
            }
            else if (currentState == PeakednessBattleActivityData.State.QuarterFinalsMatch)
            {
                // The quarter-finals match state still reports the preliminaries outcome, because
                // the new pairings are not fixed yet; no descKey is set unless the result step
                // below sets one.
                subActivityPhase = GetPhaseByRoundType(RoundType.Preliminaries);
                battleResultType = groupAllianceData.GetBattleResultType(subActivityPhase, ref stopPhase);
                viewType = 2;
            }
            else if (currentState == PeakednessBattleActivityData.State.QuarterFinalsPrepare)
            {
                subActivityPhase = GetPhaseByRoundType(RoundType.QuarterFinals);
                descKey = "event_kingdom_conquest_preparing_status";
                battleResultType = groupAllianceData.GetBattleResultType(subActivityPhase, ref stopPhase);
                viewType = 0;
            }
            else if (currentState == PeakednessBattleActivityData.State.QuarterFinalsBattle)
            {
                subActivityPhase = GetPhaseByRoundType(RoundType.QuarterFinals);
                descKey = "event_kingdom_conquest_entering_status";
                battleResultType = groupAllianceData.GetBattleResultType(subActivityPhase, ref stopPhase);
                viewType = 1;
            }
            else if (currentState == PeakednessBattleActivityData.State.QuarterFinalsReward)
            {
                subActivityPhase = GetPhaseByRoundType(RoundType.QuarterFinals);
                descKey = "event_kingdom_conquest_aduting_support_status";
                battleResultType = groupAllianceData.GetBattleResultType(subActivityPhase, ref stopPhase);
                viewType = 3;
            }
            else
            {
                // Fallback for later states: if the alliance advanced from the preliminaries
                // (result 1), the quarter-finals result is reported instead. For example, in
                // SemiFinalsBattle with results 1 then 0, the phase becomes "quarter_finals" and
                // the result 0.
                subActivityPhase = GetPhaseByRoundType(RoundType.Preliminaries);
                battleResultType = groupAllianceData.GetBattleResultType(subActivityPhase, ref stopPhase);
                if (battleResultType == 1)
                {
                    subActivityPhase = GetPhaseByRoundType(RoundType.QuarterFinals);
                    battleResultType = groupAllianceData.GetBattleResultType(subActivityPhase, ref stopPhase);
                }
                viewType = 2;
            }
        }
        else if (type == 1)
        {
            if (currentState == PeakednessBattleActivityData.State.SemiFinalsPrepare)
            {
                subActivityPhase = GetPhaseByRoundType(RoundType.SemiFinals);
                descKey = "event_kingdom_conquest_preparing_status";
                battleResultType = groupAllianceData.GetBattleResultType(subActivityPhase, ref stopPhase);
                viewType = 0;
            }
            else if (currentState == PeakednessBattleActivityData.State.SemiFinalsBattle)
            {
                subActivityPhase = GetPhaseByRoundType(RoundType.SemiFinals);
                descKey = "event_kingdom_conquest_entering_status";
                battleResultType = groupAllianceData.GetBattleResultType(subActivityPhase, ref stopPhase);
                viewType = 1;
            }
            else if (currentState == PeakednessBattleActivityData.State.SemiFinalsReward)
            {
                subActivityPhase = GetPhaseByRoundType(RoundType.SemiFinals);
                descKey = "event_kingdom_conquest_aduting_support_status";
                battleResultType = -1;
                viewType = 3;
            }
            else if (currentState == PeakednessBattleActivityData.State.FinalsMatch)
            {
                subActivityPhase = GetPhaseByRoundType(RoundType.SemiFinals);
                battleResultType = groupAllianceData.GetBattleResultType(subActivityPhase, ref stopPhase);
                viewType = 2;
            }
            else if (currentState == PeakednessBattleActivityData.State.FinalsPrepare)
            {
                subActivityPhase = GetPhaseByRoundType(RoundType.Finals);
                descKey = "event_kingdom_conquest_preparing_status";
                battleResultType = groupAllianceData.GetBattleResultType(subActivityPhase, ref stopPhase);
                viewType = 0;
            }
            else if (currentState == PeakednessBattleActivityData.State.FinalsBattle)
            {
                subActivityPhase = GetPhaseByRoundType(RoundType.Finals);
                descKey = "event_kingdom_conquest_entering_status";
                battleResultType = groupAllianceData.GetBattleResultType(subActivityPhase, ref stopPhase);
                viewType = 1;
            }
            else if (currentState == PeakednessBattleActivityData.State.FinalsReward)
            {
                subActivityPhase = GetPhaseByRoundType(RoundType.Finals);
                descKey = "event_kingdom_conquest_aduting_support_status";
                battleResultType = groupAllianceData.GetBattleResultType(subActivityPhase, ref stopPhase);
                viewType = 3;
            }
            else
            {
                subActivityPhase = GetPhaseByRoundType(RoundType.SemiFinals);
                battleResultType = groupAllianceData.GetBattleResultType(subActivityPhase, ref stopPhase);
                if (battleResultType == 1)
                {
                    subActivityPhase = GetPhaseByRoundType(RoundType.Finals);
                    battleResultType = groupAllianceData.GetBattleResultType(subActivityPhase, ref stopPhase);
                }
                viewType = 2;
            }
        }

        // roundPhase chooses which round name fills placeholder "0"; it starts equal to the
        // reported phase and may move to the next round below.
        var roundPhase = subActivityPhase;

        if (battleResultType != -1)
        {

            // Any known outcome replaces the state-based key: 0 selects the "stop" text and every
            // other value the "final" text.
            descKey = battleResultType == 0 ? "event_kingdom_conquest_stop_name" : "event_kingdom_quest_final_name";
            if (battleResultType == 0 && !string.IsNullOrEmpty(stopPhase))
            {
                // An eliminated alliance is reported at the phase where it stopped. Both the ref
                // phase and the name phase move there, and the view switches to 2.
                var paramlocalization = subActivityPhase = stopPhase;

                roundPhase = paramlocalization;
                viewType = 2;
            }
            else if (battleResultType == 1)
            {
                // An advancing alliance is named by the round it moves toward. In bracket 0 that
                // is QuarterFinals while the quarter-finals are current and SemiFinals otherwise;
                // in bracket 1 it is always Finals. Example: type 0 in QuarterFinalsBattle with
                // result 1 gives the "final" text naming the quarter-finals.
                if (type == 0)
                {
                    if (currentRound == RoundType.QuarterFinals)
                    {
                        roundPhase = GetPhaseByRoundType(RoundType.QuarterFinals);
                    }
                    else
                    {
                        roundPhase = GetPhaseByRoundType(RoundType.SemiFinals);
                    }
                }
                else if (type == 1)
                {
                    roundPhase = GetPhaseByRoundType(RoundType.Finals);
                }
            }
            // Once the whole activity has finished and the reported phase is the finals, the key
            // becomes victory for result 1 and eliminated for any other result.
            if (currentState == PeakednessBattleActivityData.State.Finished && GetRoundTypeByPhase(subActivityPhase) == RoundType.Finals)
            {
                descKey = battleResultType == 1 ? "event_kingdom_conquest_final_victory" : "event_kingdom_conquest_final_eliminated";
            }
        }

        // With no key, for example in QuarterFinalsMatch with a result of -1, the method returns
        // an empty string.
        if (!string.IsNullOrEmpty(descKey))
        {
            descKeyParam.Clear();
            descKeyParam.Add("0", GetRoundName(GetRoundTypeByPhase(roundPhase)));
            result = ScriptLocalization.GetWithPara(descKey, descKeyParam, true);
        }
        return result;
    }

    /// <summary>
    /// Bracket 0 gets the preliminaries title; every other value, not only 1, gets the finals
    /// title.
    /// </summary>
    public string GetRoundParentName(int type)
    {
        switch (type)
        {
            case 0:
                return ScriptLocalization.Get("event_kingdom_conquest_preliminaries_name", true);
            default:
                return ScriptLocalization.Get("event_kingdom_conquest_final_name", true);
        }
    }

    /// <summary>
    /// Chooses the bracket title for a round via GetCheerupTypeByRoundType.
    /// </summary>
    public string GetRoundParentName(RoundType roundType)
    {

        return GetRoundParentName(GetCheerupTypeByRoundType(roundType));
    }

    /// <summary>
    /// Localized group name per round; an unsupported round is logged as an error and yields an
    /// empty string.
    /// </summary>
    public string GetRoundName(RoundType roundType)
    {
        switch (roundType)
        {
            case RoundType.Preliminaries:
                return ScriptLocalization.Get("event_kingdom_conquest_small_group_name", true);
            case RoundType.QuarterFinals:
                return ScriptLocalization.Get("event_kingdom_conquest_elimination_group_name", true);
            case RoundType.SemiFinals:
                return ScriptLocalization.Get("event_kingdom_conquest_semifinal_group_name", true);
            case RoundType.Finals:
                return ScriptLocalization.Get("event_kingdom_conquest_final_group_name", true);
            default:
                Logger.Error("not supported round type: {0}", roundType);
                return string.Empty;
        }
    }


    /// <summary>
    /// Bet multiplier from game config: type 0 reads the group-match key and any other value the
    /// finals key. If the config row is missing, the rate is 1.
    /// </summary>
    public int GetBetRateByType(int type = 0)
    {
        var config = ConfigManager.inst.DB_GameConfig.GetData(type == 0 ? "anniversary_2_group_matches_jeton_rate" : "anniversary_2_finals_jeton_rate");
        if (config != null)
        {
            return config.ValueInt;
        }
        return 1;
    }

    /// <summary>
    /// Minimum cheer-up amount; only bracket 0 has one. Bracket 1, or a missing config row, returns
    /// 0.
    /// </summary>
    public int GetCheerupLimitAmount(int type = 0)
    {
        var config = ConfigManager.inst.DB_GameConfig.GetData("anniversary_2_group_matches_jeton_num_min");
        if (config != null && type == 0)
        {
            return config.ValueInt;
        }
        return 0;
    }

    /// <summary>
    /// Maximum number of alliances a player may cheer for, per bracket. A missing config row falls
    /// back to CheckInterval, which is 10.
    /// </summary>
    public int GetCheerupAllianceLimitCount(int type)
    {
        var config = ConfigManager.inst.DB_GameConfig.GetData(type == 0 ? "anniversary_2_group_matches_jeton_alliance_num_max" : "anniversary_2_finals_jeton_alliance_num_max");
        if (config != null)
        {
            return config.ValueInt;
        }
        return CheckInterval;
    }

    /// <summary>
    /// Returns true only inside the support window of a bracket. For type 0 that is
    /// PreliminariesPrepare, or QuarterFinalsPrepare when the preliminaries round is not valid; for
    /// type 1 it is SemiFinalsPrepare, or FinalsPrepare when the semi-finals round is not valid.
    /// Most other states show an explanatory toast and return false. States no branch lists, such
    /// as Unknown, and type values other than 0 and 1 return false with no toast.
    /// </summary>
    public bool IsCheerupAllowed(int type = 0)
    {
        // Any state up to the end of the quarter-finals rules out the finals bracket first;
        // bracket 0 passes through to its own checks.
        if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.Register
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesMatch
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesPrepare
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesBattle
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesReward
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsMatch
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsPrepare
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsBattle
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsReward)
        {
            if (type == 1)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_qualifying_ongoing"));
                return false;
            }
        }

        if (type == 0)
        {
            if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.Register)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_qualifying_not_open"));
                return false;
            }
            else if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesMatch)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_matching_not_over"));
                return false;
            }
            else if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesPrepare
                || (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsPrepare && !IsStateValid(PeakednessBattleActivityData.State.PreliminariesPrepare)))
            {
                return true;
            }
            else if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesBattle
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesReward
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsMatch
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsPrepare
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsBattle
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsReward)
            {
                UIManager.inst.toast.Show(Utils.XLAT("event_kingdom_conquest_preliminaries_can_not_support"));
                return false;
            }
            else if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsMatch
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsPrepare
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsBattle
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsReward
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsMatch
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsPrepare
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsBattle
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsReward
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.Finished)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_qualifying_end"));
                return false;
            }
        }
        else if (type == 1)
        {
            if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsMatch)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_matching_not_over"));
                return false;
            }
            else if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsPrepare
                || (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsPrepare && !IsStateValid(PeakednessBattleActivityData.State.SemiFinalsPrepare)))
            {
                return true;
            }
            else if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsBattle
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsReward
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsMatch
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsPrepare
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsBattle
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsReward
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.Finished)
            {
                UIManager.inst.toast.Show(Utils.XLAT("event_kingdom_conquest_final_can_not_support"));
                return false;
            }
            else if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.Finished)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_final_end"));
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Less strict than IsCheerupAllowed: picking is allowed through the prepare, battle and reward
    /// states of the bracket's own rounds, not just the prepare phase. It is blocked during
    /// Register, during match states, before the bracket starts (type 1) and after it ends. Any
    /// state not rejected returns true unless it is Unknown, which returns false with no toast.
    /// Type values other than 0 and 1 are only subject to the Register and Unknown checks.
    /// </summary>
    public bool IsCheerupPickAllowed(int type = 0)
    {
        if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.Register)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_qualifying_not_open"));
            return false;
        }

        if (type == 0)
        {
            if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesMatch
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsMatch)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_matching_not_over"));
                return false;
            }
            if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsMatch
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsPrepare
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsBattle
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsReward
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsMatch
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsPrepare
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsBattle
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsReward
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.Finished)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_qualifying_end"));
                return false;
            }
        }
        else if (type == 1)
        {
            if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesMatch
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesPrepare
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesBattle
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesReward
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsMatch
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsPrepare
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsBattle
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsReward)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_qualifying_ongoing"));
                return false;
            }
            else if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsMatch
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsMatch)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_matching_not_over"));
                return false;
            }
            else if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.Finished)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_final_end"));
                return false;
            }
        }

        return ActivityManager.Intance.PeakednessBattle.CurrentState != PeakednessBattleActivityData.State.Unknown;
    }

    /// <summary>
    /// On success, writes the round whose results should be shown into roundType. For type 0, the
    /// preliminaries states give Preliminaries and the quarter-finals states give QuarterFinals.
    /// For type 1, the semi-finals states give SemiFinals and the finals states give Finals.
    /// Rejected states show a toast and leave roundType unchanged.
    /// </summary>
    public bool IsCheerupGroupResultAvailable(int type, ref RoundType roundType)
    {
        if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.Register
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesMatch
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesPrepare
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesBattle
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesReward
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsMatch
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsPrepare
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsBattle
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsReward)
        {
            if (type == 1)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_qualifying_ongoing"));
                return false;
            }
        }

        if (type == 0)
        {
            if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.Register)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_qualifying_not_open"));
                return false;
            }
            else if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesMatch
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsMatch)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_matching_not_over"));
                return false;
            }
            else if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesPrepare
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesBattle
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesReward)
            {
                roundType = RoundType.Preliminaries;
                return true;
            }
            else if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsPrepare
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsBattle
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsReward)
            {
                roundType = RoundType.QuarterFinals;
                return true;
            }
            else if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsMatch
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsPrepare
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsBattle
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsReward
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsMatch
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsPrepare
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsBattle
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsReward
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.Finished)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_qualifying_end"));
                return false;
            }
            // States not matched above, for example Unknown, still succeed and default to the
            // later round of the bracket.
            roundType = RoundType.QuarterFinals;
            return true;
        }
        else if (type == 1)
        {
            if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsMatch
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsMatch)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_matching_not_over"));
                return false;
            }
            else if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsPrepare
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsBattle
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsReward)
            {
                roundType = RoundType.SemiFinals;
                return true;
            }
            else if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsPrepare
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsBattle
                || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsReward)
            {
                roundType = RoundType.Finals;
                return true;
            }
            else if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.Finished)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_final_end"));
                return false;
            }
            roundType = RoundType.Finals;
            return true;
        }
        // Only a type other than 0 or 1 reaches here; it sets None and reports no result.
        roundType = RoundType.None;
        return false;
    }

    /// <summary>
    /// Looks up the round the state belongs to and returns that round's Valid flag. A missing map
    /// or a round with no entry counts as valid. Because unlisted states map to Finals, they are
    /// judged by the finals round.
    /// </summary>
    public bool IsStateValid(PeakednessBattleActivityData.State state)
    {
        RoundType roundType = GetRoundTypeByState(state);
        if (ActivityManager.Intance.PeakednessBattle.AllRoundData != null && ActivityManager.Intance.PeakednessBattle.AllRoundData.ContainsKey(roundType))
        {
            return ActivityManager.Intance.PeakednessBattle.AllRoundData[roundType].Valid;
        }

        return true;
    }

    /// <summary>
    /// Builds the cheer-up subtitle: placeholder "0" is the bet rate for the bracket and "1" the
    /// formatted time left in the current state. It uses the "supporting" key exactly in the states
    /// where IsCheerupAllowed returns true, and the "support end" key otherwise.
    /// </summary>
    public string GetCheerupSubDescription(int type = 0)
    {
        var result = string.Empty;
        string descKey = string.Empty;
        // CurrentStateRemainTime is formatted before the bracket checks, so the time shown always
        // refers to the current state, whichever key is chosen.
        var remainTime = Utils.FormatTime(ActivityManager.Intance.PeakednessBattle.CurrentStateRemainTime, true, false, true);
        _descKeyParam.Clear();
        _descKeyParam.Add("0", GetBetRateByType(type).ToString());
        _descKeyParam.Add("1", remainTime);
        if (type == 0)
        {
            if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.PreliminariesPrepare)
            {
                descKey = "event_kingdom_conquest_preliminaries_supporting";
            }
            else if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.QuarterFinalsPrepare && !IsStateValid(PeakednessBattleActivityData.State.PreliminariesPrepare))
            {
                descKey = "event_kingdom_conquest_preliminaries_supporting";
            }
            else
            {
                descKey = "event_kingdom_conquest_preliminaries_support_end";
            }
        }
        else if (type == 1)
        {
            if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsPrepare)
            {
                descKey = "event_kingdom_conquest_finals_supporting";
            }
            else if (ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsPrepare && !IsStateValid(PeakednessBattleActivityData.State.SemiFinalsPrepare))
            {
                descKey = "event_kingdom_conquest_finals_supporting";
            }
            else
            {
                descKey = "event_kingdom_conquest_finals_support_end";
            }
        }
        result = ScriptLocalization.GetWithPara(descKey, _descKeyParam, true);
        return result;
    }
}
