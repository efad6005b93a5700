/*
 * Shows the state of the alliance boss portal and points one right-hand button at the matching
 * next step. SetData reads the portal data, the configured energy maximum and the summon state,
 * then sets the button text, its click action, the energy slider and the portal time. It runs when
 * the dialog is shown and again on every Oscillator second tick. _Hide removes the tick handler
 * and releases the banner texture. OnRightButtonClick calls whichever action SetData chose last.
 */
using System;
using UnityEngine;
using UI;
using DB;

public class AllianceBossDetailsDlg : Dialog
{
    [Serializable]
    public class Panel
    {
        public UIButton BT_viewRandking;
        public UITexture TT_Banner;
        public UIButton BT_rightButton;
        public UILabel BT_rightButtonText;
        public GameObject timeContainer;
        public UILabel EndTime;
        public GameObject donateSliderContainer;
        public UISlider donateSlider;
        public UILabel donateSliderText;
    }

    /// <summary>
    /// Replaced by SetData on every refresh; before the first SetData it is null and a press does
    /// nothing.
    /// </summary>
    private System.Action onRightButtonClick;

    [SerializeField]
    private Panel panel;

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset; it fills the panel
    /// references by child path, and a missing child makes Find return null so the .gameObject
    /// access throws.
    /// </summary>
    public void Reset()
    {
        GameObject temp = null;
        temp = this.transform.Find("Content/Cases/BossBanner").gameObject;
        panel.TT_Banner = temp.GetComponent<UITexture>();
        temp = this.transform.Find("Content/Cases/LittleTitle").gameObject;
        panel.timeContainer = temp;
        temp = this.transform.Find("Content/Cases/LittleTitle/TimeLabel").gameObject;
        panel.EndTime = temp.GetComponent<UILabel>();
        temp = this.transform.Find("Content/Cases/AllainceBossTechPoint").gameObject;
        panel.donateSliderContainer = temp;
        temp = this.transform.Find("Content/Cases/AllainceBossTechPoint/ProgressBar").gameObject;
        panel.donateSlider = temp.GetComponent<UISlider>();
        temp = this.transform.Find("Content/Cases/AllainceBossTechPoint/Exp").gameObject;
        panel.donateSliderText = temp.GetComponent<UILabel>();
        temp = this.transform.Find("Content/Cases/Btn_ViewRanking").gameObject;
        panel.BT_viewRandking = temp.GetComponent<UIButton>();
        temp = this.transform.Find("Content/Cases/Btn_RightButton").gameObject;
        panel.BT_rightButton = temp.GetComponent<UIButton>();
        temp = this.transform.Find("Content/Cases/Btn_RightButton/Label").gameObject;
        panel.BT_rightButtonText = temp.GetComponent<UILabel>();
    }

    /// <summary>
    /// Ignores the server time passed in and redraws the whole panel on each tick.
    /// </summary>
    public void OnSecond(int serverTime)
    {
        SetData();
    }

    //view ranking
    public void OnRankingClick()
    {
        UIManager.inst.OpenPopup("Alliance/AllianceBossRankingPopup");
    }

    //enter next ui
    private void OnBossListClick()
    {
        UIManager.inst.OpenDlg("Alliance/AllianceBossTrialListDlg");
    }
    private void OnDonateClick()
    {
        UIManager.inst.OpenPopup("Alliance/AllianceBossDonatePopup");
    }
    private void OnRallyClick()
    {
        UIManager.inst.OpenPopup("Alliance/AllianceBossRallyPopup");
    }
    
    public void OnRightButtonClick()
    {
        if (onRightButtonClick != null)
        {
            onRightButtonClick();
        }
    }

