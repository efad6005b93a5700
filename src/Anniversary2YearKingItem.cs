/*
 * Renders one championship slot card: holder name, alliance symbol, portrait, worship count, a
 * challenge button with its cooldown countdown, and a final-round finish timer. The arena calls
 * SetIndex and then one of two SetData overloads. Once the event has started, SetIndex subscribes
 * to payload updates and the per-second tick; these re-read the slot through OnDataChange and
 * count the local timers down. OnWorkship and OnChallenge check king status and stronghold level,
 * then either call the payload or open the detail popup. When a running final-round slot timer
 * reaches zero, Update issues one refetch on the next frame.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using UI;

public class Anniversary2YearKingItem : MonoBehaviour
{
    /// <summary>
    /// Portraits are loaded from this prefix joined with the slot's Portrait value.
    /// </summary>
    public const string IMAGE_PREFIX = "Texture/Hero/player_portrait_";
    public UILabel title;
    public UILabel userName;
    public UITexture playerIcon;
    public GameObject worshipBt;
    public GameObject benefitBt;
    public AllianceSymbol symbol;
    public UILabel worshipCount;
    public UILabel tip;
    /// <summary>
    /// Seconds left on the challenge cooldown. CalculateTime sets it, each tick lowers it by one,
    /// and RefreshTime clamps it at 0.
    /// </summary>
    private long remainTime = 0L;

    public UILabel timeLabel;
    public GameObject challengeBt;
    /// <summary>
    /// Starts at -1 so the first info-only SetData always draws; after that it redraws only when
    /// the slot number changes.
    /// </summary>
    private int _slotIndex = -1;
    private long _index = 0;

    public GameObject timeContent;
    public UILabel finalTime;
    public GameObject successGo;

    private AnniversaryManager.AnniversarySlotData _slotData;
    private AnniversaryChampionMainInfo _mainInfo;
    private int _worshipRemain = 0;

    /// <summary>
    /// Armed by SetData only in the final round while the slot's RemainTime is positive;
    /// RefreshFinalTime turns it into a single needFetchData request when that time runs out.
    /// </summary>
    private bool hasRemainTime = false;
    private bool needFetchData = false;

    public void SetIndex(long index)
    {
        _index = index;
        // Subscribes only once the event has started. AddEventHandler removes first, so repeated
        // SetIndex calls still leave one subscription.
        if (Anniversary2YearKingsPayload.Instance.IsStart(_index))
        {
            AddEventHandler();
        }
    }

    /// <summary>
    /// Returns false when the payload isn't ready or the slot is finished, and true in the final
    /// round. Otherwise it is true once oldEndTime is within the unchange window, read here as raw
    /// seconds and 1800 by default: with 1500 s left it returns true, with 2000 s left false.
    /// </summary>
    private bool CanShowSlotTime()
    {
        if (Anniversary2YearKingsPayload.Instance.IsReady())
        {
            if (_slotData != null)
            {
                if (_slotData.IsFinish())
                {
                    return false;
                }
            }
            if (Anniversary2YearKingsPayload.Instance.CurrentActivity.IsFinalRound())
            {
                return true;
            }
            long tcoutTime = 1800;
            GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_end_unchange_time");
            if (data != null)
            {
                tcoutTime = data.ValueLong;
            }
            long remainTime = Anniversary2YearKingsPayload.Instance.CurrentActivity.oldEndTime - NetServerTime.inst.ServerTimestamp;
            if (remainTime <= tcoutTime)
            {
                return true;
            }
        }
        return false;
    }

    public void SetData(AnniversaryManager.AnniversarySlotData data, AnniversaryChampionMainInfo info)
    {
        // The previous slot is kept so the portrait reload at the end can be skipped when the
        // holder is unchanged.
        AnniversaryManager.AnniversarySlotData oldData = _slotData;
        _slotData = data;
        if (timeContent != null)
        {
            Utils.SetActive(timeContent, CanShowSlotTime());
        }
        if (successGo != null)
        {
            Utils.SetActive(successGo, _slotData.IsFinish());
        }
        // Both flags are reset on each SetData, so a redraw after a refetch re-arms the fetch only
        // if the final-round timer is still positive.
        hasRemainTime = false;
        needFetchData = false;
        if (Anniversary2YearKingsPayload.Instance.IsReady())
        {
            if (Anniversary2YearKingsPayload.Instance.CurrentActivity.IsFinalRound())
            {
                if (_slotData.RemainTime > 0)
                    hasRemainTime = true;
            }
        }
        // The cooldown is recalculated before RefreshTime so the button label and its enabled
        // state use the new value.
        CalculateTime(data.Slot);
        RefreshTime();

        long spotId = 6000000000;
        // Uids above this threshold are drawn by the info-only overload, which redraws only if the
        // slot number differs from _slotIndex.
        if (_slotData.Uid > spotId)
        {
            SetData(info, data.Slot);
            return;
        }

        // The symbol stays hidden unless the slot has an alliance tag.
        NGUITools.SetActive(symbol.gameObject, false);
        if (!string.IsNullOrEmpty(data.AllianceTag))
        {
            NGUITools.SetActive(symbol.gameObject, true);
            symbol.SetSymbols(data.AllianceSymbol);
        }

        _slotIndex = data.Slot;
        title.text = info.LocalName;
        _mainInfo = info;

        userName.text = _slotData.Name;
        Color color = new Color(1, 1, 0.92F);
        // The local player's own entry gets the second name colour.
        if (_slotData.Uid == PlayerData.inst.uid)
        {
            color = new Color(1, 0.8F, 0);
        }
        userName.color = color;
        worshipCount.text = Utils.FormatShortThousandsLong(data.WorshippedCount);
        if (benefitBt != null)
        {
            NGUITools.SetActive(benefitBt.gameObject, false);
            NGUITools.SetActive(tip.gameObject, false);
        }

        if (challengeBt != null)
        {
            NGUITools.SetActive(challengeBt.gameObject, false);
        }

        // A disallowed worship is greyed. An allowed one is restored to normal only while the
        // event is unfinished, so after the finish the button keeps its previous look.
        if (!CanWorkship())
        {
            GreyUtility.Grey(worshipBt);
        }
        else
        {
            if (!Anniversary2YearKingsPayload.Instance.IsFinish(_index))
            {
                GreyUtility.Normal(worshipBt);
            }
        }

        HideButtons();
        RefreshTime();

        string path = DB.UserData.GetPortraitIconPath(data.Portrait);
        // Same holder as the previous data: the portrait is not reloaded.
        if (oldData != null && oldData.Uid == _slotData.Uid)
        {
            return;
        }
        Utils.SetPortrait(playerIcon, IMAGE_PREFIX + data.Portrait);
    }

    void Update()
    {
        // The flag is cleared before fetching, so one run-out of the timer sends exactly one
        // request.
        if (needFetchData)
        {
            needFetchData = false;
            Anniversary2YearKingsPayload.Instance.FetchKingsData(_index);
        }
    }

    /// <summary>
    /// Re-reads data whenever the card is enabled; before the first slot SetData, _slotData is null
    /// and nothing happens.
    /// </summary>
    private void OnEnable()
    {
        OnDataChange();
    }
    public void Clear()
    {
        RemoveEventHandler();
    }

    private void AddEventHandler()
    {
        RemoveEventHandler();
        Oscillator.Instance.secondEvent += OnProcess;
        Anniversary2YearKingsPayload.Instance.OnDataUpdate += OnDataChange;
    }

    public void Refresh()
    {
        // Looks the stored slot up again in the payload and redraws; it does nothing before the
        // first slot SetData or when the payload has no entry for that slot.
        if (_slotData != null)
        {
            AnniversaryManager.AnniversarySlotData slotData = Anniversary2YearKingsPayload.Instance.GetSlotData(_slotData.Slot, _index);
            if (slotData != null)
            {
                SetData(slotData, _mainInfo);
            }
        }
    }

    private void OnDataChange()
    {
        if (_slotData != null)
        {
            AnniversaryManager.AnniversarySlotData slotData = Anniversary2YearKingsPayload.Instance.GetSlotData(_slotData.Slot, _index);
            if (slotData != null)
            {
                SetData(slotData, _mainInfo);
            }
        }
    }

    private void RemoveEventHandler()
    {
        Anniversary2YearKingsPayload.Instance.OnDataUpdate -= OnDataChange;
        // The tick handler is removed only while the Oscillator is available; the payload handler
        // is removed in every case.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnProcess;
        }
    }

    private void CalculateTime(int slotIndex)
    {
        // Before the start the cooldown is zero and the challenge button is disabled.
        if (!Anniversary2YearKingsPayload.Instance.IsStart(_index))
        {
            remainTime = 0;
            if (challengeBt != null)
            {
                UIButton btn = challengeBt.GetComponent<UIButton>();
                btn.isEnabled = false;
            }
            return;
        }
        _worshipRemain = NetServerTime.inst.ServerTimestamp % 86400;
        long oldTime = Anniversary2YearKingsPayload.Instance.GetChallengeTime(slotIndex, _index);
        int time = 30 * 60;

        GameConfigInfo gameConfig = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_attack_cd");
        if (gameConfig != null)
        {
            time = gameConfig.ValueInt;
        }

        // The cooldown is the configured value minus the time since the last challenge: with 1800
        // and a challenge 600 s ago it is 1200, and the button is disabled. Negative results are
        // left for RefreshTime to clamp and re-enable.
        remainTime = time - (NetServerTime.inst.ServerTimestamp - oldTime);
        if (remainTime > 0L)
        {
            if (challengeBt != null)
            {
                UIButton btn = challengeBt.GetComponent<UIButton>();
                btn.isEnabled = false;
            }
        }
    }

    /// <summary>
    /// The cooldown is lowered locally each second rather than recomputed from server time; SetData
    /// recomputes it through CalculateTime.
    /// </summary>
    private void OnProcess(int time)
    {
        remainTime--;
        _worshipRemain--;
        RefreshTime();
        RefreshFinalTime();
    }

    private void RefreshFinalTime()
    {
        if (Anniversary2YearKingsPayload.Instance.IsReady())
        {
            if (timeContent != null)
            {
                Utils.SetActive(timeContent, CanShowSlotTime());                
            }
            if (successGo != null)
            {
                Utils.SetActive(successGo, _slotData.IsFinish());
            }
            // While the slot's remaining time is positive the finish countdown is shown. At zero
            // the timer is hidden, the success marker follows IsFinish, and an armed card requests
            // a refetch.
            long time = _slotData.RemainTime;
            if (time > 0)
            {
                if (finalTime != null)
                {
                    finalTime.text = Utils.XLAT("event_anniversary_championship_finish_time_status", 0, Utils.FormatTime(time,false,false,true));
                }
            }
            else
            {
                if (hasRemainTime)
                {
                    needFetchData = true;
                    hasRemainTime = false;
                }
                if (successGo != null)
                {
                    Utils.SetActive(successGo, _slotData.IsFinish());
                }
                if (timeContent != null)
                {
                    Utils.SetActive(timeContent, false);
                }

            }
        }
    }

    private void RefreshTime()
    {
        // During the cooldown the label is the challenge text plus the remaining time. At zero it
        // clamps the cooldown, drops the time from the label and enables the button only if the
        // event has started and the slot is unfinished.
        string time = ScriptLocalization.Get("event_1_year_tournament_challenge_button", true) + " " + Utils.FormatTime(remainTime,false,false, true);
        if (remainTime <= 0)
        {
            remainTime = 0L;
            if (challengeBt != null)
            {
                UIButton btn = challengeBt.GetComponent<UIButton>();
                if (_slotData != null)
                {
                    btn.isEnabled = Anniversary2YearKingsPayload.Instance.IsStart(_index) && !_slotData.IsFinish();
                }
            }
            time = ScriptLocalization.Get("event_1_year_tournament_challenge_button", true);
        }
        if (timeLabel != null)
        {
            timeLabel.text = time;
        }
    }

    public void SetData(AnniversaryChampionMainInfo info, int slotIndex)
    {
        // The info-only view draws only when the slot number changes: localized name, zero
        // worships, greyed worship button, tip shown, default portrait. RefreshTime runs on every
        // call.
        if (_slotIndex != slotIndex)
        {
            CalculateTime(slotIndex);
            NGUITools.SetActive(symbol.gameObject, false);
            RefreshTime();
            _slotIndex = slotIndex;
            title.text = info.LocalName;
            _mainInfo = info;

            Color color = new Color(1, 1, 0.92F);
            userName.text = ScriptLocalization.Get("id_mysterious_troops_name", true);
            userName.color = color;
            worshipCount.text = "0";
            if (benefitBt != null)
            {
                NGUITools.SetActive(benefitBt.gameObject, false);
            }
            GreyUtility.Grey(worshipBt);
            if (tip != null)
            {
                NGUITools.SetActive(tip.gameObject, true);
            }

            SetDefaultIcon();
            HideButtons();
        }
        RefreshTime();
    }

    public void SysBenefit()
    {
    }

    public void OnWorkship()
    {
        if (_slotData == null)
        {
            return;
        }

        // Worshipping one's own slot is silently ignored.
        if (_slotData.Uid == PlayerData.inst.uid)
        {
            return;
        }

        int limit = 6;
        GameConfigInfo gameConfig = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_worship_city_level_limit");
        if (gameConfig != null)
        {
            limit = gameConfig.ValueInt;
        }

        // Below the configured stronghold level (6 by default) a toast names the required level
        // and no request is sent.
        if (PlayerData.inst.CityData.mStronghold.mLevel < limit)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("0", limit + string.Empty);
            string con = ScriptLocalization.GetWithPara("toast_1_year_tournament_praise_level_low", param, true);
            UIManager.inst.toast.Show(con, null, 3.0f, false);
            return;
        }

        Anniversary2YearKingsPayload.Instance.Workship(_slotData.Slot, _index);
    }

    public void OnChallenge()
    {
        if (_slotData == null)
        {
            return;
        }

        // A player who already holds a slot can't challenge; the toast names the held title from
        // the config row keyed by that slot number.
        if (Anniversary2YearKingsPayload.Instance.IsKing())
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            long index = Anniversary2YearKingsPayload.Instance.GetKingSlot(PlayerData.inst.uid, _index);
            AnniversaryChampionMainInfo mainInfo = ConfigManager.inst.DB_AnniversaryChampionMain.GetData(index + string.Empty);         
            if (mainInfo != null)
            {
                param.Add("1", mainInfo.LocalName);
            }
            string con = ScriptLocalization.GetWithPara("toast_1_year_tournament_title_taken", param, true);
            UIManager.inst.toast.Show(con, null, 3.0f, false);
            return;
        }

        int limit = 6;
        GameConfigInfo gameConfig = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_challenge_level_min");
        if (gameConfig != null)
        {
            limit = gameConfig.ValueInt;
        }

        long myCityLevel = PlayerData.inst.CityData.mStronghold.mLevel;
        // The level gap is holder level minus own level. With holder 25, own 20 and a minimum of
        // 5, the gap is 5 >= 5 and the challenge is blocked. The gap test applies only to Uids
        // below the threshold; own level under the limit always blocks. Without the gap config the
        // minimum is 0, so any holder at or above one's own level blocks.
        long slotvalue = _slotData.CityLevel - myCityLevel;
        int value = 0;
        gameConfig = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_challenge_level_disc_min");
        if (gameConfig != null)
        {
            value = gameConfig.ValueInt;
        }
        if (myCityLevel < limit || (slotvalue >= value && _slotData.Uid < 6000000000))
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("1", limit + string.Empty);
            param.Add("2", value + string.Empty);
            string con = ScriptLocalization.GetWithPara("toast_1_year_tournament_level_too_low", param, true);
            UIManager.inst.toast.Show(con, null, 3.0f, false);
            return;
        }

        // The popup receives the slot, its config row, the slot number and the event index.
        AnniversaryKingDetailPopup.Parameter param1 = new AnniversaryKingDetailPopup.Parameter();
        param1.slotData = _slotData;
        param1.mainInfo = _mainInfo;
        param1.slotIndex = _slotIndex;
        param1.index = _index;
        UIManager.inst.OpenPopup("Anniversary/AnniversaryKingDetailPopup", param1);

    }

    private void SetDefaultIcon()
    {
        Utils.SetPortrait(playerIcon, string.Empty);
    }

    private void HideButtons()
    {
        if (challengeBt != null)
        {
            // Challenge is shown unless the slot is finished and is hidden on one's own slot
            // together with worship; benefit is always hidden.
            NGUITools.SetActive(challengeBt.gameObject, !_slotData.IsFinish());
        }
        if (_slotData.Uid == PlayerData.inst.uid)
        {
            NGUITools.SetActive(worshipBt.gameObject, false);
            if (challengeBt != null)
            {
                NGUITools.SetActive(challengeBt.gameObject, false);
            }

        }
        if (benefitBt != null)
        {
            NGUITools.SetActive(benefitBt.gameObject, false);
        }


        long workshipTime = Anniversary2YearKingsPayload.Instance.GetWorkshipTime(_slotData.Slot, _index);
        // Flooring to a multiple of 86400 gives the start of the current day, e.g. 100000 becomes
        // 86400. A worship after that hides the button, unless the event is finished and that
        // worship came before the event end.
        int time = NetServerTime.inst.ServerTimestamp / 86400;
        time *= 86400;
        if (workshipTime > time)
        {
            NGUITools.SetActive(worshipBt.gameObject, false);
            if (workshipTime < Anniversary2YearKingsPayload.Instance.GetEndTime(_index) && Anniversary2YearKingsPayload.Instance.IsFinish(_index))
            {
                NGUITools.SetActive(worshipBt.gameObject, true);
            }
        }

        long spotId = 6000000000;
        // Uids above the threshold never show the worship button.
        if (_slotData.Uid > spotId)
        {
            NGUITools.SetActive(worshipBt.gameObject, false);
        }
    }

    private bool CanWorkship()
    {
        // One's own slot can't be worshipped. Both remaining paths end in the same
        // stronghold-level test against the configured limit (6 if unset), so the worship-time
        // checks don't change the result.
        if (_slotData.Uid == PlayerData.inst.uid)
        {
            return false;
        }
        long workshipTime = Anniversary2YearKingsPayload.Instance.GetWorkshipTime(_slotData.Slot, _index);
        int time = NetServerTime.inst.ServerTimestamp / 86400;
        time *= 86400;
        if (workshipTime < time || (Anniversary2YearKingsPayload.Instance.IsFinish(_index) && workshipTime < Anniversary2YearKingsPayload.Instance.GetEndTime(_index)))
        {
            GameConfigInfo gameConfig = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_worship_city_level_limit");
            if (gameConfig != null)
            {
                return PlayerData.inst.CityData.mStronghold.mLevel >= gameConfig.ValueInt;
            }
        }
        int limit = 6;
        GameConfigInfo cfg = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_worship_city_level_limit");
        if (cfg != null)
        {
            limit = cfg.ValueInt;
        }

        long myCityLevel = PlayerData.inst.CityData.mStronghold.mLevel;

        if (myCityLevel < limit)
        {
            return false;
        }

        return true;
    }
}
