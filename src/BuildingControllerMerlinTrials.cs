/*
 * Runs the Merlin trials building. Tapping it opens the trial dialog when the feature is open and
 * the stronghold meets the configured minimum; otherwise it shows a toast. A once-a-second tick
 * and the helper's data change event both refresh a daily reward badge and a check-in tip. The two
 * badge click handlers open the same dialog without those checks.
 */
using DB;
using I2.Loc;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class BuildingControllerMerlinTrials : BuildingControllerNew
{
    [SerializeField] private UnityEngine.GameObject _objHasDailyReward;
    [SerializeField] private GameObject _objCheckInTip;

    public override void InitBuilding()
    {
        base.InitBuilding();
        onBuildingSelected += OnBuildingSelected;

        Oscillator.Instance.secondEvent += OnSecond;
        MerlinTrialsHelper.inst.onMerlinTrialsDataChanged += UpdateDailyRewardStatus;
    }

    public override void Dispose()
    {
        base.Dispose();
        onBuildingSelected -= OnBuildingSelected;

        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }

        MerlinTrialsHelper.inst.onMerlinTrialsDataChanged -= UpdateDailyRewardStatus;
    }

    public void OnBuildingSelected()
    {
        // The feature flag is checked before the level gate, so a closed feature always gives the
        // closed toast.
        if (!PlayerData.inst.MerlinTrialsOpen)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_merlin_trail_temporarily_closed"), null, 3f, true);
            return;
        }

        GameConfigInfo gameConfigInfo = ConfigManager.inst.DB_GameConfig.GetData("merlin_trials_stronghold_level_min");
        // A missing config counts as unlocked. The check uses <=, so a minimum of 8 with a level 8
        // stronghold opens the dialog.
        if (gameConfigInfo == null || gameConfigInfo.ValueInt <= PlayerData.inst.CityData.mStronghold.mLevel)
        {
            UIManager.inst.OpenDlg("MerlinTrials/MelinTrialDlg", null, true, true, true);
            AudioManager.Instance.PlaySound("sfx_city_click_merlin_trial", false);
        }
        else
        {
            Dictionary<string, string> para = new Dictionary<string, string>
            {
                { "0", gameConfigInfo.ValueInt.ToString() }
            };
            UIManager.inst.toast.Show(ScriptLocalization.GetWithPara("toast_trial_locked", para, true), null, 3f, true);
        }
    }

    public void OnDailyRewardClicked()
    {
        UIManager.inst.OpenDlg("MerlinTrials/MelinTrialDlg", null, true, true, true);
        // Besides opening the dialog, the click is traced with this GameObject's name.
        OperationTrace.TraceClickCityBuilding(name);
    }

    public void OnCheckInTipClicked()
    {
        UIManager.inst.OpenDlg("MerlinTrials/MelinTrialDlg", null, true, true, true);
    }

    private void OnSecond(int time)
    {
        UpdateDailyRewardStatus();
    }

    /// <summary>
    /// The reward badge follows HasDailyReward. The check-in tip is updated only when there is no
    /// reward and the level is met; otherwise it keeps its previous state.
    /// </summary>
    private void UpdateDailyRewardStatus()
    {
        bool hasDailyReward = MerlinTrialsHelper.inst.HasDailyReward;
        NGUITools.SetActive(_objHasDailyReward, hasDailyReward);

        if (!hasDailyReward)
        {
            GameConfigInfo gameConfigInfo = ConfigManager.inst.DB_GameConfig.GetData("merlin_trials_stronghold_level_min");
            if (gameConfigInfo != null && PlayerData.inst.CityData.mStronghold.mLevel >= gameConfigInfo.ValueInt)
            {
                // The tip shows while today's check-in has not been done.
                NGUITools.SetActive(_objCheckInTip, !MerlinTrialsHelper.inst.IsTodayCheckedIn());
            }
        }
    }
}
