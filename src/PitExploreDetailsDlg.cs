/*
 * Runs the main detail dialog for the activity, reading all its state from the PitExplorePayload
 * singleton. OnShow renders once, runs the per-second handler at once, then subscribes it to
 * Oscillator.secondEvent; OnHide unsubscribes it. Each tick updates the countdown labels, the
 * signup button and the reward tip count. The sign-up button handler checks round and signup
 * state, then shows a notice, a toast, enters the scene or opens the signup popup.
 */
using DB;
using UI;
using System.Collections.Generic;
using UnityEngine;

public class PitExploreDetailsDlg : Dialog
{
    [SerializeField]
    private UITexture _textureTopPitBanner;

    [SerializeField]
    private UILabel _labelTopStatus;

    [SerializeField]
    private UILabel _labelBottomStatus;

    [SerializeField]
    private UILabel _buttonLabelPitSignUp;

    [SerializeField]
    private UILabel _labelTotalCollect;

    [SerializeField]
    private RedDotTipItem _scoreRewardTip;

    /// <summary>
    /// Reused parameter map for localized strings. It is cleared before each label so the top
    /// label's entry does not leak into the bottom one.
    /// </summary>
    private Dictionary<string, string> _timeParam = new Dictionary<string, string>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        UpdateUI();
        // Called directly so the time labels are filled before the first second tick arrives.
        OnSecondEvent(0);
        AddEventHandler();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        RemoveEventHandler();
    }

    #region 事件处理
    public void OnViewRankBtnPressed()
    {
        PitExplorePayload.Instance.ShowPitRankHistory();
    }

    public void OnViewRewardsBtnPressed()
    {
        PitAllRewardPopup.Parameter param = new PitAllRewardPopup.Parameter();
        param.funcType = FuncType.Pit;
        UIManager.inst.OpenPopup("Pit/PitAllRewardPopup", param);
    }

    public void OnPitSignUpBtnPressed()
    {
        // When the server marks the activity as not opened, the player may go on only if the
        // computed current round is positive and equals the signed round. Otherwise a notice box
        // with one button is shown and the method stops.
        if (!PitExplorePayload.Instance.ActivityData.IsActivityOpened)
        {
            if (PitExplorePayload.Instance.CurrentActivityRound <= 0 ||
                PitExplorePayload.Instance.CurrentActivityRound != PitExplorePayload.Instance.ActivityData.CurSignupData.SignupRound)
            {
                string title = Utils.XLAT("id_uppercase_notice");
                string content = Utils.XLAT("event_fire_kingdom_sudden_closure_description");
                string left = Utils.XLAT("id_uppercase_okay");
                UIManager.inst.ShowConfirmationBox(title, content, left, string.Empty);
                return;
            }
        }
        // Signed up in this registration window: a current round later than the signed round shows
        // a toast, otherwise the player enters. Example: signed round 2 and current round 3 gives
        // the toast; current round 2 enters.
        if (PitExplorePayload.Instance.CurrentActivitySigned)
        {
            if (PitExplorePayload.Instance.CurrentActivityRound > PitExplorePayload.Instance.ActivityData.CurSignupData.SignupRound)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_event_fire_kingdom_already_entered"));
            }
            else
            {
                PitExplorePayload.Instance.EnterPitExplore();
            }
        }
        else
        {
            // The callback goes to the signup popup, and on success the dialog redraws to show the
            // new signup state.
            PitExplorePayload.Instance.ShowPitSignupScene((bool ret, object data) =>
            {
                if (ret)
                {
                    UpdateUI();
                }
            });
        }
    }
    #endregion

    /// <summary>
    /// The button is found through the label's parents on each call; if none is found, nothing
    /// changes. Signed with a later current round shows register text, enabled. Signed with an
    /// equal round enables enter. Signed with an earlier round shows enter, disabled. Unsigned
    /// shows register, enabled only when CanSignup.
    /// </summary>
    private void UpdateSignupButtonStatus()
    {
        UIButton button = _buttonLabelPitSignUp.transform.GetComponentInParent<UIButton>();
        if (button)
        {
            if (PitExplorePayload.Instance.CurrentActivitySigned)
            {
                if (PitExplorePayload.Instance.CurrentActivityRound > PitExplorePayload.Instance.ActivityData.CurSignupData.SignupRound)
                {
                    button.isEnabled = true;
                    _buttonLabelPitSignUp.text = Utils.XLAT("event_fire_kingdom_register_button");
                }
                else
                {
                    button.isEnabled = PitExplorePayload.Instance.CurrentActivityRound == PitExplorePayload.Instance.ActivityData.CurSignupData.SignupRound;
                    _buttonLabelPitSignUp.text = Utils.XLAT("event_fire_kingdom_enter_button");
                }
            }
            else
            {
                button.isEnabled = PitExplorePayload.Instance.CanSignup;
                _buttonLabelPitSignUp.text = Utils.XLAT("event_fire_kingdom_register_button");
            }
        }
    }

    private void UpdateUI()
    {
        UpdateSignupButtonStatus();
        BuilderFactory.Instance.HandyBuild(_textureTopPitBanner, "Texture/GUI_Textures/pit_explore_banner");
        _labelTotalCollect.text = PitExplorePayload.Instance.ActivityData.CurrentScore.ToString();
        UpdateTipCount();
    }

    private void UpdateTipCount()
    {
        _scoreRewardTip.SetTipCount(PitExplorePayload.Instance.ActivityData.GetCanClaimScoreRewardCount());
    }

    private void OnSecondEvent(int time)
    {
        // 顶部状态
        _timeParam.Clear();
        // NextRoundStartTime is already a count of remaining seconds, so it is formatted straight
        // as a countdown.
        _timeParam.Add("0", Utils.FormatTime(PitExplorePayload.Instance.NextRoundStartTime, true, false, true));
        _labelTopStatus.text = I2.Loc.ScriptLocalization.GetWithPara("event_fire_kingdom_next_round", _timeParam, true);

        // 底部状态
        _timeParam.Clear();
        // Before registration opens, the bottom label shows the round length in hours, derived
        // from Duration in seconds.
        if (NetServerTime.inst.ServerTimestamp < PitExplorePayload.Instance.ActivityData.RegStartTime)
        {
            // 报名时间未到
            string hours = (PitExplorePayload.Instance.ActivityData.Duration / 3600f).ToString("f1");
            // Duration is shown with one decimal and a trailing ".0" is dropped. 5400 seconds
            // gives "1.5"; 7200 gives "2.0", which becomes "2".
            string[] data = hours.Split(new char[] { '.' });
            if (data != null && data.Length == 2 && data[1] == "0")
            {
                hours = data[0];
            }
            _timeParam.Add("0", hours);
            _labelBottomStatus.text = I2.Loc.ScriptLocalization.GetWithPara("event_fire_kingdom_enrol_time_tip", _timeParam, true);
        }
        else if(PitExplorePayload.Instance.CurrentActivityRound < PitExplorePayload.Instance.ActivityData.CurSignupData.SignupRound)
        {
            // The signed round is later than the current one, so the bottom label counts down to
            // the next round start.
            _timeParam.Add("0", Utils.FormatTime(PitExplorePayload.Instance.NextRoundStartTime, true, false, true));
            _labelBottomStatus.text = I2.Loc.ScriptLocalization.GetWithPara("event_fire_kingdom_countdown_num", _timeParam, true);
        }
        else
        {
            // 本轮结束
            _timeParam.Add("0", Utils.FormatTime(PitExplorePayload.Instance.CurrentRoundEndTime, true, false, true));
            // Otherwise the bottom label counts down to the end of the current round.
            _labelBottomStatus.text = I2.Loc.ScriptLocalization.GetWithPara("event_fire_kingdom_closes_in", _timeParam, true);
        }

        // 报名期间但没有报名
        bool show = NetServerTime.inst.ServerTimestamp >= PitExplorePayload.Instance.ActivityData.RegStartTime;
        // show is true only inside the registration window before the activity start. In that
        // window the bottom status row is hidden unless the signed round is positive; for example,
        // SignupRound 0 hides it.
        show &= NetServerTime.inst.ServerTimestamp < PitExplorePayload.Instance.ActivityData.StartTime;
        NGUITools.SetActive(_labelBottomStatus.transform.parent.gameObject, !show || PitExplorePayload.Instance.ActivityData.CurSignupData.SignupRound > 0);

        // Button and tip are refreshed on every tick because round and signup eligibility depend
        // on the current server time.
        UpdateSignupButtonStatus();
        UpdateTipCount();
    }

    private void AddEventHandler()
    {
        // Paired with the removal in OnHide; subscribing twice without removing would run the
        // handler twice per second.
        Oscillator.Instance.secondEvent += OnSecondEvent;
    }

    private void RemoveEventHandler()
    {
        Oscillator.Instance.secondEvent -= OnSecondEvent;
    }

    public void OnButtonViewRewardClicked()
    {
        // Opens the score reward popup with no parameter.
        UIManager.inst.OpenPopup("Pit/PitScoreRewardPopup", null);
    }
}
