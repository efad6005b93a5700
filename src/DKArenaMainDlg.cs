/*
 * Runs the dragon knight arena screen. OnOpen asks the server for arena info, and
 * OnLoadDataCallBack parses the player's rank and the top-N leaderboard, sorts it by rank and
 * calls UpdateUI. UpdateUI fills stats, cost, the button label and the leaderboard rows, then
 * subscribes to the per-second tick and arena data changes. Matching goes from OnMatchPlayer's
 * currency and limit checks to OnMatchCallBack, which builds arena dungeon data for the opponent
 * and switches the game mode. Rows are DKArenaPlayerItem objects fed by DKArenaRankPlayerData,
 * which decodes one leaderboard entry from a Hashtable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using I2.Loc;
using UI;

public class DKArenaMainDlg : Dialog
{
    public UILabel title;
    public UILabel remainTime;
    public UIGrid grid;
    public DKArenaPlayerItem playerItemPrefab;
    public UITexture userIcon;
    public UITexture titleIcon;
    public UILabel score;
    public UILabel rank;
    public UILabel currentTimes;
    public UILabel winTimes;
    public UILabel loseTimes;
    public UILabel winprecent;
    public UILabel buttonLabel;
    public GameObject chestBox;
    public UILabel chestLabel;
    public UIButton matchBt;
    public UIButton rankBt;
    public UIButton rewardBt;
    public UILabel goldLabel;
    public UILabel freeLabel;
    public GameObject freeGo;
    public GameObject goldGo;
    public UILabel skillReset;
    public GameObject hadReward;
    public UILabel rewardNum;

    /// <summary>
    /// Seconds left until the server timestamp crosses the next multiple of 86400. It is set in
    /// UpdateUI, decremented by Process and shown in the match-limit message.
    /// </summary>
    private int remainTimeValue;
    /// <summary>
    /// Leaderboard entries, rebuilt on each successful load and sorted by ascending rank before
    /// UpdateUI draws them.
    /// </summary>
    private List<DKArenaRankPlayerData> totalData = new List<DKArenaRankPlayerData>();
    /// <summary>
    /// Every spawned row, kept so Dispose can release each row's title texture.
    /// </summary>
    private List<DKArenaPlayerItem> totalItems = new List<DKArenaPlayerItem>();
    /// <summary>
    /// True when today's next attempt has a participation reward and no opponent is pending. It
    /// makes OnMatchCallBack play the reward animation and delay the scene switch. CheckState
    /// clears it while the season is not running.
    /// </summary>
    private bool needToShowReward;
    /// <summary>
    /// One-based number of today's next attempt (todayPvpTimes + 1), the key into the cost and
    /// participation reward tables.
    /// </summary>
    private long _currentTime;
    /// <summary>
    /// Stays 0 when the server omits the rank or it does not parse, which UpdateUI shows as the
    /// no-rank notice.
    /// </summary>
    private int _myRank;

    /// <summary>
    /// Must run after totalData is filled, because DrawPlayers spawns one row per entry.
    /// </summary>
    private void UpdateUI()
    {
        // Ranks above 2000 are capped in the label: 2500 shows "2000+", 2000 shows "2000", and 0
        // or below shows the no-rank text.
        if (_myRank > 0)
        {
            if (_myRank > 2000)
            {
                rank.text = "2000+";
            }
            else
            {
                rank.text = _myRank.ToString();
            }
        }
        else
        {
            rank.text = ScriptLocalization.Get("leaderboards_no_rank_notice",true);
        }
        title.text = ScriptLocalization.Get("dragon_knight_pvp_arena_title",true);
        DB.UserDKArenaData data = DB.DBManager.inst.DB_DKArenaDB.GetCurrentData();

        int rewardNumV = data.GetRewardCount();
        NGUITools.SetActive(hadReward, rewardNumV > 0);
        rewardNum.text = rewardNumV.ToString();

        DB.DragonKnightData dkData = DB.DBManager.inst.DB_DragonKnight.GetDragonKnightData(PlayerData.inst.uid);
        // The portrait follows the local player's own dragon knight gender.
        string path = dkData.Gender == DragonKnightGender.Male ? "dk_portrait_male" : "dk_portrait_female";
        BuilderFactory.Instance.HandyBuild(userIcon, "Texture/DragonKnight/Portrait/" + path, null, false, true, string.Empty);
        long scoreValue = data.score;
        score.text = scoreValue.ToString();
        string path2 = ConfigManager.inst.DB_DKArenaTitleReward.GetTitleImage(data.score);
        BuilderFactory.Instance.Build(titleIcon, path2);
        string skillResetV = "[u]" + ScriptLocalization.Get("dragon_knight_uppercase_assign_skills", true) + "[/u]";
        skillReset.text = skillResetV;

        long currentTimesV = data.stageJoinTimes;
        currentTimes.text = currentTimesV.ToString();
        long winTimesV = data.stageWinTimes;
        winTimes.text = winTimesV.ToString();
        long loseTimesV = data.stageLoseTimes;
        loseTimes.text = loseTimesV.ToString();
        // The value is multiplied by 100 before the percent sign, so 0.25 shows as "25%".
        winprecent.text = data.StageWinPrecent * 100 + "%";
        // Example: a timestamp whose remainder by 86400 is 82800 leaves 3600 seconds.
        remainTimeValue = 86400 - NetServerTime.inst.ServerTimestamp % 86400;
        DrawPlayers();
        long totalTimes = ConfigManager.inst.DB_DKArenaParticipateReward.GetTotalTimes();
        // Example: after 2 fights today, this is attempt 3.
        _currentTime = data.todayPvpTimes + 1;
        var cost = ConfigManager.inst.DB_DKArenaParticipateCost.GetByTime(_currentTime);
        int freeTimes = ConfigManager.inst.DB_DKArenaParticipateCost.GetFreeTime();
        // Example: attempt 3 with 5 free attempts gives "(3/5)", appended to the find-opponent
        // label.
        string pathV = "(" + _currentTime + "/" + freeTimes + ")";
        if (cost != null)
        {
            Utils.SetPriceToLabel(goldLabel, cost.Cost);
        }
        // Attempts are free while the free count reaches the attempt number. With 5 free attempts,
        // attempt 5 is free and attempt 6 shows the gold price.
        if (freeTimes >= _currentTime)
        {
            NGUITools.SetActive(freeGo, true);
            NGUITools.SetActive(goldGo, false);
        }
        else
        {
            NGUITools.SetActive(freeGo, false);
            NGUITools.SetActive(goldGo, true);
        }
        // With no cost row for this attempt, the free group is forced on and the counter is later
        // dropped from the label. OnMatchPlayer then refuses a new match.
        if (cost == null)
        {
            NGUITools.SetActive(freeGo, true);
            NGUITools.SetActive(goldGo, false);
        }
        // Example: attempt 3 of 10 rewarded attempts shows "3/10".
        chestLabel.text = _currentTime + "/" + totalTimes;
        // A positive oppUid means an opponent is already assigned. The button then continues that
        // match with no cost or reward animation.
        if (data.oppUid > 0)
        {
            needToShowReward = false;
            freeLabel.text = ScriptLocalization.Get("dragon_knight_pvp_arena_continue_button",true);
            buttonLabel.text = ScriptLocalization.Get("dragon_knight_pvp_arena_continue_button",true);
            NGUITools.SetActive(freeGo, true);
            NGUITools.SetActive(goldGo, false);
        }
        else
        {
            if (cost == null)
            {
                pathV = string.Empty;
            }
            string text = ScriptLocalization.Get("dragon_knight_pvp_arena_find_opponent_button",true) + pathV;
            buttonLabel.text = text;
            freeLabel.text = text;
            // Only an attempt with a configured reward shows the chest and arms the reward
            // animation.
            var pairs = ConfigManager.inst.DB_DKArenaParticipateReward.GetReward(_currentTime);
            if (pairs != null)
            {
                needToShowReward = true;
                NGUITools.SetActive(chestBox, true);
            }
        }
        // RefreshTime comes after the label writes because, outside the season, it replaces both
        // button labels with the next-season start time. CheckState comes last so it can clear the
        // reward flag and hide the chest shown above.
        RefreshTime();
        CheckState();
    }

    /// <summary>
    /// The match button is enabled only while the arena activity has started. Outside it, the
    /// participation reward is also cancelled.
    /// </summary>
    private void CheckState()
    {
        matchBt.isEnabled = ActivityManager.Intance.dkArenaActivity.IsStart();
        if (!ActivityManager.Intance.dkArenaActivity.IsStart())
        {
            needToShowReward = false;
            NGUITools.SetActive(chestBox, false);
        }
    }

    /// <summary>
    /// Queues the participation reward for _currentTime into the collect animator. Keys are item
    /// ids looked up in the item table, and values are counts. The animator is cleared first, and
    /// sound and animation play only when the reward has items.
    /// </summary>
    private void ShowReward()
    {
        long totalTimes = _currentTime;
        var pairs = ConfigManager.inst.DB_DKArenaParticipateReward.GetRewardDetail(totalTimes);
        RewardsCollectionAnimator.Instance.Clear();
        if (pairs.Count > 0)
        {
            foreach (var itemPair in pairs.Keys)
            {
                ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemPair);
                ItemRewardInfo.Data itemData = new ItemRewardInfo.Data();
                itemData.icon = info.ImagePath;
                itemData.count = pairs[itemPair];
                RewardsCollectionAnimator.Instance.items.Add(itemData);
            }
            AudioManager.Instance.PlaySound("sfx_ui_signin", false);
            RewardsCollectionAnimator.Instance.CollectItems(false);
        }
    }

    /// <summary>
    /// Recomputes the attempt number from fresh arena data rather than using _currentTime.
    /// </summary>
    public void OnViewRewardDetail()
    {
        DB.UserDKArenaData data = DB.DBManager.inst.DB_DKArenaDB.GetCurrentData();
        long totalTimes = data.todayPvpTimes + 1;
        var pairs = ConfigManager.inst.DB_DKArenaParticipateReward.GetRewardDetail(totalTimes);
        RewardDetailPopUp.Parameter popParam = new RewardDetailPopUp.Parameter();
        popParam.items = pairs;
        popParam.title = ScriptLocalization.Get("dragon_knight_pvp_arena_participation_reward_title",true);
        UIManager.inst.OpenPopup("RewardDetailPopUp", popParam);
    }

    /// <summary>
    /// Spawns a new row for each leaderboard entry, then lets the grid lay them out.
    /// </summary>
    private void DrawPlayers()
    {
        for (int i = 0; i < totalData.Count; i++)
        {
            var item = GetItem();
            item.SetData(totalData[i]);
        }
        grid.Reposition();
    }

    /// <summary>
    /// Instantiates the row prefab under the grid, activates it and records it in totalItems for
    /// Dispose.
    /// </summary>
    DKArenaPlayerItem GetItem()
    {
        GameObject go = NGUITools.AddChild(grid.gameObject, playerItemPrefab.gameObject);
        NGUITools.SetActive(go, true);
        var item = go.GetComponent<DKArenaPlayerItem>();
        totalItems.Add(item);
        return item;
    }

    /// <summary>
    /// Runs once from UpdateUI and then on every second tick. With time left it shows the
    /// finishes-in text while the season runs, or the starts-in text otherwise. Once the remaining
    /// time is 0 or less, the dialog returns to the previous one.
    /// </summary>
    private void RefreshTime()
    {
        long remainTime = ActivityManager.Intance.dkArenaActivity.RemainTime;
        if (remainTime > 0)
        {
            Dictionary<string, string> contents = new Dictionary<string, string>();
            string time = Utils.FormatTime(remainTime, true, true, true);
            contents.Add("1", time);
            string str = "event_finishes_num";
            if (!ActivityManager.Intance.dkArenaActivity.IsStart())
            {
                str = "event_starts_num";
            }
            this.remainTime.text = ScriptLocalization.GetWithPara(str, contents, true);

            if (!ActivityManager.Intance.dkArenaActivity.IsStart())
            {
                // The next-season text takes its time under parameter "0", unlike the event texts
                // that use "1", so the map is refilled.
                contents.Clear();
                contents.Add("0", time);
                string text = ScriptLocalization.GetWithPara("dragon_knight_pvp_arena_next_season_start_time", contents, true);
                buttonLabel.text = text;
                freeLabel.text= text;

            }

        }
        else
        {
            UIManager.inst.BackToPreDlg();
        }
    }

    /// <summary>
    /// Paired with RemoveEventHandler in OnClose. The second tick drives the countdown, and data
    /// changes refresh the reward badge.
    /// </summary>
    private void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += Process;
        DB.DBManager.inst.DB_DKArenaDB.onDataChanged += OnDateChange;
    }

    /// <summary>
    /// Ignores the changed id and refreshes only the unclaimed reward badge from the current arena
    /// data.
    /// </summary>
    private void OnDateChange(long id)
    {
        DB.UserDKArenaData data = DB.DBManager.inst.DB_DKArenaDB.GetCurrentData();
        int rewardNumV = data.GetRewardCount();
        NGUITools.SetActive(hadReward, rewardNumV > 0);
        rewardNum.text = rewardNumV.ToString();
    }

    /// <summary>
    /// The tick argument is unused; each call counts one second.
    /// </summary>
    void Process(int time)
    {
        remainTimeValue--;
        RefreshTime();
    }

    private void RemoveEventHandler()
    {
        Oscillator.Instance.secondEvent -= Process;
        DB.DBManager.inst.DB_DKArenaDB.onDataChanged -= OnDateChange;
    }

    /// <summary>
    /// A pending opponent always proceeds. Otherwise, a missing cost row shows the daily-limit
    /// message with the time until the day boundary. When the price exceeds the player's currency,
    /// the IAP store opens instead. The button stays disabled until a successful match response
    /// re-enables it or the scene changes.
    /// </summary>
    public void OnMatchPlayer()
    {
        var cost = ConfigManager.inst.DB_DKArenaParticipateCost.GetByTime(_currentTime);
        DB.UserDKArenaData data = DB.DBManager.inst.DB_DKArenaDB.GetCurrentData();
        if (cost == null)
        {
            if (data.oppUid == 0)
            {
                // Example: remainTimeValue 3600 formats one hour until attempts reset.
                string timeV = Utils.FormatTime(remainTimeValue, false, true, true);
                Dictionary<string, string> content = new Dictionary<string, string>();
                content.Add("0", timeV);
                timeV = ScriptLocalization.GetWithPara("dragon_knight_pvp_arena_find_opponent_limit_description", content, true);
                string t = ScriptLocalization.Get("chat_contacts_error_popup_title",true);
                string c = ScriptLocalization.Get("id_uppercase_cancel",true);
                string o = ScriptLocalization.Get("id_uppercase_confirm",true);
                UIManager.inst.ShowConfirmationBox(t, timeV, c, o, ChooseConfirmationBox.ButtonState.OK_CENTER, null, null, null);
                return;
            }
        }
        else
        {
            if (data.oppUid == 0 && cost.Cost > PlayerData.inst.hostPlayer.Currency)
            {
                OperationTrace.TraceClickGetMoreButton(base.name);
                Utils.ShowIAPStore();
                return;
            }
        }
        matchBt.isEnabled = false;
        RequestManager.inst.SendRequest("dragonKnight:match", null, OnMatchCallBack);
    }

    /// <summary>
    /// Handles the server's match response. The opponent uid and skills come from "opp_uid" and
    /// "opp_skill". A uid that is missing or does not parse stays 0.
    /// </summary>
    private void OnMatchCallBack(bool success, object result)
    {
        if (success)
        {
            // A full-screen blocker goes up first, and each branch below hides it: missing
            // opponent data, no uid, or the launch.
            UIManager.inst.ShowSystemBlocker("FullScreenWait");
            if (needToShowReward)
            {
                ShowReward();
            }
            Hashtable inputHashTable = result as Hashtable;
            long uid = 0;
            ArrayList skills = null;
            if (inputHashTable.ContainsKey("opp_uid") && inputHashTable["opp_uid"] != null)
            {
                string temp = inputHashTable["opp_uid"].ToString();
                long.TryParse(temp, out uid);
            }
            if (inputHashTable.ContainsKey("opp_skill") && inputHashTable["opp_skill"] != null)
            {
                skills = inputHashTable["opp_skill"] as ArrayList;
            }
            // A missing, unparsable or zero opponent uid removes the blocker and re-enables the
            // match button while the season runs.
            if (uid > 0)
            {
                DB.DragonKnightData data = DB.DBManager.inst.DB_DragonKnight.Get(uid);
                // The opponent's dragon knight record must already be in the local DB. Without it
                // the blocker is hidden and the reward flag cleared, but the match button stays
                // disabled.
                if (data == null)
                {
                    UIManager.inst.HideSystemBlocker("FullScreenWait");
                    needToShowReward = false;
                    return;
                }
                Hashtable talent = null;
                BattleManager.Instance.SetFlag();
                // Without a reward animation the dungeon starts at once. Otherwise the same launch
                // waits 2 seconds after ShowReward starts the collect animation.
                if (!needToShowReward)
                {
                    UIManager.inst.HideSystemBlocker("FullScreenWait");
                    UIManager.inst.CloseDlg();
                    DB.DragonKnightDungeonData targetData = new DB.DragonKnightDungeonData();
                    targetData.InitWithArenaData(uid, skills, talent, 20000002);
                    DragonKnightSystem.Instance.SetData(targetData);
                    GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.DragonKnight;
                }
                else
                {
                    Utils.ExecuteInSecs(2, () =>
                    {
                        UIManager.inst.HideSystemBlocker("FullScreenWait");
                        UIManager.inst.CloseDlg();
                        DB.DragonKnightDungeonData targetData = new DB.DragonKnightDungeonData();
                        targetData.InitWithArenaData(uid, skills, talent, 20000002);
                        DragonKnightSystem.Instance.SetData(targetData);
                        GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.DragonKnight;
                    });
                }
            }
            else
            {
                UIManager.inst.HideSystemBlocker("FullScreenWait");
                matchBt.isEnabled = ActivityManager.Intance.dkArenaActivity.IsStart();
            }
        }
    }

    /// <summary>
    /// The second subtitle assignment replaces the first, so the popup shows the season-rewards
    /// text.
    /// </summary>
    public void OnShowRankRewards()
    {
        TimeLimitAllRewardPopup.Parameter parameter = new TimeLimitAllRewardPopup.Parameter();
        parameter.isTotalReward = true;
        parameter.subTitleString = Utils.XLAT("event_stage_ranking_reward");
        parameter.data = ActivityManager.Intance.dkArenaActivity;
        parameter.subTitleString = ScriptLocalization.Get("event_uppercase_season_rewards",true);
        UIManager.inst.OpenPopup("Activity/TimeLimitAllRewardPopup", parameter);
    }

    /// <summary>
    /// The skill setting popup opens after the arena dungeon info response, whatever its success
    /// flag.
    /// </summary>
    public void OnSetPlayerSkill()
    {
        MessageHub.inst.GetPortByAction("dragonKnight:getArenaDungeonInfo").SendRequest(null, (bool ret, object result) =>
        {
            UIManager.inst.OpenPopup("DragonKnight/DragonKnightSkillSettingPopup",null); 
        });
    }

    public void OnShowBattleHistory()
    {
        UIManager.inst.OpenPopup("DKArena/DKArenaRecodePopup", null);
    }

    public void OnShowScoreRewads()
    {
        UIManager.inst.OpenPopup("DKArena/DKArenaScoreRewardsPopup", null);
    }

    /// <summary>
    /// Only resets the button text and hides the chest. Everything else waits for the arena info
    /// response.
    /// </summary>
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        freeLabel.text= ScriptLocalization.Get("dragon_knight_pvp_arena_find_opponent_button",true);
        NGUITools.SetActive(chestBox, false);
        RequestManager.inst.SendRequest("dragonKnight:getDkArenaInfo", null, OnLoadDataCallBack);
    }

    private void OnLoadDataCallBack(bool success, object result)
    {
        if (success)
        {
            totalData.Clear();
            Hashtable inputHashTable = result as Hashtable;
            if (inputHashTable.ContainsKey("rank") && inputHashTable["rank"] != null)
            {
                string temp = inputHashTable["rank"].ToString();
                int.TryParse(temp, out _myRank);
            }
            // "top_n" maps rank numbers, as strings, to player hashtables. Keys that are not
            // integers are skipped, and the key becomes the entry's rank.
            if (inputHashTable.ContainsKey("top_n") && inputHashTable["top_n"] != null)
            {
                var hashtable = inputHashTable["top_n"] as Hashtable;
                if (hashtable != null)
                {
                    foreach (var item in hashtable.Keys)
                    {
                        string key = item.ToString();
                        int value = 0;
                        if (int.TryParse(key, out value))
                        {
                            Hashtable data = hashtable[item] as Hashtable;
                            DKArenaRankPlayerData tempData = new DKArenaRankPlayerData();
                            tempData.Decode(data);
                            tempData.rank = value;
                            totalData.Add(tempData);
                        }
                    }
                    // Hashtable enumeration order is unspecified, so the entries are sorted here
                    // to list rank 1 first.
                    totalData.Sort(CompareItem);
                }
            }
            UpdateUI();
            // Handlers are attached only after a successful load while the dialog is still open;
            // RemoveEventHandler on close is harmless if they never were.
            if (!_state.isStatesInvalid)
            {
                AddEventHandler();
            }
        }
    }

    /// <summary>
    /// Ascending order by rank, used to sort totalData.
    /// </summary>
    private int CompareItem(DKArenaRankPlayerData a, DKArenaRankPlayerData b)
    {
        return a.rank.CompareTo(b.rank);
    }

    /// <summary>
    /// Unsubscribes, releases row textures, and clears the third-party dragon knight bag and gem
    /// inventories.
    /// </summary>
    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        RemoveEventHandler();
        Dispose();
    }

    private void Dispose()
    {
        for (int i = 0; i < totalItems.Count; i++)
        {
            totalItems[i].Dispose();
        }
        totalItems.Clear();
        // These are the same clears the comparison popup's callback performs.
        DB.DBManager.inst.GetInventory(BagType.DragonKnight).ClearThirdPartyInventory();
        DB.DBManager.inst.DB_Gems.ClearThirdPartyInventory();
    }
}

/// <summary>
/// One leaderboard row. Clicking it requests the opponent's comparison info and opens the PvP
/// comparison popup.
/// </summary>
public class DKArenaPlayerItem : MonoBehaviour
{
    public UILabel rank;
    public UITexture icon;
    public UITexture title;
    public UILabel userName;
    public UILabel score;

    private long _uid;
    private long _allianceId;
    private long _score;

    /// <summary>
    /// Besides filling the labels, it keeps the uid and score so the click handler can request and
    /// display the comparison.
    /// </summary>
    public void SetData(DKArenaRankPlayerData data)
    {
        rank.text = data.rank.ToString();
        _uid = data.uid;
        CustomIconLoader.Instance.requestCustomIcon(icon, DB.UserData.GetPortraitIconPath(data.portrait), data.icon);
        LordTitlePayload.Instance.ApplyUserAvator(this.icon, data.lordTitleId, 2);
        userName.text = data.UserName;
        score.text = data.score.ToString();
        _score = data.score;
        string path = ConfigManager.inst.DB_DKArenaTitleReward.GetTitleImage(data.score);
        BuilderFactory.Instance.Build(title, path);
    }

    public void OnClickHandler()
    {
        RequestManager.inst.SendRequest("dragonKnight:getDkCompareInfo", Utils.Hash("opp_uid", _uid), OnGetUserDataCallBack, true);
    }

    /// <summary>
    /// On success, the local player fills the source side. The target user, alliance, dragon knight
    /// and equipment are read from the local DB by the stored uid. The target score comes from this
    /// row. Talent trees "1" to "3" come from the response's "talent" table when present.
    /// </summary>
    private void OnGetUserDataCallBack(bool success, object orgData)
    {
        if (success)
        {
            DB.UserDKArenaData result = DB.DBManager.inst.DB_DKArenaDB.GetCurrentData();
            DragonKnightPVPComparisonPopup.Parameter param = new DragonKnightPVPComparisonPopup.Parameter();
            param.source = PlayerData.inst.userData;
            param.sourceAlliance = PlayerData.inst.allianceData;
            param.sourceDK = PlayerData.inst.dragonKnightData;
            param.sourceEquipments = DB.DBManager.inst.GetInventory(BagType.DragonKnight).GetEquippedItemsByID(param.source.uid);
            param.sourceTalent1 = DB.DBManager.inst.DB_DragonKnightTalent.GetTalentTreeTalentCount(1);
            param.sourceTalent2 = DB.DBManager.inst.DB_DragonKnightTalent.GetTalentTreeTalentCount(2);
            param.sourceTalent3 = DB.DBManager.inst.DB_DragonKnightTalent.GetTalentTreeTalentCount(3);
            param.sourceScore = result.score;
            param.target = DB.DBManager.inst.DB_User.Get(_uid);
            param.targetAlliance = DB.DBManager.inst.DB_Alliance.Get(param.target.allianceId);
            param.targetDK = DB.DBManager.inst.DB_DragonKnight.Get(_uid);
            param.targetEquipments = DB.DBManager.inst.GetInventory(BagType.DragonKnight).GetEquippedItemsByID(param.target.uid);
            param.targetScore = this._score;

            // Runs when the comparison popup invokes it, clearing the third-party inventories used
            // for the opponent's equipment.
            param.callback = () =>
            {
                DB.DBManager.inst.GetInventory(BagType.DragonKnight).ClearThirdPartyInventory();
                DB.DBManager.inst.DB_Gems.ClearThirdPartyInventory();
            };
            Hashtable hashTable = orgData as Hashtable;
            if (hashTable != null && hashTable.ContainsKey("talent"))
            {
                Hashtable data = hashTable["talent"] as Hashtable;
                if (data != null)
                {
                    DB.DatabaseTools.UpdateData(data, "1", ref param.targetTalent1);
                    DB.DatabaseTools.UpdateData(data, "2", ref param.targetTalent2);
                    DB.DatabaseTools.UpdateData(data, "3", ref param.targetTalent3);
                }                
            }

            UIManager.inst.OpenPopup("DragonKnight/DragonKnightPVPComparisonPopup", param);
        }

    }

    /// <summary>
    /// Releases only the title texture built in SetData.
    /// </summary>
    public void Dispose()
    {
        BuilderFactory.Instance.Release(this.title);
    }
}

/// <summary>
/// One leaderboard entry. score starts at 1000, so an entry whose "score" key is absent or null
/// shows 1000.
/// </summary>
public class DKArenaRankPlayerData
{
    public int rank = 0;
    public long uid = 0;
    public string name;
    public string icon;
    public int portrait;
    public string alliance;
    public long score = 1000;
    public int lordTitleId;
    /// <summary>
    /// Adds the alliance tag in brackets when present: alliance "Tag" and name "Knight" give
    /// "[Tag]Knight".
    /// </summary>
    public string UserName
    {
        get
        {
            if (!string.IsNullOrEmpty(this.alliance))
                return "[" + alliance + "]" + this.name;
            else
                return this.name;
        }
    }

    /// <summary>
    /// Each key is optional. Numbers are read through ToString and TryParse, so a present but
    /// unparsable value sets its field to 0, including score, rather than keeping the default.
    /// </summary>
    public void Decode(object orgs)
    {
        string temp = string.Empty;
        Hashtable data = orgs as Hashtable;
        if (data.ContainsKey("uid") && data["uid"] != null)
        {
            temp = data["uid"].ToString();
            long.TryParse(temp, out uid);
        }
        if (data.ContainsKey("portrait") && data["portrait"] != null)
        {
            temp = data["portrait"].ToString();
            int.TryParse(temp, out portrait);
        }
        if (data.ContainsKey("lord_title") && data["lord_title"] != null)
        {
            temp = data["lord_title"].ToString();
            int.TryParse(temp, out lordTitleId);
        }
        if (data.ContainsKey("icon") && data["icon"] != null)
        {
            icon = data["icon"].ToString();
        }
        if (data.ContainsKey("name") && data["name"] != null)
        {
            name = data["name"].ToString();
        }
        if (data.ContainsKey("alliance") && data["alliance"] != null)
        {
            alliance = data["alliance"].ToString();
        }
        if (data.ContainsKey("score") && data["score"] != null)
        {
            temp = data["score"].ToString();
            long.TryParse(temp, out score);
        }
    }
}
