/*
 * Binds one arena seat to the manager's slot data and keeps it current. SetData(slotData, info)
 * fills in a player-held seat. When the holder uid is above SPOT_UID it hands off to SetData(info,
 * slot), which draws the empty seat. Both overloads subscribe once to the per-second tick, which
 * counts down the challenge cooldown, and to AnniversaryManager.OnDataUpdate, which re-reads this
 * seat's slot and rebinds it. Clear or OnDestroy must run to unsubscribe, and Clear also unbinds
 * the slot so a pooled item stops reacting.
 */
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

/// <summary>
/// One king seat of the anniversary king arena: the seat title, its holder (portrait, name,
/// alliance symbol, worship count), the worship button and the challenge button with its cooldown.
/// Data comes from AnniversaryManager; seats without a holder show the mysterious troops.
/// </summary>
public class AnniversaryKingItem : MonoBehaviour
{
    public const string IMAGE_PREFIX = "Texture/Hero/player_portrait_";
    /// <summary>
    /// Holder uids above this value stand for non-player seats; the same threshold picks translated
    /// names in AnniversaryBattleRole.
    /// </summary>
    const long SPOT_UID = 6000000000;

    public UILabel title;
    public UILabel userName;
    public UITexture playerIcon;
    public GameObject worshipBt;
    public AllianceSymbol symbol;
    public UILabel worshipCount;
    public UILabel tip;
    public UILabel timeLabel;
    public GameObject challengeBt;

    /// <summary>
    /// Seconds of challenge cooldown left. CalculateTime sets it, each tick lowers it by one, and
    /// RefreshTime clamps it at 0.
    /// </summary>
    private long _remainTime;
    /// <summary>
    /// -1 means not bound; OnDataChange ignores updates until a slot is set.
    /// </summary>
    private int _slotIndex = -1;
    private AnniversaryManager.AnniversarySlotData _slotData;
    private AnniversaryChampionMainInfo _mainInfo;
    /// <summary>
    /// Prevents stacking handlers, since SetData runs again on every data update.
    /// </summary>
    private bool _subscribed;

    public void SetData(AnniversaryManager.AnniversarySlotData data, AnniversaryChampionMainInfo info)
    {
        // Kept so the portrait is reloaded only when the holder changes.
        AnniversaryManager.AnniversarySlotData oldData = _slotData;
        _slotData = data;
        _mainInfo = info;
        AddEventHandler();
        // Runs before the branch, so both seat kinds get their cooldown state.
        CalculateTime(data.Slot);

        // On a non-player holder, _slotIndex still holds the previous slot. On the first bind that
        // is -1, so the empty-seat overload rebuilds. On later updates for the same slot it only
        // refreshes the timer.
        if (_slotData.Uid > SPOT_UID)
        {
            SetData(info, data.Slot);
            return;
        }

        _slotIndex = data.Slot;
        title.text = info.LocalName;
        if (symbol != null)
        {
            NGUITools.SetActive(symbol.gameObject, !string.IsNullOrEmpty(data.AllianceTag));
            if (!string.IsNullOrEmpty(data.AllianceTag))
                symbol.SetSymbols(data.AllianceSymbol);
        }
        userName.text = _slotData.Name;
        // The player's own seat is drawn in gold and other seats in pale yellow.
        userName.color = _slotData.Uid == PlayerData.inst.uid ? new Color(1, 0.8f, 0) : new Color(1, 1, 0.92f);
        worshipCount.text = Utils.FormatShortThousandsLong(data.WorshippedCount);
        if (tip != null)
            NGUITools.SetActive(tip.gameObject, false);

        // Only greys the worship button; UpdateButtons decides whether it is shown at all.
        if (CanWorkship())
            GreyUtility.Normal(worshipBt);
        else
            GreyUtility.Grey(worshipBt);

        UpdateButtons();
        RefreshTime();

        // Avoids reloading the portrait texture on every per-second-driven data refresh.
        if (oldData == null || oldData.Uid != _slotData.Uid)
            Utils.SetPortrait(playerIcon, IMAGE_PREFIX + data.Portrait);
    }