    private void SetData()
    {
        AlliancePortalData portalData = DBManager.inst.DB_AlliancePortal.GetAlliancePortalData();
        GameConfigInfo AllianceBossDonateMax = ConfigManager.inst.DB_GameConfig.GetData("alliance_boss_donate_energy_max");
        // Three branches: ACTIVATED_TO_RALLY sets the button to open the rally popup and hides the
        // slider; CAN_ACTIVATE shows a full slider and opens the trial list; any other state
        // compares current energy with the maximum.
        AlliancePortalData.BossSummonState bossCurState = AllianceBuildUtils.GetAlliancePortalBossSummonState();
        if (bossCurState == AlliancePortalData.BossSummonState.ACTIVATED_TO_RALLY)
        {
            panel.BT_rightButtonText.text = Utils.XLAT("alliance_portal_uppercase_enter_portal");
            onRightButtonClick = OnRallyClick;
            panel.donateSliderContainer.SetActive(false);
            panel.timeContainer.SetActive(true);
            panel.EndTime.text = ActivityManager.Intance.GetPortalTimeStr();
        }
        else if (bossCurState == AlliancePortalData.BossSummonState.CAN_ACTIVATE)
        {
            panel.BT_rightButtonText.text = Utils.XLAT("alliance_portal_uppercase_open_portal");
            onRightButtonClick = OnBossListClick;
            panel.donateSliderContainer.SetActive(true);
            // The slider is forced full and the text reads max/max, for example 100/100, without
            // reading the current energy.
            panel.donateSlider.value = 1f;
            panel.donateSliderText.text = string.Format("{0}/{1}", AllianceBossDonateMax.ValueInt, AllianceBossDonateMax.ValueInt);
            panel.timeContainer.SetActive(true);
            panel.EndTime.text = ActivityManager.Intance.GetPortalTimeStr();
        }
        else
        {
            // Reads the same config key as AllianceBossDonateMax a second time.
            int MaxEnergy = ConfigManager.inst.DB_GameConfig.GetData("alliance_boss_donate_energy_max").ValueInt;
            // Energy exactly at the maximum behaves like CAN_ACTIVATE; any other value, including
            // one above the maximum, falls through to the donate branch.
            if (portalData.CurrentEnergy == MaxEnergy)
            {
                panel.BT_rightButtonText.text = Utils.XLAT("alliance_portal_uppercase_open_portal");
                onRightButtonClick = OnBossListClick;
                panel.donateSliderContainer.SetActive(true);
                panel.donateSlider.value = 1f;
                panel.donateSliderText.text = string.Format("{0}/{1}", AllianceBossDonateMax.ValueInt, AllianceBossDonateMax.ValueInt);
                panel.timeContainer.SetActive(true);
                panel.EndTime.text = ActivityManager.Intance.GetPortalTimeStr();
            }
            else
            {
                panel.BT_rightButtonText.text = Utils.XLAT("id_uppercase_donate");
                onRightButtonClick = OnDonateClick;
                panel.donateSliderContainer.SetActive(true);
                // The float division gives a fraction, so 30 of 100 energy sets the slider to 0.3
                // and the text to 30/100.
                panel.donateSlider.value = portalData.CurrentEnergy / (float)AllianceBossDonateMax.ValueInt;
                panel.donateSliderText.text = string.Format("{0}/{1}", portalData.CurrentEnergy, AllianceBossDonateMax.ValueInt);
                panel.timeContainer.SetActive(true);
                panel.EndTime.text = ActivityManager.Intance.GetPortalTimeStr();
            }
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        BuilderFactory.Instance.Build(panel.TT_Banner, "Texture/AllianceBoss/alliance_boss");
        SetData();
        // The handler is added after the first SetData, so the panel is already filled before
        // ticks start.
        Oscillator.Instance.secondEvent += OnSecond;
    }

    protected override void _Hide(UIControler.UIParameter orgParam)
    {
        base._Hide(orgParam);
        BuilderFactory.Instance.Release(panel.TT_Banner);
        // When Oscillator.IsAvailable is false, the unsubscribe is skipped and Instance is not
        // touched.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
    }
}
