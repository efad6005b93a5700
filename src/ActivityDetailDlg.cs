/*
 * Shows the details of a round-based activity. OnShow takes the activity data from its Parameter,
 * resolves the round's sub config, the main config and the current step reward, fills the title
 * and tab labels, and shows the panel of the active tab. While the dialog is shown, finishing the
 * activity or starting a new round sends the UI back to the previous dialog. OnHide removes those
 * handlers.
 */
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

public class ActivityDetailDlg : Dialog
{
    public class Parameter : Dialog.DialogParameter
    {
        public RoundActivityData data;
    }

    public GameObject tab1;
    public GameObject tab2;
    public GameObject tab3;

    public ActivityStepReward stepReward;
    public ActivityStepRequire stepRequire;
    public ActivityStageRank stageRank;
    public ActivityTotalRank totalRank;

    public UILabel titalLabel;
    public UILabel subTitleLabel;

    public List<UILabel> tabLabels;

    ActivityMainInfo mainInfo;
    ActivityRewardInfo rewardInfo;
    RoundActivityData data;
 
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // orgParam must be a Parameter with data; any other value makes the cast give null and the
        // next line throw.
        Parameter p = orgParam as Parameter;
        data = p.data;
        ActivityMainSubInfo mainSubInfo = ConfigManager.inst.DB_ActivityMainSub.GetData(data.CurrentRound.ActivitySubConfigID);
        mainInfo = ConfigManager.inst.DB_ActivityMain.GetData(mainSubInfo.ActivityMainID);
        rewardInfo = ConfigManager.inst.DB_ActivityReward.GetCurrentStepReward(data.CurrentRound.ActivitySubConfigID, data.StrongholdLevel);
        UpdateUI();
        AddEventHandler();
    }

   void AddEventHandler()
    {
        ActivityManager.Intance.OnTimeLimitActivityStartNewRound += StartNewRound;
        ActivityManager.Intance.OnTimeLimitActivityFinish += OnFinish;
    }

    /// <summary>
    /// Both events close this view, as the data it shows belongs to the round that was open.
    /// </summary>
    void OnFinish()
    {
        UIManager.inst.BackToPreDlg();
    }

    void StartNewRound()
    {
        UIManager.inst.BackToPreDlg();
    }

     void RemoveEventHandler()
    {
        ActivityManager.Intance.OnTimeLimitActivityStartNewRound -= StartNewRound;
        ActivityManager.Intance.OnTimeLimitActivityFinish -= OnFinish;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        RemoveEventHandler();
    }

    void UpdateUI()
    {
        ConfigLables();
        SwitchType();
    }

    void ConfigLables()
    {
        titalLabel.text = Utils.XLAT("event_center_name");
        // The subtitle fills parameter "1" with index/total, so round 2 of 5 gives "2/5", and then
        // appends the sub config's name.
        var paramDic = new Dictionary<string, string>() { {"1",  data.CurrentRound.index + "/" + data.TotalRounds} };
        subTitleLabel.text = ScriptLocalization.GetWithPara("event_stage_num", paramDic, true); 
        ActivityMainSubInfo mainSubInfo = ConfigManager.inst.DB_ActivityMainSub.GetData(data.CurrentRound.ActivitySubConfigID);
        subTitleLabel.text += " " + mainSubInfo.LocName;
        // tabLabels holds pairs (0,1), (2,3) and (4,5) for score, stage rank and total rank, each
        // pair getting the same text, so the list needs at least six entries.
        UILabel scoreTab = tabLabels[0];
        string str = Utils.XLAT("event_my_points") + " "+ data.CurrentRoundScore;
        tabLabels[1].text = str;
        scoreTab.text = str;
        UILabel stageRankTab = tabLabels[2];
        // A rank of zero or below shows "~".
        str = Utils.XLAT("event_stage_rankings_name") + " " + (data.CurrentRoundRank > 0 ? data.CurrentRoundRank.ToString() : "~");
        tabLabels[3].text = str;
        stageRankTab.text = str;
        UILabel totalRankTab = tabLabels[4];
        str = Utils.XLAT("event_overall_ranking_name") + " " + (data.ActivityRank > 0 ? data.ActivityRank.ToString() : "~");
        tabLabels[5].text = str;
        totalRankTab.text = str;
    }

    public void OnViewRankHistoryBtClick()
    {
        TimeLimitActivityRankPopup.Parameter param = new TimeLimitActivityRankPopup.Parameter();
        // Both history buttons open the same popup; isStepRank picks stage ranks here and overall
        // ranks below.
        param.isStepRank = true;
        param.data = data;
        UIManager.inst.OpenPopup("Activity/ActivityRankPopup", param);
    }

    public void OnTotalRankHistoryBtClick()
    {
        TimeLimitActivityRankPopup.Parameter param = new TimeLimitActivityRankPopup.Parameter();
        param.isStepRank = false;
        param.data = data;
        UIManager.inst.OpenPopup("Activity/ActivityRankPopup", param);
    }

    public void SwitchType()
    {
        tab1.SetActive(false);
        tab2.SetActive(false);
        tab3.SetActive(false);

        // Takes the active toggle of group 5 and matches its GameObject name; no active toggle, or
        // an unknown name, leaves all three tabs hidden.
        var activeTab = UIToggle.GetActiveToggle(5);
        if (activeTab != null)
        {
            switch (activeTab.name)
            {
                case "Tab_0":
                    tab1.SetActive(true);
                    stepReward.UpdateUI(data);
                    stepRequire.UpdatUI(mainInfo.internalId);
                    break;
                case "Tab_1":
                    tab2.SetActive(true);
                    stageRank.UpdateUI(data);
                    break;
                case "Tab_2":
                    tab3.SetActive(true);
                    totalRank.UpdateUI(data);
                    break;
            }
        }
    }
}
