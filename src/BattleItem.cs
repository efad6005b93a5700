/*
 * Shows one round of the event as a list row, with its name, status text, result or join state and
 * the action buttons that fit its state. SetData stores the RoundData and sets the group name and
 * background once, then calls UpdateUI, which rebuilds every label and button visibility from the
 * stored round. OnSecondTick calls UpdateUI again on each tick, so countdowns and state changes
 * stay current. SetData must run before UpdateUI, OnSecondTick or any button handler, because they
 * all read _roundData without a null check. The click handlers open popups or dialogs and pass
 * them this round's data.
 */
using I2.Loc;
using System;
using UI;
using UnityEngine;

public class BattleItem : MonoBehaviour
{
    [SerializeField]
    private UILabel _labelBattleGroupName;
    [SerializeField]
    private UILabel _labelBattleName;
    [SerializeField]
    private UILabel _labelStatus;
    [SerializeField]
    private UIButton _buttonViewResult;
    [SerializeField]
    private UIButton _buttonRewarInfo;
    [SerializeField]
    private UIButton _buttonClaimReward;
    [SerializeField]
    private UIButton _buttonJoinBattle;
    [SerializeField]
    private UITexture _textureBackground;
    [SerializeField]
    private UILabel _labelViewButton;
    [SerializeField]
    private UILabel _labelJoinState;

    /// <summary>
    /// Set only by SetData and read by every other method, so it stays null until SetData has run.
    /// </summary>
    private RoundData _roundData; 
    public void SetData(RoundData roundData)
    {
        _roundData = roundData;
        _labelBattleGroupName.text = _roundData.ParentRoundName;
        // The texture path ends in the integer value of RoundType, so a round type whose value is
        // 3 loads "Texture/AnnAllianceWar/icon_annalliance_3".
        BuilderFactory.Instance.HandyBuild(_textureBackground,
            string.Format("Texture/AnnAllianceWar/icon_annalliance_{0}", (int)_roundData.RoundType), null, true, false, string.Empty);
        UpdateUI();
    }

