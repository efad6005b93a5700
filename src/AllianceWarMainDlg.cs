/*
 * Runs the main alliance war screen from a Parameter that carries the activity data. OnOpen
 * subscribes to activity-finished and user-score events, asks the payload to load score reward
 * info, then hands the data and its current state to the state manager. The score arrives through
 * OnUserScoreReady, which updates the score label and the count of claimable rewards. Finishing
 * the activity returns to the previous dialog. OnClose releases the state manager and
 * unsubscribes.
 */
using System.Collections.Generic;
using DB;
using I2.Loc;
using UnityEngine;
using UI;

/// <summary>
/// The main dialog for KvK mode, a.k.a. Alliance war (联盟战) 
/// </summary>
public class AllianceWarMainDlg : Dialog
{
    #region Private Members
    private AllianceWarActivityData allianceWarData;
    private AllianceWarActivityData.AllianceWarState state;
    private Parameter _param;
    #endregion Private Members

    #region Public Fields

    public UILabel title;
    public UIButton awardButton;
    public GameObject userScoreGo;
    public UILabel userScroeLabel;
    public GameObject userRewardTipGo;
    public UILabel userRewardTipCount;
    public UIButton buttonPlot;

    public HelpBtnComponent helpBtnComponent;
    public AllianceWarStateManager stateManager;
    #endregion Public Fields

    #region Public Methods
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        // Without a Parameter the dialog stops here, so no events are subscribed and the state
        // manager is never initialised.
        this._param = orgParam as Parameter;

        if (this._param == null)
            return;

        this.AddEventHandler();
        
        // The score label and red tip are filled later, when the payload raises OnUserScoreReady.
        AllianceWarPayload.Instance.LoadUserScoreRewardInfo ();
		userScoreGo.SetActive (true);

        allianceWarData = _param.allianceWarData;
        state = allianceWarData.GetAllianceWarState();
        // InitState sets the change callback before InitData and SetState, so it is in place when
        // the first state is applied.
        this.InitState();

        this.UpdateUI();
    }

    protected RoundData CurrentRoundData
    {
        get
        {
            return ActivityManager.Intance.PeakednessBattle.CurrentRoundData;
        }
    }
    #endregion Public Methods

    #region Private Methods

    private void InitState()
    {
        if(null != this.stateManager)
        {
            this.stateManager.OnStateChangeTo = OnStateChangedTo;
            this.stateManager.InitData(this.allianceWarData);
            this.stateManager.SetState(this.state);
        }
    }

    /// <summary>
    /// The title uses the current round's name, falling back to the generic alliance warfare text
    /// when no round data exists. During the peakedness battle the plot button is hidden and the
    /// help id is switched. Otherwise the help id is left as it was.
    /// </summary>
    private void UpdateUI()
    {
        var peakednessBattle = ActivityManager.Intance.PeakednessBattle;
        var data = peakednessBattle.CurrentRoundData;
        if (data != null)
        {
            this.title.text = data.RoundName;
        }
        else
        {
            this.title.text = Utils.XLAT("alliance_warfare_name");
        }

        if (peakednessBattle.IsOpend)
        {
            this.buttonPlot.gameObject.SetActive(false);
            this.helpBtnComponent.ID = "help_kingdom_conquest";
        }
        else
        {
            this.buttonPlot.gameObject.SetActive(true);
        }
    }

    
    #region Eventhandler
    private void AddEventHandler()
    {
        ActivityManager.Intance.OnActivityFinished += this.OnActivityFinishedHandler;
		AllianceWarPayload.Instance.OnUserScoreReady += OnUserScoreUpdate;
    }

    private void RemoveEventHandler()
    {
        ActivityManager.Intance.OnActivityFinished -= this.OnActivityFinishedHandler;
		AllianceWarPayload.Instance.OnUserScoreReady -= OnUserScoreUpdate;
    }
    private void OnActivityFinishedHandler()
    {
        UIManager.inst.BackToPreDlg();
        return;
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        // stateManager is used without a null check here, unlike in InitState.
        stateManager.Release();
        this.RemoveEventHandler();
    }
    #endregion Eventhandler

    public void OnAwardButtonClicked()
    {
        AllianceRewardInstructionPopup.Parameter p = new AllianceRewardInstructionPopup.Parameter();
        p.AllRewardData = ConfigManager.inst.DB_AllianceWarRewards.GetDatas();
        UIManager.inst.OpenPopup("AllianceWar/AllianceRewardInstructionPopup", p);
    }

    private void OnUserScoreClaimedCallback()
    {
        this.UpdateRedTip();
    }

    public void OnScoreRewardClicked()
    {
        AllianceWarScoreRewardPopup.Parameter p = new AllianceWarScoreRewardPopup.Parameter();
        // The popup reports claims back so the red tip count can be recomputed.
        p.onUserScoreClaimed = this.OnUserScoreClaimedCallback;
        p.roundData = ActivityManager.Intance.PeakednessBattle.CurrentRoundData;
        p.warRunning = true;
        UIManager.inst.OpenPopup("AllianceWar/AllianceWarScoreRewardPopup", p);
    }

    /// <summary>
    /// Counts rewards the player can claim: score strictly above ScoreReq and ID not yet claimed.
    /// Example: score 1500 with requirements 1000, 1500 and 2000 and nothing claimed gives 1.
    /// During the peakedness battle, the list is taken per round type instead.
    /// </summary>
    protected void UpdateRedTip()
    {
        long userScore = AllianceWarPayload.Instance.UserScore;
        List<AllianceWarScoreRewardInfo> infoList = ConfigManager.inst.DB_AllianceWarScoreReward.RewardInfoList;
        if(ActivityManager.Intance.PeakednessBattle.IsOpend)
        {
            RoundData data = ActivityManager.Intance.PeakednessBattle.CurrentRoundData;
            if(data != null)
            {
                infoList = ConfigManager.inst.DB_Anniversary2ScoreRewards.GetRewardInfoList((int)data.RoundType);
            }
        }
        int count = 0;
        List<string> claimedList = AllianceWarPayload.Instance.CliamedRewardList;
        foreach(AllianceWarScoreRewardInfo info in infoList)
        {
            if(userScore > info.ScoreReq && !claimedList.Contains(info.ID))
            {
                count++;
            }
        }
        this.userRewardTipGo.SetActive(count > 0);
        this.userRewardTipCount.text = count.ToString();
    }
    /// <summary>
    /// Formats the score in shortened thousands and then refreshes the claimable count from the
    /// same score.
    /// </summary>
    private void OnUserScoreUpdate()
    {
        userScroeLabel.text = Utils.FormatShortThousandsLong(AllianceWarPayload.Instance.UserScore);
        UpdateRedTip();
    }
    void OnStateChangedTo(AllianceWarBaseState  targetState)
    {
    }

    public class Parameter : Dialog.DialogParameter
    {
        public AllianceWarActivityData allianceWarData;
    }

    public void OnPlotBtnClicked()
    {
        GeneralPlotInstructionPopup.Parameter param = new GeneralPlotInstructionPopup.Parameter();
        param.tile = Utils.XLAT("alliance_war_story_title");
        param.description = Utils.XLAT("alliance_war_story_subject");
        param.bgPath = "Texture/GUI_Textures/alliancewar_plot_banner";
        UIManager.inst.OpenPopup("General/GeneralPlotInstructionPopup", param);
    }

    #endregion Private Methods

    #region Private Fields

    #endregion Private Fields
}
