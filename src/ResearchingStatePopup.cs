/*
 * Shows the progress of a running research job. On show it finds the job for the chosen level and
 * ticks once a second to update the progress bar, the time left and the gold cost of finishing
 * now; it closes itself when the job finishes. Init adds the per-second handler and the button
 * handlers each time UpdateUI runs, and Clean, called on hide, removes them, so show and hide must
 * pair up. The speedup button asks for gold confirmation before sending a speedup request, and the
 * cancel button asks for confirmation before sending a cancel request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;
using I2.Loc;
using DB;

public class ResearchingStatePopup : Popup 
{
    public class Parameter : PopupParameter
    {
        public TechLevel techLevel;
    }

    /// <summary>
    /// Set from the parameter on each show; every handler reads it.
    /// </summary>
    protected TechLevel techLevel;

    public UILabel titleLabel;
    public UILabel descriptionLabel;
    public UILabel levelLabel;
    public UITexture researchIcon;

    public UILabel totalLabel;
    public UILabel nextLabel;

    public UIButton infoBtn;
    public UIButton speedupBtn;
    public UIButton cancelResearchBtn;

    public UILabel researchLeftTime;
    public UILabel speedupGoldCostLabel;
    public UISlider progressSlider;

    /// <summary>
    /// Job handle looked up in Init and read on each per-second tick.
    /// </summary>
    JobHandle currentJobHandle;
    /// <summary>
    /// Set by OnDestroy so that a confirmation arriving after this popup is gone does nothing.
    /// </summary>
    private bool _isDestroy = false;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        techLevel = (orgParam as Parameter).techLevel;
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Clean();
    }

    protected virtual void UpdateUI()
    {
        Init();
        UpdateResearchInfo();
        UpdateBonus();
    }

    private void OnDestroy()
    {
        _isDestroy = true;
    }

    /// <summary>
    /// Unsubscribes only while Oscillator still exists, and clears all three button handler lists
    /// so the next show can add them again without doubling.
    /// </summary>
    protected virtual void Clean()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondHandler;
        }
        cancelResearchBtn.onClick.Clear();
        speedupBtn.onClick.Clear();
        infoBtn.onClick.Clear();

    }

    /// <summary>
    /// Calls the tick handler once right away, so the bar and labels are filled before the first
    /// second passes.
    /// </summary>
    protected virtual void Init()
    {
        var currentJobID = ResearchManager.inst.GetJobId(techLevel);
        currentJobHandle = JobManager.Instance.GetJob(currentJobID);
        Oscillator.Instance.secondEvent += OnSecondHandler;
        OnSecondHandler(0);

        cancelResearchBtn.onClick.Add(new EventDelegate(OnCancelResearchBtnClick));
        speedupBtn.onClick.Add(new EventDelegate(OnGoldSpeedupBtnClick));
    }

    /// <summary>
    /// Progress is the elapsed fraction: 30 seconds left of 120 gives 0.75. The gold cost is
    /// recomputed on each tick from the seconds left.
    /// </summary>
    private void OnSecondHandler(int timeStamp)
    {
        progressSlider.value = 1 - currentJobHandle.LeftTime() / (float)currentJobHandle.Duration();
        researchLeftTime.text = Utils.FormatTime(currentJobHandle.LeftTime(), is_with_day: true);

        var seconds = currentJobHandle.LeftTime();
        long time = seconds;


        Hashtable data = new Hashtable();
        data.Add("time", time);
        int cost = ItemBag.CalculateCost(data);

        speedupGoldCostLabel.text = cost.ToString();

        if (currentJobHandle.IsFinished())
        {
            UIManager.inst.ClosePopup(ID);
        }
    }

    protected virtual void UpdateResearchInfo()
    {
        descriptionLabel.text = techLevel.Desc;
        titleLabel.text = techLevel.Name;
        // Added on each UpdateUI and cleared in Clean, so repeated shows keep a single info
        // handler.
        infoBtn.onClick.Add(new EventDelegate(OnInfoBtnClick));
    }

    /// <summary>
    /// Total shows the previous level's modifier and next shows this level's, both in the format of
    /// the first effect's property; the level label reads 3/10 for level 3 of a ten-level tech.
    /// </summary>
    protected virtual void UpdateBonus()
    {
        if (totalLabel != null)
            totalLabel.text = FormattedModifier(techLevel.Effects[0].Property.Format, ResearchManager.inst.CurrentBonus(techLevel));
        if (nextLabel != null)
            nextLabel.text = FormattedModifier(techLevel.Effects[0].Property.Format, ResearchManager.inst.NextRank(techLevel));
        levelLabel.text = techLevel.Level + "/" + ResearchManager.inst.GetTechSteps(techLevel.Tech);
        BuilderFactory.Instance.HandyBuild(researchIcon, techLevel.Tech.IconPath, null);
    }

    /// <summary>
    /// Percent uses one decimal place, so 0.125 shows as 12.5 percent; Seconds appends s; Boolean
    /// shows whether the value is above zero; anything else is rounded to a whole number, so 2.6
    /// gives 3.
    /// </summary>
    protected string FormattedModifier(PropertyDefinition.FormatType format, float Modifier)
    {
        if (format == PropertyDefinition.FormatType.Percent)
            return string.Format("{0:P1}", Modifier);
        else if (format == PropertyDefinition.FormatType.Seconds)
            return string.Format("{0}s", Modifier);
        else if (format == PropertyDefinition.FormatType.Boolean)
            return string.Format("{0}", Modifier > 0f);
        else
            return string.Format("{0:0}", Modifier);
    }

    private void OnInfoBtnClick()
    {
        ResearchDetailInfoPopup.UIParam param = new ResearchDetailInfoPopup.UIParam();
        param.techLevel = techLevel;
        UIManager.inst.OpenPopup("ResearchDetailInfoPopup", param);
    }

    public void OnCloseBtnClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    /// <summary>
    /// Builds the gold confirmation from the job's seconds left and their cost; if the gold runs
    /// short, all popups are closed.
    /// </summary>
    private void OnGoldSpeedupBtnClick()
    {
        var techJobID = ResearchManager.inst.GetJobId(techLevel);

        GoldConsumePopup.Parameter speedUpParam = new GoldConsumePopup.Parameter();

        Hashtable data = new Hashtable();
        var _job = JobManager.Instance.GetJob(techJobID);
        var seconds = _job.LeftTime();
        long time = seconds;
        data.Add("time", time);
        int cost = ItemBag.CalculateCost(data);
        speedUpParam.confirmButtonClickEvent = ConFirmCallBack;
        speedUpParam.confirmButtonGoldNotEnoughClickEvent = () =>
        {
            UIManager.inst.CloseAllPopup();
        };

        speedUpParam.lefttime = seconds;
        speedUpParam.goldNum = cost;
        speedUpParam.freetime = 0;

        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("num", cost.ToString());
        speedUpParam.description = ScriptLocalization.GetWithPara("confirm_gold_spend_cooldown_instant_desc", para, true);
        UIManager.inst.OpenPopup("GoldConsumePopup", speedUpParam);
    }

    /// <summary>
    /// Stops ticking before sending, and sends the speedup only while time remains; the popup
    /// closes on a successful reply. Ticking stays off afterwards, even when nothing is sent or the
    /// reply fails.
    /// </summary>
    private void ConFirmCallBack()
    {
        if (_isDestroy)
            return;
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondHandler;
        }

        var techJobID = ResearchManager.inst.GetJobId(techLevel);
        var _job = JobManager.Instance.GetJob(techJobID);
        Hashtable data = new Hashtable();

        var seconds = _job.LeftTime();
        long time = seconds - 0;

        if (time > 0)
        {
            data.Add("time", time);
            int cost = ItemBag.CalculateCost(data);
            Hashtable postData = new Hashtable();
            postData.Add("job_id", techJobID);
            postData.Add("gold", cost);
            RequestManager.inst.SendRequest("City:speedUpByGold", postData, (bool ret, object orgData) =>
            {
                if (ret)
                {
                    UIManager.inst.ClosePopup(ID);
                }
            }, true);
        }
    }

    /// <summary>
    /// The confirmation text names the level and adds the half-resource-return line; only the yes
    /// button triggers the cancel.
    /// </summary>
    void OnCancelResearchBtnClick()
    {
        MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
        param.title = ScriptLocalization.Get("research_cancel_research_title", true);
        param.content = string.Format(Utils.XLAT("research_cancel_research_description"), techLevel.Name) + "\n" +  Utils.XLAT("half_resource_return");
        param.yes = ScriptLocalization.Get("id_uppercase_yes", true);
        param.no = ScriptLocalization.Get("id_uppercase_no", true);
        param.yesCallback = OnCancelResearchYesBtnClick;
        UIManager.inst.OpenPopup("MessageBoxWith2Buttons", param);
    }

    /// <summary>
    /// Sends the player's uid, their city's ID and the level's internal ID.
    /// </summary>
    void OnCancelResearchYesBtnClick()
    {
        var city = DBManager.inst.DB_City.GetByUid(PlayerData.inst.uid);

        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("city_id", city.cityId);
        postData.Add("research_id", techLevel.InternalID);

        HubPort port = MessageHub.inst.GetPortByAction("Research:cancelResearch");
        port.SendRequest(postData, CancelResearchCallback);
    }

    /// <summary>
    /// Closes every popup, whatever the result.
    /// </summary>
    private void CancelResearchCallback(bool ret, object data)
    {
        UIManager.inst.CloseAllPopup();
    }
}