    /// <summary>
    /// A seat nobody holds yet.
    /// </summary>
    public void SetData(AnniversaryChampionMainInfo info, int slotIndex)
    {
        _mainInfo = info;
        AddEventHandler();
        // Rebuilds when the slot changed, nothing is bound, or the bound holder was a player with
        // uid at or below SPOT_UID. A repeat call for the same empty seat skips straight to
        // RefreshTime.
        if (_slotIndex != slotIndex || _slotData == null || _slotData.Uid <= SPOT_UID)
        {
            _slotIndex = slotIndex;
            CalculateTime(slotIndex);
            if (symbol != null)
                NGUITools.SetActive(symbol.gameObject, false);
            title.text = info.LocalName;
            userName.text = ScriptLocalization.Get("id_mysterious_troops_name", true);
            userName.color = new Color(1, 1, 0.92f);
            worshipCount.text = "0";
            GreyUtility.Grey(worshipBt);
            // An empty seat cannot be worshipped, so the button is both greyed and hidden.
            NGUITools.SetActive(worshipBt, false);
            if (tip != null)
                NGUITools.SetActive(tip.gameObject, true);
            Utils.SetPortrait(playerIcon, string.Empty);
        }
        RefreshTime();
    }

    public void Clear()
    {
        // Unbinding sets _slotIndex to -1, so any data update that still arrives returns early.
        RemoveEventHandler();
        _slotData = null;
        _slotIndex = -1;
    }

    private void AddEventHandler()
    {
        if (_subscribed)
            return;
        _subscribed = true;
        // The second tick drives OnProcess, which runs the cooldown countdown.
        Oscillator.Instance.secondEvent += OnProcess;
        AnniversaryManager.Instance.OnDataUpdate += OnDataChange;
    }

    private void RemoveEventHandler()
    {
        if (!_subscribed)
            return;
        _subscribed = false;
        AnniversaryManager.Instance.OnDataUpdate -= OnDataChange;
        // The Oscillator may already be gone during teardown, so it is checked first; the manager
        // is assumed to exist.
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= OnProcess;
    }

    private void OnDataChange()
    {
        if (_mainInfo == null || _slotIndex < 0)
            return;
        // Rebinds from the manager's current data for this slot; a null slot keeps the old
        // display.
        AnniversaryManager.AnniversarySlotData slotData = AnniversaryManager.Instance.GetSlotData(_slotIndex);
        if (slotData != null)
            SetData(slotData, _mainInfo);
    }

    private void OnDestroy()
    {
        RemoveEventHandler();
    }

    private void CalculateTime(int slotIndex)
    {
        // Outside the event window, or before data arrives, there is no cooldown and challenging
        // is off. RefreshTime re-enables it only if the event has started and is not finished.
        if (!AnniversaryManager.Instance.IsStart() || AnniversaryManager.Instance.IsFinish() || AnniversaryManager.Instance.Data == null)
        {
            _remainTime = 0;
            SetChallengeEnabled(false);
            return;
        }
        long oldTime = AnniversaryManager.Instance.Data.GetChallengeTime(slotIndex);
        // The default is 1800 seconds (30 minutes), replaced by "anniversary_champion_attack_cd"
        // when that row exists.
        int cd = 30 * 60;
        GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_attack_cd");
        if (config != null)
            cd = config.ValueInt;
        // For example, with cd 1800 and the last challenge 1000 seconds ago, 800 seconds remain.
        _remainTime = cd - (NetServerTime.inst.ServerTimestamp - oldTime);
        // This only disables the button. Re-enabling happens in RefreshTime once the countdown
        // reaches 0.
        if (_remainTime > 0)
            SetChallengeEnabled(false);
    }

    private void SetChallengeEnabled(bool enabled)
    {
        if (challengeBt == null)
            return;
        UIButton button = challengeBt.GetComponent<UIButton>();
        if (button != null)
            button.isEnabled = enabled;
    }

    private void OnProcess(int time)
    {
        // The countdown is kept locally by one per tick rather than re-read from server time;
        // CalculateTime resyncs it on the next SetData.
        _remainTime--;
        RefreshTime();
    }

    private void RefreshTime()
    {
        string text = ScriptLocalization.Get("event_1_year_tournament_challenge_button", true);
        if (_remainTime > 0)
        {
            text += " " + Utils.FormatTime(_remainTime, false, false, true);
        }
        else
        {
            // Clamps any overshoot and enables challenging when the event is running and the seat
            // is not finished.
            _remainTime = 0;
            SetChallengeEnabled(AnniversaryManager.Instance.IsStart() && !AnniversaryManager.Instance.IsFinish() && (_slotData == null || !_slotData.IsFinish()));
        }
        if (timeLabel != null)
            timeLabel.text = text;
    }

