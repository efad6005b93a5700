/*
 * Shows the alliance techs one tier at a time, with arrows to page between tiers, a strip for the
 * research in progress and a button to collect devote rewards. OnOpen requests the current
 * researches, hands them to allianceTechManager, picks the starting tier from the alliance's
 * marked tech, reads the reward flag and calls RefreshDlg. Paging sets up tmpPanel off-screen,
 * plays a slide animation and changes _curLevel immediately; OnSwitchAnimEnd then resets the
 * container and redraws the main panel for the new tier. DB change events redraw the dialog while
 * it is shown, and the Oscillator second tick keeps the research progress moving while it is
 * enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;
using DB;
using I2.Loc;
using System;
using System.Collections;

public class AllianceTechDlg : Dialog
{
    /// <summary>
    /// Inspector-wired references for the dialog, plus the constants used for paging between tiers.
    /// </summary>
    [System.Serializable]
    protected class Panel
    {
        public UITexture allianceHonerIcon;
        public UILabel allianceHoner;
        public Transform panelContianerTrans;
        public Animation panelAnimation;
        public AllianceTechDlgPanel panel;
        public AllianceTechDlgPanel tmpPanel;
        public UILabel title;
        public UIButton BT_leftLevel;
        public UILabel leftArrowText;
        public UIButton BT_rightLevel;
        public UILabel rightArrowText;
        public Transform rightLock;
        public Transform researchOngoing;
        public UIButton btnResearchDetail;
        public UILabel lblDetail;
        public UISlider sliderResearch;
        public UILabel lblResearchName;
        public UILabel lblResearchTime;
        public UIButton buttonCollectDevoteReward;

        public const int DEFAULT_PANEL_INDEX = 1;
        public const int MIN_TECH_TIER = 1;
        public const int MAX_TECH_TIER = 2;
        /// <summary>
        /// Horizontal offset where tmpPanel waits before the slide: negative for a left switch,
        /// positive for a right switch.
        /// </summary>
        public const int SWITCH_TEMP_POSITION = 2600;
        public const string SWITCH_ANIM_LEFT = "alliance_tech_switch_left";
        public const string SWITCH_ANIM_RIGHT = "alliance_tech_switch_right";
    }

    /// <summary>
    /// Tier currently shown. Paging and OnResearchDetailClick change it, and RefreshDlg raises
    /// anything below MIN_TECH_TIER before drawing.
    /// </summary>
    int _curLevel;
    /// <summary>
    /// Reward flag from the server; the collect button shows only when it equals 1. A value that
    /// fails to parse resets it to 0, and a missing key leaves it unchanged.
    /// </summary>
    int _allianceDevoteRewardable;
    [SerializeField]
    Panel panel;
    public void OnTechChanged(long techId)
    {
        RefreshDlg();
    }

    public void OnAllianceDataChanged(long allianceId)
    {
        // The honor text comes from the player's own currency and is updated only while the player
        // has alliance data.
        if (PlayerData.inst.allianceData != null)
            panel.allianceHoner.text = Utils.FormatThousands(PlayerData.inst.userData.currency.honor.ToString());
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // A single response both refreshes allianceTechManager and supplies the reward flag read
        // below.
        RequestManager.inst.SendRequest("AllianceTech:getResearches", null, (bool ret, object result) =>
        {
            if (ret)
            {
                PlayerData.inst.allianceTechManager.Update(result);
                // The tier of the alliance's marked tech becomes the starting page; an id the
                // config does not know falls back to tier 1.
                var groupId = PlayerData.inst.allianceData.techMark;
                var techInfo = ConfigManager.inst.DB_AllianceTech.GetItem(groupId);
                if (techInfo != null)
                {
                    _curLevel = techInfo.TierIndex;
                }
                else
                {
                    _curLevel = Panel.MIN_TECH_TIER;
                }
                Hashtable data = result as Hashtable;
                if (data != null && data.ContainsKey("alliance_devote_rewardable"))
                {
                    int.TryParse(data["alliance_devote_rewardable"].ToString(), out _allianceDevoteRewardable);
                }
                RefreshDlg();
            }
        }, true);
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        BuilderFactory.Instance.HandyBuild(panel.allianceHonerIcon, "Texture/Alliance/alliance_honor", null);
        panel.researchOngoing.gameObject.SetActive(false);
        panel.lblDetail.text = ScriptLocalization.Get("id_uppercase_details", true);

        if (PlayerData.inst.allianceData != null)
            panel.allianceHoner.text = Utils.FormatThousands(PlayerData.inst.userData.currency.honor.ToString());

        // Subscribed here and removed in OnHide, so tech and alliance changes redraw the dialog
        // only while it is shown.
        DBManager.inst.DB_AllianceTech.onDataChanged += OnTechChanged;
        DBManager.inst.DB_Alliance.onDataChanged += OnAllianceDataChanged;
        // Opening the dialog marks the devote reward tips as viewed and updates them.
        AllianceUtilities.SetDevoteRewardTipsViewed(true);
        AllianceUtilities.UpdateDevoteRewardTips();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        DBManager.inst.DB_AllianceTech.onDataChanged -= OnTechChanged;
        DBManager.inst.DB_Alliance.onDataChanged -= OnAllianceDataChanged;
    }

    /// <summary>
    /// focusedId 0 lets the panel focus the alliance's marked tech; a nonzero id focuses that
    /// tech's slot.
    /// </summary>
    void RefreshDlg(int techLevel, long focusedId)
    {
        if (techLevel < Panel.MIN_TECH_TIER)
        {
            techLevel = Panel.MIN_TECH_TIER;
        }
        panel.panel.Setup(techLevel, focusedId);

        panel.title.text = ScriptLocalization.Get("alliance_knowledge_title", true);
        // The left arrow is hidden at the lowest tier; otherwise its label names the previous
        // tier, so at tier 3 it reads level 2.
        if (techLevel <= Panel.MIN_TECH_TIER)
        {
            panel.BT_leftLevel.gameObject.SetActive(false);
        }
        else
        {
            panel.BT_leftLevel.gameObject.SetActive(true);
            panel.BT_leftLevel.isEnabled = true;
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("num", (techLevel - 1).ToString());
            panel.leftArrowText.text = ScriptLocalization.GetWithPara("alliance_knowledge_level_num", param, true);
        }

        // The right arrow is hidden once the tier reaches the config's maxTier.
        if (techLevel >= ConfigManager.inst.DB_AllianceTech.maxTier)
        {
            panel.BT_rightLevel.gameObject.SetActive(false);
        }
        else
        {
            panel.BT_rightLevel.gameObject.SetActive(true);
            panel.BT_rightLevel.isEnabled = true;
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("num", (techLevel + 1).ToString());
            panel.rightArrowText.text = ScriptLocalization.GetWithPara("alliance_knowledge_level_num", param, true);

            // update status
            int requireLevel = ConfigManager.inst.DB_AllianceTech.GetTierRequireLevel(techLevel + 1);
            // The lock only marks that the next tier needs a higher alliance level; the button
            // stays enabled so a click reaches OnRightPageButtonClick, which shows the toast.
            panel.rightLock.gameObject.SetActive(requireLevel > PlayerData.inst.allianceData.allianceLevel);
        }

        RefreshResearchingPanel();
        RefreshDevoteRewardButtonStatus();
    }

    void RefreshResearchingPanel()
    {
        long jodId = DBManager.inst.DB_AllianceTech.researchingJobId;
        // A job id of 0 means no research is running.
        if (jodId == 0)
        {
            panel.researchOngoing.gameObject.SetActive(false);
        }
        else
        {
            long techId = DBManager.inst.DB_AllianceTech.researchingId;
            AllianceTechInfo item = ConfigManager.inst.DB_AllianceTech.GetItem(techId);
            if (item == null)
            {
                panel.researchOngoing.gameObject.SetActive(false);
            }
            else
            {
                panel.researchOngoing.gameObject.SetActive(true);
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("num", item.TierIndex.ToString());
                string lvdesc = ScriptLocalization.GetWithPara("alliance_knowledge_level_num", param, true);
                string nameDesc = Utils.GetBenefitsDesc(item.Benefits);
                panel.lblResearchName.text = string.Format("{0}    {1}", lvdesc, nameDesc);
                JobHandle job = JobManager.Instance.GetJob(jodId);
                if (job != null)
                {
                    // Remaining time is end time minus server time, and the slider is elapsed time
                    // over duration clamped to 0..1: started 300 s ago with a 1200 s duration
                    // gives 0.25.
                    panel.lblResearchTime.text = Utils.FormatTime(job.EndTime() - NetServerTime.inst.ServerTimestamp, false, false, true);
                    panel.sliderResearch.value = Mathf.Clamp01((NetServerTime.inst.ServerTimestamp - job.StartTime()) / (float)job.Duration());
                }
            }
        }
    }

    void RefreshDevoteRewardButtonStatus(bool show = true)
    {
        // Passing false hides the button whatever the flag holds.
        NGUITools.SetActive(panel.buttonCollectDevoteReward.gameObject, show && _allianceDevoteRewardable == 1);
    }

    public void RefreshDlg()
    {
        RefreshDlg(_curLevel, 0);
    }

    public void OnLeftPageButtonClick()
    {
        panel.tmpPanel.gameObject.SetActive(true);
        panel.tmpPanel.Setup(_curLevel - 1, 0);
        panel.tmpPanel.transform.localPosition = new Vector3(-Panel.SWITCH_TEMP_POSITION, 0, 0);
        // Both arrows are disabled for the slide so a second switch cannot start; RefreshDlg
        // re-enables them when OnSwitchAnimEnd runs.
        panel.BT_leftLevel.isEnabled = false;
        panel.BT_rightLevel.isEnabled = false;
        panel.panelAnimation.Stop();
        panel.panelAnimation.Play(Panel.SWITCH_ANIM_LEFT);
        // The tier changes now, before the animation ends; OnSwitchAnimEnd draws it on the main
        // panel.
        _curLevel--;
    }

    public void OnRightPageButtonClick()
    {
        // The unlock check runs only below maxTier. If the next tier needs a higher alliance
        // level, a toast shows the required level and the page does not change.
        if (_curLevel < ConfigManager.inst.DB_AllianceTech.maxTier)
        {
            int requireLevel = ConfigManager.inst.DB_AllianceTech.GetTierRequireLevel(_curLevel + 1);
            if (requireLevel > PlayerData.inst.allianceData.allianceLevel)
            {
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("1", ConfigManager.inst.DB_AllianceTech.GetTierRequireLevel(_curLevel + 1).ToString());
                UIManager.inst.toast.Show(ScriptLocalization.GetWithPara("toast_alliance_level_unlock_num", param, true), null, 3f, false);
                return;
            }
        }

        panel.tmpPanel.gameObject.SetActive(true);
        panel.tmpPanel.Setup(_curLevel + 1, 0);
        panel.tmpPanel.transform.localPosition = new Vector3(Panel.SWITCH_TEMP_POSITION, 0, 0);
        panel.BT_leftLevel.isEnabled = false;
        panel.BT_rightLevel.isEnabled = false;
        panel.panelAnimation.Stop();
        panel.panelAnimation.Play(Panel.SWITCH_ANIM_RIGHT);
        _curLevel++;
    }

    public void OnHelpClick()
    {
        UIManager.inst.OpenPopup("HelpPopup", new HelpPopup.Parameter()
        {
            id = "help_dragon_skill"
        });
    }

    public void OnSwitchAnimEnd()
    {
        panel.panelAnimation.Stop();
        // The animation moved the container; returning it to the origin brings the main panel back
        // into view before it is redrawn for the new tier.
        panel.panelContianerTrans.localPosition = Vector3.zero;
        panel.tmpPanel.gameObject.SetActive(false);
        RefreshDlg();
    }

    public void OnResearchDetailClick()
    {
        long researchId = DBManager.inst.DB_AllianceTech.researchingId;
        if (researchId != 0)
        {
            AllianceTechInfo item = ConfigManager.inst.DB_AllianceTech.GetItem(researchId);
            if (item != null)
            {
                // Jumps to the tier of the research in progress and focuses its slot; with no
                // research (id 0) the click does nothing.
                _curLevel = item.TierIndex;
            }
            else
            {
                _curLevel = Panel.MIN_TECH_TIER;
            }

            RefreshDlg(_curLevel, researchId);
        }
    }

    public void OnDevoteRewardButtonClick()
    {
        AllianceUtilities.DevoteRewardCollect((ret, data) =>
        {
            if (ret)
            {
                // On success the button is hidden and a toast confirms that the rewards were sent.
                RefreshDevoteRewardButtonStatus(false);
                UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_tech_rewards_sent"), null, 3f, true);
            }
        });
    }

    #region Oscillator
    /// <summary>
    /// Redraws the research strip each second so the remaining time and slider advance.
    /// </summary>
    public void OnSecond(int serverTime)
    {
        RefreshResearchingPanel();
    }

    /// <summary>
    /// The tick is tied to enable and disable, unlike the DB handlers, which follow show and hide.
    /// </summary>
    private void OnEnable()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent += this.OnSecond;
        }
    }

    private void OnDisable()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= this.OnSecond;
        }
    }
    #endregion
}
