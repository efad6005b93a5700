/*
 * Popup that shows one dragon skill: its icon, name, level, artifact bonus level, star level and a
 * list of benefit rows. OnShow reads the Parameter, looks up the skill's main and group config,
 * and calls UpdateUI. The effective level is the skill level plus the artifact bonus, and the
 * group's config entry for that level supplies the benefits. UpdateBenefits destroys the rows it
 * cloned earlier and clones the template once per benefit. isDistribute decides whether the
 * distribute or the undistribute button appears, and each button closes the popup before calling
 * its matching callback with the skill id.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;

public class DragonSkillDetailPopup : Popup
{
    /// <summary>
    /// Filled in by the caller. OnEquip is called from the distribute button, which is shown when
    /// isDistribute is true, and OnUnEquip is called from the undistribute button, which is shown
    /// otherwise.
    /// </summary>
    public class Parameter : Popup.PopupParameter
    {
        public string usability;
        public long skillId;
        public bool isDistribute;
        public OnDragonSkillEquipCallback OnEquip;
        public OnDragonSkillUnEquipCallback OnUnEquip;
    }

    public UILabel m_SkillName;
    public UILabel m_SkillLevel;
    public UITexture m_SkillIcon;
    public UIButton m_Distribute;
    public UIButton m_Undistribute;
    public UILabel m_extraLevel;

    public GameObject m_rootStarLevel;
    public UILabel m_labelStarLevel;

    [SerializeField]
    private DragonSkillPropertyChangeItem _propertyChangeItemTemplate;
    [SerializeField]
    private UITable _tableBenefits;
    [SerializeField]
    private UIScrollView _scrollViewBenefits;

    private Parameter m_Parameter;
    private ConfigDragonSkillMainInfo m_DragonSkillMainInfo;
    private ConfigDragonSkillGroupInfo m_DragonSkillGroupInfo;
    /// <summary>
    /// Config entry at the effective level; UpdateBenefits prefers it over m_DragonSkillMainInfo
    /// when building the rows.
    /// </summary>
    private ConfigDragonSkillMainInfo m_LevelSkill;
    private List<DragonSkillPropertyChangeItem> _allPropertyChangeItem = new List<DragonSkillPropertyChangeItem>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        m_Parameter = orgParam as Parameter;

        // The template stays hidden, so only its clones appear in the table.
        _propertyChangeItemTemplate.gameObject.SetActive(false);
        m_DragonSkillMainInfo = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfo(m_Parameter.skillId);
        // The group lookup is skipped when the skill id has no config, and UpdateUI then only sets
        // which button is visible.
        m_DragonSkillGroupInfo = (m_DragonSkillMainInfo != null) ? ConfigManager.inst.DB_ConfigDragonSkillGroup.GetDragonSkillGroupInfo(m_DragonSkillMainInfo.group_id) : null;
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    void UpdateUI()
    {
        m_rootStarLevel.SetActive(false);
        m_Distribute.gameObject.SetActive(m_Parameter.isDistribute);
        m_Undistribute.gameObject.SetActive(!m_Parameter.isDistribute);

        if (m_DragonSkillMainInfo != null)
        {
            BuilderFactory.Instance.HandyBuild(m_SkillIcon, m_DragonSkillGroupInfo.IconPath, null);
            m_SkillName.text = Utils.XLAT(m_DragonSkillGroupInfo.localization_name);
            m_SkillLevel.text = m_DragonSkillMainInfo.level.ToString();

            int extraLev = DB.DBManager.inst.DB_Artifact.GetExtarLevel(PlayerData.inst.uid, m_DragonSkillGroupInfo.internalId);
            m_extraLevel.text = extraLev > 0 ? "+" + extraLev : string.Empty;

            int level = m_DragonSkillMainInfo.level;
            // For example, a level 5 skill with a +2 artifact bonus reads its benefits from the
            // group's level 7 config.
            level += extraLev;
            ConfigDragonSkillMainInfo levelSkill = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfoOfGrounpByLevel(m_DragonSkillMainInfo.group_id, level, true);
            m_LevelSkill = levelSkill;
            var benefits = levelSkill.benefit.GetBenefitsPairs(false);
            long pid = benefits[0].internalID;
            double value = benefits[0].value;
            PropertyDefinition propDefinition = ConfigManager.inst.DB_Properties[pid];

            if (PlayerData.inst.dragonData != null)
            {
                int starLevel = PlayerData.inst.dragonData.GetSkillGroupStarLevel(m_DragonSkillMainInfo.group_id);
                if (starLevel > 0)
                {
                    m_rootStarLevel.SetActive(true);
                    m_labelStarLevel.text = starLevel.ToString();
                }
            }
            if (m_Parameter.isDistribute)
            {
                bool skillEquipped = PlayerData.inst.dragonData.Skills.IsSetupSkill(m_Parameter.usability, m_Parameter.skillId);
                bool isFull = PlayerData.inst.dragonController.IsFull(m_Parameter.usability);
                // Distribute is disabled when the skill is already equipped for this usability or
                // when the usability has no free slot.
                m_Distribute.isEnabled = !skillEquipped && !isFull;
            }

            UpdateBenefits();
        }
    }

    protected void UpdateBenefits()
    {
        foreach (var item in _allPropertyChangeItem)
        {
            // The Unity object check skips rows that have already been destroyed elsewhere.
            if (item)
            {
                // Destroy only takes effect at the end of the frame, so detaching first keeps the
                // table's Reposition below from laying out rows that are about to go.
                item.transform.parent = null;
                GameObject.Destroy(item.gameObject);
            }
        }
        _allPropertyChangeItem.Clear();
        if (m_DragonSkillMainInfo != null)
        {
            List<Benefits.BenefitValuePair> current = (m_LevelSkill ?? m_DragonSkillMainInfo).benefit.GetBenefitsPairs(false);
            for (int i = 0; i < current.Count; i++)
            {
                GameObject clone = Utils.DuplicateGOB(_propertyChangeItemTemplate.gameObject);
                NGUITools.SetActive(clone, true);
                DragonSkillPropertyChangeItem item = clone.GetComponent<DragonSkillPropertyChangeItem>();
                // Passing a null next value and false means each row shows only the current value,
                // with no level-up marker.
                item.SetData(current[i], null, false);
                _allPropertyChangeItem.Add(item);
            }
            // The table is laid out after all rows are added, and then the scroll view is reset to
            // its start.
            _tableBenefits.Reposition();
            _scrollViewBenefits.ResetPosition();
        }
    }

    public void OnEquip()
    {
        // The popup is closed before the callback runs, in both the equip and unequip handlers.
        OnCloseClick();
        if (m_Parameter.OnEquip != null)
        {
            m_Parameter.OnEquip.Invoke(m_DragonSkillMainInfo.internalId);
        }
    }

    public void OnUnEquip()
    {
        OnCloseClick();
        if (m_Parameter.OnUnEquip != null)
        {
            m_Parameter.OnUnEquip.Invoke(m_DragonSkillMainInfo.internalId);
        }
    }

	public void OnCloseClick()
    {
		UIManager.inst.ClosePopup(ID);
    }

}