    private void UpdateButtons()
    {
        if (challengeBt != null)
            NGUITools.SetActive(challengeBt, !_slotData.IsFinish() && _slotData.Uid != PlayerData.inst.uid);
        bool worshippedToday = AnniversaryManager.Instance.Data != null
            && AnniversaryManager.Instance.Data.GetWorkshipTime(_slotData.Slot) >= NetServerTime.inst.ServerTimestamp / 86400 * 86400;
        // UpdateButtons reads _slotData without a null check; it is called only from the
        // player-seat SetData path, after _slotData is set.
        NGUITools.SetActive(worshipBt, _slotData.Uid != PlayerData.inst.uid && _slotData.Uid <= SPOT_UID && !worshippedToday);
    }

    private bool CanWorkship()
    {
        if (_slotData == null || _slotData.Uid == PlayerData.inst.uid)
            return false;
        // The default minimum stronghold level is 6 unless
        // "anniversary_champion_worship_city_level_limit" overrides it.
        int limit = 6;
        GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_worship_city_level_limit");
        if (config != null)
            limit = config.ValueInt;
        return PlayerData.inst.CityData.mStronghold.mLevel >= limit;
    }

    public void OnWorkship()
    {
        if (_slotData == null || _slotData.Uid == PlayerData.inst.uid)
            return;
        int limit = 6;
        GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_worship_city_level_limit");
        if (config != null)
            limit = config.ValueInt;
        // This is the same check as CanWorkship, but here the player gets a toast with the limit
        // as parameter "0".
        if (PlayerData.inst.CityData.mStronghold.mLevel < limit)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("0", limit.ToString());
            UIManager.inst.toast.Show(ScriptLocalization.GetWithPara("toast_1_year_tournament_praise_level_low", param, true), null, 3.0f, false);
            return;
        }
        // The manager handles the request; the display changes only when OnDataUpdate fires.
        AnniversaryManager.Instance.Workship(_slotData.Slot);
    }

    public void OnChallenge()
    {
        // Returns only when both are null; an empty seat still has _mainInfo and may be
        // challenged.
        if (_slotData == null && _mainInfo == null)
            return;
        // A player who already holds a seat is refused. The toast names that seat from the
        // champion main table, keyed by the slot index as a string.
        if (AnniversaryManager.Instance.IsKing())
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            int index = AnniversaryManager.Instance.GetKingSlot(PlayerData.inst.uid);
            AnniversaryChampionMainInfo mainInfo = ConfigManager.inst.DB_AnniversaryChampionMain.GetData(index.ToString());
            if (mainInfo != null)
                param.Add("1", mainInfo.LocalName);
            UIManager.inst.toast.Show(ScriptLocalization.GetWithPara("toast_1_year_tournament_title_taken", param, true), null, 3.0f, false);
            return;
        }

        int limit = 6;
        GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_challenge_level_min");
        if (config != null)
            limit = config.ValueInt;
        int levelGap = 0;
        config = ConfigManager.inst.DB_GameConfig.GetData("anniversary_champion_challenge_level_disc_min");
        if (config != null)
            levelGap = config.ValueInt;
        long myCityLevel = PlayerData.inst.CityData.mStronghold.mLevel;
        bool tooLow = myCityLevel < limit;
        // Only player-held seats apply the gap rule. With a gap of 3, a holder at level 25 blocks
        // a level-22 player (25 - 22 >= 3) but not a level-23 one. With the default gap of 0, any
        // holder at or above the player's level blocks.
        if (_slotData != null && _slotData.Uid < SPOT_UID && _slotData.CityLevel - myCityLevel >= levelGap)
            tooLow = true;
        if (tooLow)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("1", limit.ToString());
            param.Add("2", levelGap.ToString());
            UIManager.inst.toast.Show(ScriptLocalization.GetWithPara("toast_1_year_tournament_level_too_low", param, true), null, 3.0f, false);
            return;
        }

        // slotData is null on an empty seat; the popup gets the slot index to identify it.
        AnniversaryKingDetailPopup.Parameter detail = new AnniversaryKingDetailPopup.Parameter();
        detail.slotData = _slotData;
        detail.mainInfo = _mainInfo;
        detail.slotIndex = _slotIndex;
        UIManager.inst.OpenPopup("Anniversary/AnniversaryKingDetailPopup", detail);
    }
}
