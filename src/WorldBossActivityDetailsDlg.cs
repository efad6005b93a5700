/*
 * A dialog for the world boss event that shows a countdown, reward icons, and one of two layouts.
 * Before the event it shows a banner with ranking buttons; during the event it shows a live boss
 * panel with damage and rank. The layout is chosen on every refresh, by whether
 * worldBoss.IsStart() holds and whether the payload's BossInfoReady is non-zero. OnShow subscribes
 * to second ticks, boss DB changes and payload data arrivals, then builds the UI; _Hide removes
 * those subscriptions and stops pending delayed requests. When the countdown reaches one second, a
 * delayed request runs: for the next activity time during the event, or for boss data before it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using I2.Loc;

public class WorldBossActivityDetailsDlg : global::UI.Dialog
{
    /// <summary>
    /// Carries the boss record. When a parameter is passed, its record takes precedence over the
    /// payload's copy.
    /// </summary>
    public class Parameter : Dialog.DialogParameter
    {
        public KingdomBossData bossDBInfo;
    }

    public UILabel cdCountDown;
    public UILabel challengeDes;

    public UILabel awardIntroduce;
    public UILabel harmAward;
    public UILabel rankAward;
    public UILabel killAward;
    public UILabel auctionAward;

    public UILabel viewRank;
    public UILabel viewRankInPro;

    public UILabel viewRankRewards;
    public UILabel viewRankRewardsInPro;
    public UILabel title;

    public UITexture bossBanner;
    public UITexture bossPortrait;

    public UITexture damageAwardImage;
    public UITexture rankAwardImage;
    public UITexture killIAwardmage;
    public UITexture auctionAwardImage;

    public GameObject bossInfo;
    public UILabel bossName;
    public UILabel bossHP;
    public UILabel bossExp;
    public UILabel myDamage;
    public UILabel myRank;
    public UILabel totalDamage;
    public UILabel description;
    public UILabel attackBtnLabel;
    public UISlider slider;
    public GameObject buttonGroup;

    public UIButton viewRankBtn;
    public UIButton attackBtn;
    public UIButton rankRewardBtn;

    /// <summary>
    /// Placeholder shown in place of an unknown rank or boss level.
    /// </summary>
    private string DEFAULT_RANK = "--";

    private int damage;
    private int rank;

    /// <summary>
    /// Delays in seconds for Utils.ExecuteInSecs. Three seconds is used before requesting boss data
    /// once the pre-event countdown ends; one second before requesting the next activity time.
    /// </summary>
    private const int REQUEST_DELAY_THREE = 3;
    private const int REQUEST_DELAY_ONE = 1;

    private const string BOSS_BANNER_PATH = "Texture/AllianceBoss/world_boss";
    private const string BOSS_PORTRAIT_PATH = "Texture/AllianceBoss/kingdom_boss_01";
    private const string DAMAGE_AWARD_PATH = "Texture/ItemIcons/item_gve_kill_chest_6";
    private const string KILL_AWARD_PATH = "Texture/ItemIcons/item_gve_kill_chest_6";
    private const string AUCTION_AWARD_PATH = "Texture/ItemIcons/icon_iap_gold2";

    private KingdomBossData bossDBInfo;
    private Coroutine secondRequestCo;
    private Coroutine requestCoroutine;
    private Coroutine requestActivityTimeCo;

    private void UpdateLabels()
    {
        title.text = Utils.XLAT("event_kingdom_giant_title");
        harmAward.text = Utils.XLAT("event_kingdom_giant_damage_rewards");
        rankAward.text = Utils.XLAT("event_kingdom_giant_ranking_rewards_subtitle");
        killAward.text = Utils.XLAT("event_kingdom_giant_kill_rewards");
        auctionAward.text = Utils.XLAT("event_kingdom_giant_gold_rewards");

        viewRank.text = Utils.XLAT("leaderboards_uppercase_damage_rankings");
        awardIntroduce.text = Utils.XLAT("id_uppercase_rewards");
        viewRankRewards.text = Utils.XLAT("event_ranking_rewards_name");
    }

    /// <summary>
    /// The timer is updated first, so the countdown text is set before the layout is chosen.
    /// </summary>
    private void UpdateUI()
    {
        UpdateTimer();
        UpdateLabels();
        UpdateSpecificContent();
        LoadAwardsTextures();
    }

    /// <summary>
    /// The damage, rank and kill images all load DAMAGE_AWARD_PATH; only the auction image uses its
    /// own path.
    /// </summary>
    private void LoadAwardsTextures()
    {
        BuilderFactory.Instance.HandyBuild(damageAwardImage, DAMAGE_AWARD_PATH, null);
        BuilderFactory.Instance.HandyBuild(rankAwardImage, DAMAGE_AWARD_PATH, null);
        BuilderFactory.Instance.HandyBuild(killIAwardmage, DAMAGE_AWARD_PATH, null);
        BuilderFactory.Instance.HandyBuild(auctionAwardImage, AUCTION_AWARD_PATH, null);
    }

    private void UpdateSpecificContent()
    {
        // The live layout needs both conditions. An event that has started while the payload is
        // not yet ready still shows the pre-event banner.
        if (ActivityManager.Intance.worldBoss.IsStart() && WorldBossActivityPayload.Instance.BossInfoReady != 0)
        {
            bossBanner.gameObject.SetActive(false);
            viewRankBtn.gameObject.SetActive(false);
            rankRewardBtn.gameObject.SetActive(false);
            challengeDes.gameObject.SetActive(false);

            UpdateBossInfo(true);
        }
        else
        {
            bossBanner.gameObject.SetActive(true);
            BuilderFactory.Instance.HandyBuild(bossBanner, BOSS_BANNER_PATH, null);
            viewRankBtn.gameObject.SetActive(true);
            rankRewardBtn.gameObject.SetActive(true);
            challengeDes.gameObject.SetActive(true);
            challengeDes.text = Utils.XLAT("event_kingdom_giant_description");

            UpdateBossInfo(false);
        }
    }

    private void UpdateBossInfo(bool active)
    {
        // The boss panel and its buttons are shown only in the live layout.
        bossInfo.gameObject.SetActive(active);
        buttonGroup.SetActive(active);
        if (active)
        {
            // Attack is enabled only when the payload reports boss info as ready.
            if (WorldBossActivityPayload.Instance.BossInfoReady == 0)
                attackBtn.isEnabled = false;
            else
                attackBtn.isEnabled = true;
        }

        if (active)
        {
            UpdateBossDetails();
        }
    }

    private void UpdateBossDetails()
    {
        Dictionary<string, string> pram = new Dictionary<string, string>();
        attackBtnLabel.text = Utils.XLAT("pve_monster_uppercase_attack");
        viewRankInPro.text = Utils.XLAT("leaderboards_uppercase_damage_rankings");
        viewRankRewardsInPro.text = Utils.XLAT("event_ranking_rewards_name");

        // Real values need both a boss record and the ready flag; otherwise the else branch fills
        // in placeholders.
        if (bossDBInfo != null && WorldBossActivityPayload.Instance.BossInfoReady != 0)
        {
            BuilderFactory.Instance.HandyBuild(bossPortrait, BOSS_PORTRAIT_PATH, null);
            var info = ConfigManager.inst.DB_KingdomBoss.GetItem(bossDBInfo.bossId);
            if (info != null)
            {
                var bossLevel = info.BossLevel;
                bossName.text = Utils.XLAT("id_lv") + info.BossLevel + " " + info.LocalName;
                // The first unit entry's value becomes the minimum attack, which is inserted into
                // the description as parameter "0".
                var units = info.Units.GetUnitList()[0];
                int attackMin = units.value;
                pram.Clear();
                pram.Add("0", attackMin.ToString());
                description.text = ScriptLocalization.GetWithPara("event_kingdom_giant_damage_description", pram);
            }

            // IsPayloadNull is set when the last server reply lacked damage, so the panel shows
            // zero damage, rank "--" and zero total damage.
            if (WorldBossActivityPayload.Instance.IsPayloadNull)
            {
                myDamage.text = Utils.XLAT("leaderboards_your_damage") + "0";
                myRank.text = Utils.XLAT("leader_board_rank") + DEFAULT_RANK;
                pram.Clear();
                pram.Add("0", "0");
                totalDamage.text = ScriptLocalization.GetWithPara("event_kingdom_giant_damage_status", pram);
            }
            else
            {
                myDamage.text = Utils.XLAT("leaderboards_your_damage") + WorldBossActivityPayload.Instance.Damage;
                myRank.text = Utils.XLAT("leader_board_rank") + WorldBossActivityPayload.Instance.Rank;
                pram.Clear();
                pram.Add("0", WorldBossActivityPayload.Instance.TotalDamage);
                totalDamage.text = ScriptLocalization.GetWithPara("event_kingdom_giant_damage_status", pram);
            }
        }
        else
        {
            BuilderFactory.Instance.HandyBuild(bossPortrait, BOSS_PORTRAIT_PATH, null, true);
            // Placeholder boss line: level "--", the localized giant name, full experience text,
            // and a full slider.
            bossName.text = (Utils.XLAT("id_lv") + DEFAULT_RANK + " " + Utils.XLAT("monster_event_kingdom_giant_name"));
            bossExp.text = "100%";
            slider.value = 1;
            myDamage.text = (Utils.XLAT("leaderboards_your_damage") + "0");
            myRank.text = (Utils.XLAT("leader_board_rank") + DEFAULT_RANK);
            pram.Clear();
            pram.Add("0", "0");
            totalDamage.text = ScriptLocalization.GetWithPara("event_kingdom_giant_damage_status", pram);
            pram.Clear();
            pram.Add("0", "0");
            description.text = ScriptLocalization.GetWithPara("event_kingdom_giant_damage_description", pram);
        }
    }

    public void OnSecond(int serverTime)
    {
        UpdateTimer();
    }

    private void OnActivityTimeReset(bool ret, object data)
    {
        WorldBossActivityPayload.Instance.NeedToRefreshActivityMainDlg = true;
        UpdateSpecificContent();
    }

    private void UpdateTimer()
    {
        // The same formatted time fills parameter "1", whether the text says the event finishes or
        // starts.
        string time = Utils.FormatTime(ActivityManager.Intance.worldBoss.RemainTime, true, false, true);
        Dictionary<string, string> pram = new Dictionary<string, string>();
        pram.Add("1", time);
        if (ActivityManager.Intance.worldBoss.IsStart() && WorldBossActivityPayload.Instance.BossInfoReady != 0)
        {
            cdCountDown.text = ScriptLocalization.GetWithPara("event_finishes_num", pram);
            // This check runs on every second tick. At exactly one second remaining, the next
            // activity time is requested one second later. The reply is decoded into worldBoss,
            // and then OnActivityTimeReset flags the main dialog and redraws. Only the latest
            // coroutine handle is kept.
            if (ActivityManager.Intance.worldBoss.RemainTime == 1)
            {
                requestActivityTimeCo = Utils.ExecuteInSecs(REQUEST_DELAY_ONE, () =>
                {
                    Hashtable postData = new Hashtable();
                    postData.Add("kingdom_id", PlayerData.inst.playerCityData.cityLocation.K);
                    WorldBossActivityPayload.Instance.RequestNextActivityTime(OnActivityTimeReset, postData);
                });
            }
        }
        else
        {
            cdCountDown.text = ScriptLocalization.GetWithPara("event_starts_num", pram);
            if (ActivityManager.Intance.worldBoss.RemainTime == 1)
            {
                // Before the event, boss data is requested three seconds after the countdown hits
                // one. The redraw then comes through OnRequestDataReceived.
                secondRequestCo = Utils.ExecuteInSecs(REQUEST_DELAY_THREE, () =>
                {
                    RequestData();
                });
            }
        }
    }

    public void OnViewRankBtnClicked()
    {
        LeaderBoardDetailDlg.LeaderBoardDetailDlgParamer detailParam = new LeaderBoardDetailDlg.LeaderBoardDetailDlgParamer();
        // Opens the damage leaderboard for the player's own kingdom, with the kingdom column and
        // its title hidden.
        detailParam.method = "WorldBoss:getRank";
        detailParam.title = ScriptLocalization.Get("leaderboards_uppercase_damage_rankings", true);
        detailParam.headerTitle = "id_uppercase_damage";
        detailParam.isShowKingdom = false;
        detailParam.param = Utils.Hash("kingdom_id", PlayerData.inst.playerCityData.cityLocation.K);
        detailParam.hideKingdomTitle = true;
        string dlgPath = "LeaderBoard/WorldLeaderBoardDetailDlg";
        UIManager.inst.OpenDlg(dlgPath, detailParam, true, true, true);
    }

    public void OnViewRankRwardsBtnClicked()
    {
        PitAllRewardPopup.Parameter param = new PitAllRewardPopup.Parameter();
        param.funcType = FuncType.KingdomBoss;
        UIManager.inst.OpenPopup("Pit/PitAllRewardPopup", param);
    }

    public void OnAttackBtnClicked()
    {
        if (bossDBInfo != null)
        {
            // When the boss's kingdom cannot be reached, a three-second toast is shown and the
            // dialog stays open.
            if (!MapUtils.CanGotoTarget(bossDBInfo.kingdomId))
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_target_different_kingdom"), null, 3f, true);
                return;
            }

            // The pending goto target is recorded before any map change.
            PVPMap.PendingGotoRequest = new Coordinate(bossDBInfo.kingdomId, bossDBInfo.Location.X, bossDBInfo.Location.Y);
            // When a map mode is already active, the map jumps straight to the boss. Otherwise a
            // cloud cover runs, the mode is set to Pit or PVP from the boss's kingdom, and then
            // the map moves.
            if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PitMode || GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.PVPMode)
            {
                PVPSystem.Instance.Map.GotoLocation(new Coordinate(bossDBInfo.kingdomId, bossDBInfo.Location.X, bossDBInfo.Location.Y), false);
            }
            else
            {
                UIManager.inst.Cloud.CoverCloud(() =>
                {
                    GameEngine.Instance.CurrentGameMode = MapUtils.IsPitWorld(bossDBInfo.kingdomId) ? GameEngine.GameMode.PitMode : GameEngine.GameMode.PVPMode;
                    PVPSystem.Instance.Map.GotoLocation(new Coordinate(bossDBInfo.kingdomId, bossDBInfo.Location.X, bossDBInfo.Location.Y), false);
                });
            }

            // Popups and this dialog close right after navigation is started; the cloud callback
            // may run after they are gone.
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
        }
    }

    /// <summary>
    /// Only replaces the stored record without redrawing; the next refresh uses it.
    /// </summary>
    private void OnDBUpdated(long bossID)
    {
        this.bossDBInfo = DBManager.inst.DB_KingdomBossDB.Get(bossID);
    }

    private void OnRequestedDataReceived()
    {
        UpdateTimer();
        UpdateSpecificContent();
    }

    private void RequestData()
    {
        Hashtable postData = new Hashtable();
        postData.Add("kingdom_id", PlayerData.inst.playerCityData.cityLocation.K);
        // No callback is passed; the UI refreshes through OnRequestDataReceived, which Decode
        // raises.
        WorldBossActivityPayload.Instance.RequestWorldBossData(null, postData);
    }

    /// <summary>
    /// Stops any pending delayed requests so they do not fire after the dialog hides.
    /// </summary>
    private void Release()
    {
        if (null != secondRequestCo)
        {
            Utils.StopCoroutine(secondRequestCo);
            secondRequestCo = null;
        }

        if (null != requestCoroutine)
        {
            Utils.StopCoroutine(requestCoroutine);
            requestCoroutine = null;
        }

        if (null != requestActivityTimeCo)
        {
            Utils.StopCoroutine(requestActivityTimeCo);
            requestActivityTimeCo = null;
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // These subscriptions use += and are paired with the -= in _Hide.
        Oscillator.Instance.secondEvent += OnSecond;
        DBManager.inst.DB_KingdomBossDB.onDataChanged += OnDBUpdated;
        WorldBossActivityPayload.Instance.OnRequestDataReceived += OnRequestedDataReceived;
        if (orgParam != null)
        {
            // Assumes any non-null parameter is a Parameter; the cast throws on any other type.
            var param = (Parameter)orgParam;
            bossDBInfo = param.bossDBInfo;
        }
        else if (WorldBossActivityPayload.Instance.BossInfoReady != 0)
        {
            bossDBInfo = WorldBossActivityPayload.Instance.BossDBInfo;
        }
        UpdateUI();
    }

    protected override void _Hide(UIControler.UIParameter orgParam)
    {
        base._Hide(orgParam);

        DBManager.inst.DB_KingdomBossDB.onDataChanged -= OnDBUpdated;
        WorldBossActivityPayload.Instance.OnRequestDataReceived -= OnRequestedDataReceived;
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
        Release();
    }
}