    protected void UpdateUI()
    {
        // Both buttons are hidden at the start of every refresh, and only the state switch further
        // down shows them again. Without this reset, a join button shown during Prepare would stay
        // visible after the round moved on to Reward.
        _buttonClaimReward.gameObject.SetActive(false);
        _buttonJoinBattle.gameObject.SetActive(false);
        _labelBattleName.text = _roundData.RoundName;
        // The reward info button is clickable only when the round is Valid.
        _buttonRewarInfo.isEnabled = _roundData.Valid;

        // BattleCompleted takes precedence and shows the check-result text. Otherwise the button
        // shows the process text only in Prepare, InBattle, Reward or Finished and only once
        // GroupCompleted is true. UnOpen, WaitStart and Grouping always hide it.
        if (_roundData.BattleCompleted)
        {
            _labelViewButton.text = ScriptLocalization.Get("event_kingdom_conquest_check_result", true);
            _buttonViewResult.gameObject.SetActive(true);
        }
        else if (_roundData.CurrentState == RoundData.State.Prepare ||
            _roundData.CurrentState == RoundData.State.InBattle ||
            _roundData.CurrentState == RoundData.State.Reward ||
            _roundData.CurrentState == RoundData.State.Finished)
        {
            if (_roundData.GroupCompleted)
            {
                _labelViewButton.text = ScriptLocalization.Get("event_kingdom_conquest_check_process", true);
                _buttonViewResult.gameObject.SetActive(true);
            }
            else
            {
                _buttonViewResult.gameObject.SetActive(false);
            }
        }
        else
        {
            _buttonViewResult.gameObject.SetActive(false);
        }

        // A null or empty value here means the join-state label is hidden further down.
        string labelJoinState = null;
        // Win or loss text appears only when the player joined and the battle is complete, and the
        // Finals round uses its own localization keys.
        if (_roundData.HaveJoined && _roundData.BattleCompleted)
        {
            if (_roundData.BattleWin)
            {
                if (_roundData.RoundType == RoundType.Finals)
                    labelJoinState = ColorConstant.FormatWithColor(ScriptLocalization.Get("event_kingdom_conquest_final_victory", true), ColorConstant.Green);
                else
                    labelJoinState = ColorConstant.FormatWithColor(ScriptLocalization.Get("event_kingdom_conquest_self_victory", true), ColorConstant.Green);
            }
            else
            {
                if (_roundData.RoundType == RoundType.Finals)
                    labelJoinState = ColorConstant.FormatWithColor(ScriptLocalization.Get("event_kingdom_conquest_final_eliminated", true), ColorConstant.Red);
                else
                    labelJoinState = ColorConstant.FormatWithColor(ScriptLocalization.Get("event_kingdom_conquest_self_eliminated", true), ColorConstant.Red);
            }
        }

        // This block runs after the win or loss block, so in Prepare or InBattle its text replaces
        // any result text set above. It needs a successful sign-up and an alliance with a nonzero
        // AcGroupId. The user's own AcGroupId then chooses green can-join text when it is greater
        // than 0, and red cannot-join text otherwise.
        if (ActivityManager.Intance.PeakednessBattle.SignUpSucessed &&
            (_roundData.CurrentState == RoundData.State.Prepare ||
            _roundData.CurrentState == RoundData.State.InBattle))
        {
            var allianceData = PlayerData.inst.allianceData;
            if (allianceData != null && allianceData.AcGroupId != 0)
            {
                bool joinedActiveAlliance = PlayerData.inst.userData.AcGroupId > 0;
                if (joinedActiveAlliance)
                {
                    labelJoinState = ColorConstant.FormatWithColor(ScriptLocalization.Get("event_kingdom_conquest_can_join_subtitle", true), ColorConstant.Green);
                }
                else
                {
                    labelJoinState = ColorConstant.FormatWithColor(ScriptLocalization.Get("event_kingdom_conquest_cannot_join_subtitle", true), ColorConstant.Red);
                }
            }
        }

        // IsNullOrEmpty also hides the label when a localized string comes back empty, not only
        // when no case set it.
        if (string.IsNullOrEmpty(labelJoinState))
        {
            _labelJoinState.gameObject.SetActive(false);
        }
        else
        {
            _labelJoinState.text = labelJoinState;
            _labelJoinState.gameObject.SetActive(true);
        }

        // Sets the status line for each state, and some states also show the join or claim button.
        // A state with no case here leaves the previous status text in place.
        switch (_roundData.CurrentState)
        {
            case RoundData.State.UnOpen:
                _labelStatus.text = ColorConstant.FormatWithColor(ScriptLocalization.Get("event_kingdom_conquest_gruop_close_status", true), ColorConstant.Grey);
                break;
            case RoundData.State.WaitStart:
                // Server time is converted to a UTC DateTime. "HH" is the 24-hour clock, so 14:05
                // is shown as 14:05.
                DateTime matchTime = Utils.ServerTime2UTCDateTime(_roundData.MatchTime);
                // The time is passed as placeholder "0". "MM" is the month and "mm" is minutes, so
                // 7 March at 14:05:09 UTC reads "03-07 14:05:09".
                var paramDic = new System.Collections.Generic.Dictionary<string, string>() { { "0", matchTime.ToString("MM-dd HH:mm:ss") } };
                _labelStatus.text = ScriptLocalization.GetWithPara("event_kingdom_conquest_start_time", paramDic, true);
                break;
            case RoundData.State.Grouping:
                // RemainTime is formatted again on every OnSecondTick call, which is what makes
                // this countdown move.
                var paramDic1 = new System.Collections.Generic.Dictionary<string, string>() { { "0", Utils.FormatTime(_roundData.RemainTime, true, false, true) } };
                _labelStatus.text = ScriptLocalization.GetWithPara("event_kingdom_conquest_matching_time_status", paramDic1, true);
                break;
            case RoundData.State.Prepare:
                var paramDic2 = new System.Collections.Generic.Dictionary<string, string>() { { "0", Utils.FormatTime(_roundData.RemainTime, true, false, true) } };
                _labelStatus.text = ScriptLocalization.GetWithPara("event_kingdom_conquest_matching_starts_status", paramDic2, true);
                // The join button needs both a joined round and a nonzero AcAllianceId on the
                // user. The InBattle case below repeats the same rule.
                if (_roundData.HaveJoined && PlayerData.inst.userData.AcAllianceId != 0)
                {
                    _buttonJoinBattle.gameObject.SetActive(true);
                }
                break;
            case RoundData.State.InBattle:
                var paramDic3 = new System.Collections.Generic.Dictionary<string, string>() { { "0", Utils.FormatTime(_roundData.RemainTime, true, false, true) } };
                _labelStatus.text = ScriptLocalization.GetWithPara("event_kingdom_conquest_matching_ends_status", paramDic3, true);
                if (_roundData.HaveJoined && PlayerData.inst.userData.AcAllianceId != 0)
                {
                    _buttonJoinBattle.gameObject.SetActive(true);
                }
                break;
            case RoundData.State.Reward:
                var paramDic4 = new System.Collections.Generic.Dictionary<string, string>() { { "0", Utils.FormatTime(_roundData.RemainTime, true, false, true) } };
                _labelStatus.text = ScriptLocalization.GetWithPara("event_kingdom_conquest_finished_auditing_status", paramDic4, true);
                break;
            case RoundData.State.Finished:
                _labelStatus.text = ScriptLocalization.Get("event_kingdom_conquest_finished_status", true);
                // Only players who joined the round get the claim button once it is Finished.
                if (_roundData.HaveJoined)
                {
                    _buttonClaimReward.gameObject.SetActive(true);
                }
                break;

        }
    }

