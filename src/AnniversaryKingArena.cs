/*
 * Shows the tournament king slots. Show activates the panel, clears the kick-out red point and
 * calls Refresh. The first Refresh asks AnniversaryManager to fetch king data, and UpdateUI runs
 * when the manager raises OnDataUpdate. UpdateUI marks the panel initialized, redraws the
 * countdown, re-subscribes and fills every king item. While subscribed, the per-second Oscillator
 * event refreshes the countdown. Hide, OnDisable and Dispose remove both handlers and clear the
 * items.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using I2.Loc;

public class AnniversaryKingArena : MonoBehaviour
{
    public AnniversaryKingItem[] kings;

    /// <summary>
    /// Set in OnDestroy so that a data update arriving afterwards does not touch destroyed UI.
    /// </summary>
    private bool _isDesroy = false;
    public UILabel desc;
    /// <summary>
    /// False until the first UpdateUI; after that, Refresh redraws from cached data instead of
    /// fetching again.
    /// </summary>
    bool _isInit = false;

    void Refresh()
    {
        if (!_isInit)
        {
            // The fetched data arrives through OnDataUpdate, which OnEnable subscribed when Show
            // activated the object.
            AnniversaryManager.Instance.FetchKingsData();
        }
        else
        {
            UpdateUI();
        }
    }

    public void Show()
    {
        NGUITools.SetActive(this.gameObject, true);
        if (AnniversaryManager.Instance.KickOut)
        {
            AnniversaryManager.Instance.KickOut = false;
            AnniversaryManager.Instance.RemovePoint((int)LocalNotifyType.AnniversaryArina);
        }
        Refresh();
    }
    public void Hide()
    {
        NGUITools.SetActive(this.gameObject, false);
        RemoveEventHandler();
    }

    void UpdateUI()
    {
        if (_isDesroy)
            return;
        _isInit = true;
        RefreshTime();
        // Removing first keeps one subscription even though OnEnable may already have added one;
        // this also clears every king item before it is refilled.
        RemoveEventHandler();
        AddEventHandler();       
        for (int i = 0; i < kings.Length; i++)
        {
            // Slots are numbered from 1, and the config is keyed by the same number as a string;
            // for example, kings[0] maps to slot 1 and config key "1".
            int slotIndex = i + 1;
            AnniversaryManager.AnniversarySlotData slotData = AnniversaryManager.Instance.GetSlotData(slotIndex);
            AnniversaryChampionMainInfo info = ConfigManager.inst.DB_AnniversaryChampionMain.GetData((i + 1).ToString());
            // An occupied slot uses the slot data together with the config; a slot with config
            // only is drawn as empty; a missing config leaves the item untouched.
            if (slotData != null && info != null)
            {
                kings[i].SetData(slotData, info);
            }
            else if (info != null)
            {
                kings[i].SetData(info, slotIndex);
            }
        }
    }

    public void OnShowWorkshipLeaderBorad()
    {
        LeaderBoardDetailDlg.LeaderBoardDetailDlgParamer param = new LeaderBoardDetailDlg.LeaderBoardDetailDlgParamer();
        param.method = "anniversary:getLeaderboard";
        Hashtable t = new Hashtable();
        t.Add("name", "worship");
        t.Add("from", 1);
        // The leaderboard request asks for ranks 1 through 100.
        t.Add("to", 100);
        param.param = t;
        param.title = ScriptLocalization.Get("leaderboards_uppercase_worship_title", true);
        param.headerTitle = "leaderboards_uppercase_worship";
        param.tip = "leaderboards_uppercase_worship_self";
        param.isShowKingdom = true;
        string path = "LeaderBoard/WorldLeaderBoardDetailDlg";
        UIManager.inst.OpenDlg(path, param, true, true, true);
    }

    public void OnShowChallengeLeaderBorad()
    {
        LeaderBoardDetailDlg.LeaderBoardDetailDlgParamer param = new LeaderBoardDetailDlg.LeaderBoardDetailDlgParamer();
        param.method = "anniversary:getLeaderboard";
        Hashtable t = new Hashtable();
        t.Add("name", "challenge");
        t.Add("from", 1);
        t.Add("to", 100);
        param.param = t;
        param.isShowKingdom = true;
        param.title = ScriptLocalization.Get("leaderboards_uppercase_challenge_title", true);
        param.headerTitle = "leaderboards_uppercase_challenge";
        param.tip = "leaderboards_uppercase_challenge_self";
        string path = "LeaderBoard/WorldLeaderBoardDetailDlg";
        UIManager.inst.OpenDlg(path, param, true, true, true);
    }

    void OnDestroy()
    {
        _isDesroy = true;
    }

    public void Dispose()
    {
        RemoveEventHandler();
    }
    void OnDisable()
    {
        RemoveEventHandler();
    }
    void OnEnable()
    {
        AddEventHandler();
    }
    void RefreshTime()
    {
        // Before the event starts, the static open-spot text is shown instead of a countdown.
        if (!AnniversaryManager.Instance.IsStart())
        {
            desc.text = ScriptLocalization.Get("event_1_year_tournament_open_spot_description", true);
            return;
        }
        // Remaining seconds to the end; zero or less leaves the description unchanged.
        int countTime = AnniversaryManager.Instance.EndTime - NetServerTime.inst.ServerTimestamp;
        if (countTime > 0)
        {
            string time = Utils.FormatTime(countTime, true, true, true);
            Dictionary<string, string> parms = new Dictionary<string, string>();
            var defaultTime = 30; //默认半小时
            var delayTime = 60;//默认1小时
            GameConfigInfo gameConfigInfo = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_end_unchange_time");
            if (null != gameConfigInfo)
                defaultTime = gameConfigInfo.ValueInt / 60;
            gameConfigInfo = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_end_delay_time");
            if (null != gameConfigInfo)
                delayTime = gameConfigInfo.ValueInt / 60;
            parms.Add("1", time);
            parms.Add("2", defaultTime.ToString());
            parms.Add("3", delayTime.ToString());
            desc.text = ScriptLocalization.GetWithPara("event_1_year_tournament_description", parms, true);
        }
    }
    void OnProcess(int time)
    {
        RefreshTime();
    }
    void AddEventHandler()
    {
        AnniversaryManager.Instance.OnDataUpdate += UpdateUI;
        Oscillator.Instance.secondEvent += OnProcess;
    }

    void RemoveEventHandler()
    {
        Oscillator.Instance.secondEvent -= OnProcess;
        AnniversaryManager.Instance.OnDataUpdate -= UpdateUI;
        for (int i = 0; i < kings.Length; i++)
        {
            kings[i].Clear();
        }
    }
}
