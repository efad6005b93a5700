/*
 * Dialog for a round-based alliance activity, opened with a RoundActivityData parameter. OnShow
 * subscribes to the ActivityManager events for a new round and for the finish, and hooks the
 * button bar; OnHide unsubscribes. UpdateUI fills the title, the stage subtitle and the tab
 * captions, then selects bar index 0. SwitchType shows one of three tab objects and asks that
 * tab's panel to update. The button handlers open the rank, participation and requirement popups.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using UI;

public class AllianceActivityDetailDlg : Dialog
{
    public class Parameter : Dialog.DialogParameter
    {
        public RoundActivityData data;
    }

    public GameObject tab1;
    public GameObject tab2;
    public GameObject tab3;
    public AllianceActivityCurrentStepDetail stepReward;

    public ActivityStageRank stageRank;
    public ActivityTotalRank totalRank;
    public UILabel titalLabel;
    public UILabel subTitleLabel;
    public List<UILabel> tabLabels;
    private ActivityMainInfo mainInfo;
    ActivityRewardInfo rewardInfo;
    RoundActivityData data;

    public UIButtonBar bar;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        AllianceActivityDetailDlg.Parameter p = orgParam as AllianceActivityDetailDlg.Parameter;
        // The parameter must be an AllianceActivityDetailDlg.Parameter with data set; every label
        // and tab later reads this field without a check.
        data = p.data;
        AddEventHandler();
        UpdateUI();
    }

    private void AddEventHandler()
    {
        ActivityManager.Intance.OnTimeLimitActivityStartNewRound += StartNewRound;
        ActivityManager.Intance.OnTimeLimitActivityFinish += OnFinish;
        // The handler is assigned, not added, so it replaces any earlier one; RemoveEventHandler
        // takes it off with -=.
        bar.OnSelectedHandler = SwitchType;
    }

    /// <summary>
    /// A finished activity and a new round (StartNewRound below) both close this dialog by going
    /// back to the previous one.
    /// </summary>
    private void OnFinish()
    {
        UIManager.inst.BackToPreDlg();
    }

    private void StartNewRound()
    {
        UIManager.inst.BackToPreDlg();
    }

    private void RemoveEventHandler()
    {
        ActivityManager.Intance.OnTimeLimitActivityStartNewRound -= StartNewRound;
        ActivityManager.Intance.OnTimeLimitActivityFinish -= OnFinish;
        bar.OnSelectedHandler -= SwitchType;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        RemoveEventHandler();

    }

    void UpdateUI()
    {
        ConfigLables();
        bar.SelectedIndex = 0;
    }

    private void ConfigLables()
    {
        titalLabel.text = Utils.XLAT("event_alliance_name");
        Dictionary<string, string> dict = new Dictionary<string, string>();
        // The stage parameter "1" becomes "current/total"; for example, round index 2 of 5 rounds
        // gives "2/5".
        dict.Add("1", data.CurrentRound.index.ToString() + "/" + data.TotalRounds.ToString());
        // The current round's sub-config supplies the localized stage name that is appended after
        // the stage number.
        AllianceActivitySubInfo rewardData = ConfigManager.inst.DB_AllianceActivityMainSub.GetData(data.CurrentRound.ActivitySubConfigID);
        subTitleLabel.text = ScriptLocalization.GetWithPara("event_stage_num", dict, true);
        subTitleLabel.text = subTitleLabel.text + " " + rewardData.LocName;

        // tabLabels is read up to index 5, so it needs six entries; each pair (0-1, 2-3, 4-5) gets
        // the same text.
        tabLabels[0].text = Utils.XLAT("event_alliance_points") + " " + Utils.FormatShortThousandsLong(data.CurrentRoundScore);
        tabLabels[1].text = tabLabels[0].text;
        // A rank of zero or less is shown as "~" instead of a number.
        tabLabels[2].text = Utils.XLAT("event_stage_rankings_name") + " " + (data.CurrentRoundRank > 0 ? data.CurrentRoundRank.ToString() : "~");
        tabLabels[3].text = tabLabels[2].text;
        tabLabels[4].text = Utils.XLAT("event_overall_ranking_name") + " " + (data.ActivityRank > 0 ? data.ActivityRank.ToString() : "~");
        tabLabels[5].text = tabLabels[4].text;
    }

    #region ButtonClick
    public void OnViewRankHistoryBtClick()
    {
        TimeLimitActivityRankPopup.Parameter p = new TimeLimitActivityRankPopup.Parameter();
        // This handler and OnTotalRankHistoryBtClick open the same popup prefab and differ only in
        // isStepRank.
        p.isStepRank = true;
        p.data = data;
        UIManager.inst.OpenPopup("Activity/ActivityRankPopup", p);
    }

    public void OnTotalRankHistoryBtClick()
    {
        TimeLimitActivityRankPopup.Parameter p = new TimeLimitActivityRankPopup.Parameter();
        p.isStepRank = false;
        p.data = data;
        UIManager.inst.OpenPopup("Activity/ActivityRankPopup", p);
    }

    public void OnViewPlayerScore()
    {
        UIManager.inst.OpenPopup("Activity/AllianceEventParticipationPopup", null);
    }

    public void OnViewRequirements()
    {
        AllianceActivityRequirementPopup.Parameter p = new AllianceActivityRequirementPopup.Parameter();
        p.data = data;
        UIManager.inst.OpenPopup("Activity/AllianceEventHowToPopup", p);
    }
    #endregion

    /// <summary>
    /// All tabs are hidden first so that only the chosen one is shown; an index outside 0-2 leaves
    /// every tab hidden. stepReward fills only on its first call, because it has its own init flag.
    /// </summary>
    public void SwitchType(int index = 0)
    {
        tab1.SetActive(false);
        tab2.SetActive(false);
        tab3.SetActive(false);
        switch (index)
        {
            case 0:
                tab1.SetActive(true);
                stepReward.UpdateUI(data);
                break;
            case 1:
                tab2.SetActive(true);
                stageRank.UpdateUI(data);
                break;
            case 2:
                tab3.SetActive(true);
                totalRank.UpdateUI(data);
                break;
            default:
                break;
        }
    }
}
