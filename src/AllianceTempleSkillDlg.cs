/*
 * Drives the alliance temple dialog, which shows the progress of the "alliance_temple_level_1"
 * research, the mana and elixir-limit bars, and one skill group column for each temple level that
 * has skills. OnShow subscribes to alliance and alliance-tech data changes and to a
 * once-per-second tick, then asks the server for temple info. A successful reply is fed to the
 * tech manager before a full refresh. The tick refreshes research progress and the skill list
 * every second, and the bars only when the elixir limit has changed. Skill groups are created once
 * and then updated in place, and their layout is deferred to LateUpdate through m_listDirty.
 * OnHide removes all three subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DB;
using UI;
using I2.Loc;

public class AllianceTempleSkillDlg : Dialog
{
    [SerializeField]
    protected UILabel m_labelExp;
    [SerializeField]
    protected UISlider m_sliderExp;
    [SerializeField]
    protected UILabel m_labelManaPoint;
    [SerializeField]
    protected UISlider m_sliderManaPoint;
    [SerializeField]
    protected UILabel m_labelElixirLimit;
    [SerializeField]
    protected UISlider m_sliderElixirLimit;
    [SerializeField]
    protected AllianceTempleSkillGroupItem m_skillGroupTemplate;
    [SerializeField]
    protected UITable m_tableSkillGroup;
    [SerializeField]
    protected UIScrollView m_scrollViewSkillGroup;
    [SerializeField]
    protected UIButton m_buttonUseElixir;
    [SerializeField]
    protected UIButton m_buttonDonate;
    [SerializeField]
    protected UILabel m_labelDonate;

    /// <summary>
    /// Set by UpdateExp once donations reach the level's TotalExp; it switches the donate button
    /// from opening the donation popup to starting research.
    /// </summary>
    protected bool m_canResearch = false;
    /// <summary>
    /// Taken from the current tech record in UpdateExp; it is not reset when there is no record, so
    /// it keeps the last value seen.
    /// </summary>
    protected long m_researchId;
    protected List<AllianceTempleSkillGroupItem> m_allAllianceTempleSkillGroupItem = new List<AllianceTempleSkillGroupItem>();
    protected string DRAGON_ALTAR_TECH_TYPE = "alliance_temple_level_1";
    /// <summary>
    /// Starts at 0, so the first tick with a nonzero limit refreshes the bars.
    /// </summary>
    protected long m_previousElixirLimit;
    /// <summary>
    /// Set when skill groups are first created; LateUpdate consumes it so the table is laid out
    /// once, after the new children exist.
    /// </summary>
    protected bool m_listDirty;

    /// <summary>
    /// Level of the highest config entry for the temple research type, or 0 if there is none. It
    /// bounds the skill-group loop and decides when progress shows as maxed.
    /// </summary>
    protected int MaxAllianceTempleLevel
    {
        get
        {
            AllianceTechInfo allianceTechInfo = ConfigManager.inst.DB_AllianceTech.GetMaxTechInfoByType(DRAGON_ALTAR_TECH_TYPE);
            if (allianceTechInfo != null)
            {
                return allianceTechInfo.Level;
            }
            return 0;
        }
    }

    protected int CurrentAllianceTempleLevel
    {
        get
        {
            return Utils.GetPlayerAllianceTempleLevel();
        }
    }

    /// <summary>
    /// Param1 of the alliance's temple building config, or 100 when the temple data or config is
    /// missing. It is used as the divisor for the mana bar.
    /// </summary>
    protected int MaxMana
    {
        get
        {
            AllianceTempleData allianceTempleData = DBManager.inst.DB_AllianceTemple.GetMyAllianceTempleData();
            if (allianceTempleData != null)
            {
                AllianceBuildingStaticInfo allianceBuildingInfo = ConfigManager.inst.DB_AllianceBuildings.Get(allianceTempleData.ConfigId);
                if (allianceBuildingInfo != null)
                {
                    return (int)allianceBuildingInfo.Param1;
                }
            }
            return 100;
        }
    }

    protected long CurrentMana
    {
        get
        {
            DB.AllianceData allianceData = PlayerData.inst.allianceData;
            if (allianceData != null)
            {
                return allianceData.manaPoint;
            }
            return 0;
        }
    }

    /// <summary>
    /// Read from the game config key "alliance_temple_donation_repletion_max", with 100 as the
    /// fallback; it is the divisor for the elixir bar.
    /// </summary>
    protected int MaxElixirLimit
    {
        get
        {
            GameConfigInfo gameConfigInfo = ConfigManager.inst.DB_GameConfig.GetData("alliance_temple_donation_repletion_max");
            if (gameConfigInfo != null)
            {
                return gameConfigInfo.ValueInt;
            }
            return 100;
        }
    }

    protected long CurrentElixirLimit
    {
        get
        {
            DB.AllianceData allianceData = PlayerData.inst.allianceData;
            if (allianceData != null)
            {
                return allianceData.elixirLimit;
            }
            return 0;
        }
    }

    /// <summary>
    /// The alliance's current research id, or the id of the lowest-level config entry when the
    /// alliance has no tech record yet; passed to the donation popup.
    /// </summary>
    protected long CurrentTechId
    {
        get
        {
            DB.AllianceTechData techData = DBManager.inst.DB_AllianceTech.GetCurAllicenTechByType(DRAGON_ALTAR_TECH_TYPE);
            if (techData != null)
            {
                return techData.researchId;
            }
            AllianceTechInfo minTechInfo = ConfigManager.inst.DB_AllianceTech.GetMinTechInfoByType(DRAGON_ALTAR_TECH_TYPE);
            return minTechInfo.internalId;
        }
    }

    /// <summary>
    /// Resolves current tech, then tier, then the tier's required alliance-level config entry, and
    /// falls back to the lowest-level tech when there is no record. It returns 0 when any lookup
    /// fails, and then the level check in OnDonateButtonClicked always passes.
    /// </summary>
    protected int CurrentTechReqAllianceLevel
    {
        get
        {
            AllianceTechInfo allianceTechInfo = ConfigManager.inst.DB_AllianceTech.GetMinTechInfoByType(DRAGON_ALTAR_TECH_TYPE);
            DB.AllianceTechData techData = DBManager.inst.DB_AllianceTech.GetCurAllicenTechByType(DRAGON_ALTAR_TECH_TYPE);
            if (techData != null)
            {
                allianceTechInfo = ConfigManager.inst.DB_AllianceTech.GetItem(techData.researchId);
            }
            if (allianceTechInfo != null)
            {
                AllianceTechTier tier = ConfigManager.inst.DB_AllianceTech.GetAllianceTechTier(allianceTechInfo.TierId);
                if (tier != null)
                {
                    Alliance_LevelInfo allianceLevelInfo = ConfigManager.inst.DB_Alliance_Level.GetData(tier.ReqAllianceLevel);
                    if (allianceLevelInfo != null)
                    {
                        return allianceLevelInfo.Alliance_Level;
                    }
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// The UI is refreshed only if the request succeeds; until then the second tick fills it from
    /// whatever data is already cached.
    /// </summary>
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        DBManager.inst.DB_Alliance.onDataChanged += OnAllianceDataChanged;
        DBManager.inst.DB_AllianceTech.onDataChanged += OnAllianceTechDataChanged;
        Oscillator.Instance.secondEvent += OnSecondTick;
        Hashtable postData = new Hashtable();
        postData.Add("alliance_id", PlayerData.inst.allianceId);
        RequestManager.inst.SendRequest("AllianceTemple:loadTempleInfo", postData,
            delegate(bool result, object data) {
                if (result)
                {
                    PlayerData.inst.allianceTechManager.Update(data);
                    UpdateUI();
                }
            }, 
            true);
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide (orgParam);
        DBManager.inst.DB_Alliance.onDataChanged -= OnAllianceDataChanged;
        DBManager.inst.DB_AllianceTech.onDataChanged -= OnAllianceTechDataChanged;
        // Instance is touched only when IsAvailable reports that the oscillator exists.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondTick;
        }
    }

    protected void OnSecondTick(int delta)
    {
        long currentElixirLimit = CurrentElixirLimit;
        // Example: the limit goes from 40 to 45, so the bars are redrawn on that tick and 45 is
        // stored, and later ticks skip the redraw until it changes again.
        if (currentElixirLimit != m_previousElixirLimit)
        {
            UpdateStateUI();
            m_previousElixirLimit = currentElixirLimit;
        }
        UpdateTempleSkillList();
        UpdateExp();
    }

    /// <summary>
    /// Changes to other alliances are ignored.
    /// </summary>
    protected void OnAllianceDataChanged(long allianceId)
    {
        if (PlayerData.inst.allianceId == allianceId)
        {
            UpdateUI();
        }
    }

    /// <summary>
    /// Only changes to a tech whose config has the temple research type trigger a refresh.
    /// </summary>
    protected void OnAllianceTechDataChanged(long techId)
    {
        AllianceTechInfo allianceTechInfo = ConfigManager.inst.DB_AllianceTech.GetItem(techId);
        if (allianceTechInfo != null && allianceTechInfo.ResearchType == DRAGON_ALTAR_TECH_TYPE)
        {
            UpdateUI();
        }
    }

    protected void UpdateUI()
    {
        UpdateExp();
        UpdateStateUI();
        UpdateTempleSkillList();
    }

    protected void UpdateStateUI()
    {
        m_labelManaPoint.text = string.Format(
            "{0}/{1}",
            CurrentMana,
            MaxMana);
        // The float cast avoids integer division: 30 mana of 100 gives 0.3.
        m_sliderManaPoint.value = CurrentMana / (float)MaxMana;
        m_labelElixirLimit.text = string.Format(
            "{0}/{1}",
            CurrentElixirLimit,
            MaxElixirLimit);
        m_sliderElixirLimit.value = CurrentElixirLimit / (float)MaxElixirLimit;
        // Both values must be below their maximums; at an elixir limit of 100/100 the button stays
        // disabled even with low mana.
        m_buttonUseElixir.isEnabled = CurrentElixirLimit < MaxElixirLimit && CurrentMana < MaxMana;
    }

    /// <summary>
    /// Resets the button and flags on each call, then picks one display: a running research job
    /// (time-based bar, donate disabled), donation progress (donation/TotalExp), or maxed (button
    /// hidden, bar full).
    /// </summary>
    protected void UpdateExp()
    {
        m_canResearch = false;
        m_buttonDonate.gameObject.SetActive(true);
        m_buttonDonate.isEnabled = true;
        m_labelDonate.text = ScriptLocalization.Get("alliance_altar_go_to_donations", true);
        DB.AllianceTechData techData = DBManager.inst.DB_AllianceTech.GetCurAllicenTechByType(DRAGON_ALTAR_TECH_TYPE);
        AllianceTechInfo allianceTechInfo = null;
        long donation = 0;
        if (techData != null)
        {
            m_researchId = techData.researchId;
            donation = techData.donation;
            allianceTechInfo = ConfigManager.inst.DB_AllianceTech.GetItem(techData.researchId); 
        } else {
            // With no tech record, progress is shown against the level 0 config with zero
            // donation.
            allianceTechInfo = ConfigManager.inst.DB_AllianceTech.GetTechInfoByTypeAndLevel(DRAGON_ALTAR_TECH_TYPE, 0);
        }
        if (allianceTechInfo == null)
        {
            D.error("can not found alliance tech config with type {0}", DRAGON_ALTAR_TECH_TYPE);
            return;
        }
        if (allianceTechInfo.Level < MaxAllianceTempleLevel)
        {
            // A nonzero jobId means a research job is running.
            if (techData != null && techData.jobId != 0)
            {
                string expString = ScriptLocalization.Get("alliance_knowledge_research_in_progress", true);
                JobHandle job = JobManager.Instance.GetJob(techData.jobId);
                // If the job is not found, the label shows no remaining time and the bar keeps its
                // previous value.
                if (job != null)
                {
                    expString += string.Format("({0})", Utils.FormatTime(job.LeftTime(), false, false, true));
                    long length = job.EndTime() - job.StartTime();
                    // Example: start 100 and end 700 give a length of 600; with 150 left, the bar
                    // shows 1 - 150/600 = 0.75.
                    m_sliderExp.value = 1f - job.LeftTime() / (float)length;
                }
                m_labelExp.text = expString;
                m_buttonDonate.isEnabled = false;
            }
            else
            {
                string expString = string.Format(
                    "{0}/{1}",
                    donation,
                    allianceTechInfo.TotalExp);
                Dictionary<string, string> param = new Dictionary<string, string>();
                // The next-level text shows the current level plus one, so level 2 shows "3".
                param.Add("0", (allianceTechInfo.Level + 1).ToString());
                string nextInfo = ScriptLocalization.GetWithPara("alliance_altar_unlocks_next_level", param, true);
                m_labelExp.text = string.Format("{0} ({1})", expString, nextInfo);
                m_sliderExp.value = donation / (float)allianceTechInfo.TotalExp;
                // m_canResearch is set for everyone, but only R4 and R5 members keep a visible
                // button, relabelled for research; for other members the button is hidden.
                if (donation >= allianceTechInfo.TotalExp)
                {
                    m_canResearch = true;
                    if (Utils.IsR4Member() || Utils.IsR5Member()) 
                        m_labelDonate.text = ScriptLocalization.Get("alliance_knowledge_research_button", true);
                    else
                        m_buttonDonate.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            m_buttonDonate.gameObject.SetActive(false);
            m_labelExp.text = ScriptLocalization.Get("id_uppercase_maxed", true);
            m_sliderExp.value = 1f;
        }
    }

    protected void UpdateTempleSkillList()
    {
        // Items are created only while the list is empty; later calls just refresh the existing
        // groups.
        bool requireInitItem = m_allAllianceTempleSkillGroupItem.Count <= 0;
        if (requireInitItem)
        {
            // The range is inclusive: with a maximum of 5, levels 0 to 5 are checked, and a group
            // is made only for levels where IsHaveSkillUnlockAtLevel is true.
            for (int i = 0; i <= MaxAllianceTempleLevel; ++i)
            {
                if (ConfigManager.inst.DB_TempleSkill.IsHaveSkillUnlockAtLevel(i))
                {
                    AllianceTempleSkillGroupItem allianceTempleSkillGroupItem = CreateTempleSkillGroupItem();
                    allianceTempleSkillGroupItem.SetAllianceTempleLevel(i);
                    m_allAllianceTempleSkillGroupItem.Add(allianceTempleSkillGroupItem);
                }
            }
            m_listDirty = true;
        }
        else
        {
            foreach(AllianceTempleSkillGroupItem item in m_allAllianceTempleSkillGroupItem)
            {
                item.UpdateUI();
            }
        }
    }

    /// <summary>
    /// Runs the deferred layout a single time after the groups are created, then clears the flag.
    /// </summary>
    protected void LateUpdate()
    {
        if (m_listDirty)
        {
            m_listDirty = false;
            m_tableSkillGroup.repositionNow = true;
            m_tableSkillGroup.Reposition();
            // Movement is switched to Unrestricted only for the reset and then restored to
            // Horizontal, and momentum is zeroed so the list does not keep drifting afterwards.
            m_scrollViewSkillGroup.movement = UIScrollView.Movement.Unrestricted;
            m_scrollViewSkillGroup.ResetPosition();
            m_scrollViewSkillGroup.movement = UIScrollView.Movement.Horizontal;
            m_scrollViewSkillGroup.currentMomentum = Vector3.zero;
        }
    }

    protected AllianceTempleSkillGroupItem CreateTempleSkillGroupItem()
    {
        GameObject prefab = GameObject.Instantiate(m_skillGroupTemplate.gameObject);
        prefab.SetActive(true);
        // SetParent keeps the world transform, so the local scale is reset to one after
        // reparenting under the table.
        prefab.transform.SetParent(m_tableSkillGroup.transform);
        prefab.transform.localScale = Vector3.one;
        return prefab.GetComponent<AllianceTempleSkillGroupItem>();
    }

    #region button actions

    /// <summary>
    /// In research mode a request is sent unless another research is already running. Otherwise the
    /// donation popup opens, but only when the alliance level meets the current tech's requirement.
    /// </summary>
    public void OnDonateButtonClicked()
    {
        if (PlayerData.inst.allianceData == null)
        {
            return;
        }
        if (m_canResearch)
        {
            if (DBManager.inst.DB_AllianceTech.researchingId != 0)
            {
                UIManager.inst.toast.Show(ScriptLocalization.Get("toast_alliance_tech_already_researching", true), null, 3f, false);
            }
            else
            {
                Hashtable postData = Utils.Hash(
                    "research_id", m_researchId
                );
                RequestManager.inst.SendRequest("AllianceTech:research", postData,
                    delegate(bool result, object orgData)
                    {
                        // The dialog refreshes whether or not the request succeeded.
                        UpdateUI();
                    }, true);
            }
        }
        else
        {
            int techLevel = this.CurrentTechReqAllianceLevel;
            // Example: a requirement of 5 with the alliance at level 4 shows the toast with "5",
            // and no popup opens.
            if (PlayerData.inst.allianceData.allianceLevel < techLevel)
            {
                var param = new Dictionary<string, string>();
                param.Add("0", techLevel.ToString());
                string t = ScriptLocalization.GetWithPara("toast_alliance_level_needed_num", param, true);
                UIManager.inst.toast.Show(t, null, 3f, true);
            }
            else
            {
                AllianceTechDonateDlg.AllianceTechDonateParam param = new AllianceTechDonateDlg.AllianceTechDonateParam();
                param.researchId = CurrentTechId;
                UIManager.inst.OpenPopup("AllianceTech/AllianceTechDonatePopUp", param);
            }
        }
    }

    public void OnUseElixirButtonClicked()
    {
        UIManager.inst.OpenPopup("Alliance/DragonAltarRestoreManaPopup", null);
    }

    #endregion
}