    /// <summary>
    /// The popup gets the rank reward rows looked up by the round type's integer value, together
    /// with the round itself.
    /// </summary>
    public void OnButtonRewardClicked()
    {
        var reward_infoParam = new AllianceRewardInstructionPopup.Parameter();
        int roundType = (int)_roundData.RoundType;
        reward_infoParam.AllRewardData = ConfigManager.inst.DB_Anniversary2RankRewards.GetDatas(roundType);
        reward_infoParam._RoundData = _roundData;
        UIManager.inst.OpenPopup("AllianceWar/AllianceRewardInstructionPopup", reward_infoParam);
    }

    public void OnButtonClaimRewardClicked()
    {
        Logger.Log("OnButtonClaimRewardClicked");
        var reward_infoParam = new PeakednessBattleRewardDlg.Parameter();
        reward_infoParam.roundData = _roundData;
        UIManager.inst.OpenDlg("PeakednessBattle/PeakednessBattleRewardDlg", reward_infoParam, true, true, true);
    }

    /// <summary>
    /// This dialog is fed from ActivityManager's alliance war data, not from this row's round.
    /// </summary>
    public void OnButtonJoinBattleClicked()
    {
        AllianceWarMainDlg.Parameter allianceWarParameter = new AllianceWarMainDlg.Parameter();
        allianceWarParameter.allianceWarData = ActivityManager.Intance.allianceWar;
        UIManager.inst.OpenDlg("Alliance/AllianceWarDlg", allianceWarParameter, true, true, true);
    }

    /// <summary>
    /// A completed battle opens the battle group result view, and an unfinished one opens the
    /// grouping result view. The third argument is passed unchanged in both cases.
    /// </summary>
    public void OnButtonViewResultClicked()
    {
        if (_roundData.BattleCompleted)
        {
            PeakednessBattlePayload.Instance.ShowGroupBattleResult(_roundData.RoundType, 
                PeakednessBattleGroupResultDlg.GroupType.BATTLE_GROUP_RESULT, 1);
        }
        else
        {
            PeakednessBattlePayload.Instance.ShowGroupBattleResult(_roundData.RoundType,
                PeakednessBattleGroupResultDlg.GroupType.GROUP_RESULT, 1);
        }
    }

    /// <summary>
    /// delta is ignored, and every tick does a full UpdateUI.
    /// </summary>
    public void OnSecondTick(int delta)
    {
        UpdateUI();
    }
}
