/*
 * Drives the second-year championship arena panel, which lists the ranked king slots and a
 * countdown description for the event chosen by the index from SetIndex. Show subscribes to the
 * payload's data-update event and the per-second tick, then either requests king data or redraws
 * straight away. The payload update runs UpdateUI, which hands each slot item its live slot data
 * or just its config row. Each tick runs RefreshTime, which rewrites the description, leaves the
 * dialog once the event has ended and refetches once after the old end time has passed. Hide and
 * Dispose unsubscribe and clear every item.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UI;

public class Anniversary2YearKingArena : MonoBehaviour
{
    public AnniversaryKingItem[] kings;
    public Anniversary2YearKingItem[] kings2Year;
    /// <summary>
    /// Set in OnDestroy so that a data update arriving after destruction returns early instead of
    /// touching destroyed labels.
    /// </summary>
    private bool _isDesroy = false;
    public UILabel desc;

    /// <summary>
    /// Becomes true only when UpdateUI runs against a ready payload; until then Refresh requests
    /// data instead of redrawing.
    /// </summary>
    private bool _isInit = false;
    private long _index = 0;
    private bool hasRemainTime = false;
    private bool needFetchData = false;

    /// <summary>
    /// The stored index is passed to every payload lookup, fetch and leaderboard request, so it
    /// must be set before Show.
    /// </summary>
    public void SetIndex(long index)
    {
        _index = index;
    }
    private void Refresh()
    {
        // The first Show only fetches; the payload's OnDataUpdate then calls UpdateUI, which sets
        // _isInit so later Shows redraw directly.
        if (!_isInit)
        {
            Anniversary2YearKingsPayload.Instance.FetchKingsData(_index);
        }
        else
        {
            UpdateUI();
        }
    }
    public void Show()
    {
        NGUITools.SetActive(gameObject, true);
        // The kick-out flag is consumed once: it is cleared and RemovePoint(1) is called before
        // the handlers are attached.
        if (Anniversary2YearKingsPayload.Instance.KickOut)
        {
            Anniversary2YearKingsPayload.Instance.KickOut = false;
            Anniversary2YearKingsPayload.Instance.RemovePoint(1);
        }
        // Removing before adding keeps a single subscription across repeated Show calls; a second
        // one would run UpdateUI and RefreshTime twice per event.
        RemoveEventHandler();
        AddEventHandler();
        Refresh();
    }

    public void Hide()
    {
        NGUITools.SetActive(gameObject, false);
        RemoveEventHandler();
    }

    private void UpdateUI()
    {
        if (_isDesroy)
        {
            return;
        }
        // Nothing is drawn and _isInit stays false while the payload is not ready; the next
        // OnDataUpdate retries.
        if (!Anniversary2YearKingsPayload.Instance.IsReady())
        {
            return;
        }
        _isInit = true;
        RefreshTime();
        for (int i = 0; i < kings2Year.Length; i++)
        {
            // Slots and config rows are 1-based, so item 0 shows slot 1 and config key "1", and
            // item 2 shows slot 3 with key "3".
            int slot = i + 1;
            AnniversaryManager.AnniversarySlotData sData = Anniversary2YearKingsPayload.Instance.GetSlotData(slot, _index);
            AnniversaryChampionMainInfo mData = ConfigManager.inst.DB_AnniversaryChampionMain.GetData((i + 1).ToString());
            kings2Year[i].SetIndex(_index);
            // Both present gives the live slot view, config only gives the info-only view, and a
            // missing config row leaves the item as it was.
            if (sData != null && mData != null)
            {
                kings2Year[i].SetData(sData, mData);
            }
            else if (mData != null)
            {
                kings2Year[i].SetData(mData, slot);
            }
        }
    }

    public void OnShowWorkshipLeaderBorad()
    {
        // Requests the worship leaderboard for the current event index, ranks 1 through 100, with
        // kingdoms shown; the title is localized here while the header and tip are passed as keys.
        LeaderBoardDetailDlg.LeaderBoardDetailDlgParamer paramer = new LeaderBoardDetailDlg.LeaderBoardDetailDlgParamer();
        paramer.method = "AnniversaryActivity:getLeaderboard";
        Hashtable param = new Hashtable();
        param.Add("name", "worship");
        param.Add("from", 1);
        param.Add("id", _index);
        param.Add("to", 100);
        paramer.param = param;
        paramer.title = I2.Loc.ScriptLocalization.Get("leaderboards_uppercase_worship_title", true);        paramer.headerTitle = "leaderboards_uppercase_worship";        paramer.tip = "leaderboards_uppercase_worship_self";        paramer.isShowKingdom = true;
        string dlgName = "LeaderBoard/WorldLeaderBoardDetailDlg";
        UIManager.inst.OpenDlg(dlgName, paramer, true, true, true);
    }

    public void OnShowChallengeLeaderBorad()
    {

        // Same request as the worship board but for the "challenge" leaderboard.
        LeaderBoardDetailDlg.LeaderBoardDetailDlgParamer paramer = new LeaderBoardDetailDlg.LeaderBoardDetailDlgParamer();
        paramer.method = "AnniversaryActivity:getLeaderboard";
        Hashtable param = new Hashtable();
        param.Add("name", "challenge");
        param.Add("from", 1);
        param.Add("id", _index);
        param.Add("to", 100);
        paramer.param = param;
        paramer.isShowKingdom = true;
        paramer.title = I2.Loc.ScriptLocalization.Get("leaderboards_uppercase_challenge_title", true);        paramer.headerTitle = "leaderboards_uppercase_challenge";        paramer.tip = "leaderboards_uppercase_challenge_self";
        string dlgName = "LeaderBoard/WorldLeaderBoardDetailDlg";
        UIManager.inst.OpenDlg(dlgName, paramer, true, true, true);
    }

    public void OnShowFinalRoundLeaderBorad()
    {
        // The final-round ranking dialog receives only the event index.
        Anniversary2YearFinalRoundLeaderbroadDlg.Parameter param = new Anniversary2YearFinalRoundLeaderbroadDlg.Parameter();
        param.index = _index;
        UIManager.inst.OpenDlg("Anniversary/2ndAnniversaryOccupyRankDlg", param, true, true, true);
    }

    private void OnDestroy()
    {
        _isDesroy = true;
    }

    public void Dispose()
    {
        RemoveEventHandler();
    }

    /// <summary>
    /// Records that the pre-start text was shown, so the first tick after the start refreshes every
    /// item once and they leave their pre-start state.
    /// </summary>
    private bool _flag = false;

    private void RefreshTime()
    {
        long startTime = Anniversary2YearKingsPayload.Instance.GetStartTime(_index);
        // Before the start only the opening time is shown; nothing else in this method runs.
        if (startTime > NetServerTime.inst.ServerTimestamp)
        {
            long startTime1 = Anniversary2YearKingsPayload.Instance.GetStartTime(_index);
            desc.text = Utils.XLAT("event_2_year_tournament_open_spot_description", "0", Utils.FormatTimeToUTC(startTime1));
            _flag = true;
            return;
        }

        long endtime = Anniversary2YearKingsPayload.Instance.GetEndTime(_index);
        // Once the event's end time has passed, the panel backs out to the previous dialog on
        // every tick that reaches here.
        if (endtime < NetServerTime.inst.ServerTimestamp)
        {
            UIManager.inst.BackToPreDlg(null, null);
            return;
        }
        if (_flag)
        {
            _flag = false;
            for (int i = 0; i < kings2Year.Length; i++)
            {
                kings2Year[i].Refresh();
            }
        }

        // The description countdown runs to the payload's oldEndTime, not to GetEndTime(_index).
        long remainTime = Anniversary2YearKingsPayload.Instance.CurrentActivity.oldEndTime - NetServerTime.inst.ServerTimestamp;

        if (remainTime > 0L)
        {
            hasRemainTime = true;
            string timeString = Utils.FormatTime(remainTime, true, true, true);
            Dictionary<string, string> param = new Dictionary<string, string>();
            // Defaults are in minutes, minutes and hours; the config values are seconds and are
            // converted below.
            int unchange = 30;//分
            int delayone = 60;
            int delaytwo = 4;//时

            GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_end_unchange_time");
            if (data != null)
            {
                // Integer division truncates, so 1800 s gives 30 minutes and 90 s gives 1; below,
                // 14400 s gives 4 hours.
                unchange = data.ValueInt / 60;
            }

            data = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_end_delay_time");
            if (data != null)
            {
                delayone = data.ValueInt / 60;
            }

            data = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_end_delay_time_max");
            if (data != null)
            {
                delaytwo = data.ValueInt / 3600;
            }

            param.Add("1", timeString);
            param.Add("2", unchange.ToString());
            param.Add("3", delayone.ToString());
            param.Add("4", delaytwo.ToString());

            string key = "event_1_year_tournament_description";
            // The final round or a changed old end time switches to the finish-time text, which
            // takes the same four parameters.
            if (NeedChangeKey())
            {
                key = "event_anniversary_championship_finish_time_description";
            }
            desc.text = ScriptLocalization.GetWithPara(key, param, true);
        }
        else
        {
            // Past oldEndTime: if the event end has also passed, leave the dialog; otherwise the
            // refetch check below applies.
            long remaintime = Anniversary2YearKingsPayload.Instance.GetEndTime(_index) - NetServerTime.inst.ServerTimestamp;
            if (remaintime <= 0)
            {
                UIManager.inst.BackToPreDlg(null, null);
            }
            else
            {
                // hasRemainTime is armed while the countdown is positive. The first tick at least
                // two seconds past oldEndTime triggers one refetch and disarms it, so later ticks
                // don't repeat the request.
                if (hasRemainTime && remainTime < -1L)
                {
                    hasRemainTime = false;
                    Anniversary2YearKingsPayload.Instance.FetchKingsData(_index);
                }
            }
        }
    }

    private bool NeedChangeKey()
    {
        if (Anniversary2YearKingsPayload.Instance.CurrentActivity.IsFinalRound())
        {
            return true;
        }
        if (Anniversary2YearKingsPayload.Instance.CurrentActivity.oldTimeChange)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The tick argument is ignored; every secondEvent tick reruns RefreshTime.
    /// </summary>
    private void OnProcess(int time)
    {
        RefreshTime();
    }

    private void AddEventHandler()
    {
        Anniversary2YearKingsPayload.Instance.OnDataUpdate += UpdateUI;
        Oscillator.Instance.secondEvent += OnProcess;
    }


    /// <summary>
    /// Clearing each item also drops that item's own payload and tick subscriptions.
    /// </summary>
    private void RemoveEventHandler()
    {
        Oscillator.Instance.secondEvent -= OnProcess;
        Anniversary2YearKingsPayload.Instance.OnDataUpdate -= UpdateUI;
        for (int i = 0; i < kings2Year.Length; i++)
        {
            kings2Year[i].Clear();
        }
    }
}
