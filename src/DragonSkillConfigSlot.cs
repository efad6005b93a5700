/*
 * Shows the highest learned skill of one skill group in a configuration list, with its icon,
 * level, artifact bonus level, an equipped marker and a star level. SetData stores the usability,
 * the group and the equip callback, looks up the group's top learned skill from the dragon
 * controller, and then calls UpdateUI. Clicks are told apart with a 0.3-second coroutine. A single
 * click starts a timer that opens the detail popup when it runs out, and a double click inside
 * that window cancels the timer and calls the equip callback directly.
 */
using UnityEngine;
using System.Collections;
using DB;
using UI;

public class DragonSkillConfigSlot : MonoBehaviour
{
    public UITexture m_SkillIcon;
    public UILabel m_SkillLevel;
    public UILabel m_extraLev;
    public GameObject m_Equipped;

    public GameObject m_rootStarLevel;

    public UILabel m_labelStarLevel;

    private string m_Usablity;
    private OnDragonSkillEquipCallback m_OnEquip;
    private ConfigDragonSkillGroupInfo m_DragonSkillGroup;
    private ConfigDragonSkillMainInfo m_DragonSkill;

    /// <summary>
    /// Holds the pending single-click timer; while it is non-null, a single click is still waiting
    /// to be resolved.
    /// </summary>
    private Coroutine m_DoubleClickRoutine;

    public void SetData(string usability, ConfigDragonSkillGroupInfo dragonSkillGroupInfo, OnDragonSkillEquipCallback onEquip)
    {
        m_Usablity = usability;
        m_DragonSkillGroup = dragonSkillGroupInfo;
        m_DragonSkill = PlayerData.inst.dragonController.GetLearnedTopLevelSkillOfGroup(m_DragonSkillGroup.internalId);
        m_OnEquip = onEquip;
        UpdateUI();
    }

    public void OnSingleClicked()
    {
        // A repeated single click restarts the timer instead of stacking a second popup.
        if (m_DoubleClickRoutine != null)
        {
            StopCoroutine(m_DoubleClickRoutine);
            m_DoubleClickRoutine = null;
        }
        m_DoubleClickRoutine = StartCoroutine(SingleClickTimeout());
    }

    IEnumerator SingleClickTimeout()
    {
        // A double click within this window stops the coroutine before the popup opens.
        yield return new WaitForSeconds(0.3f);
        if (m_DoubleClickRoutine != null)
        {
            StopCoroutine(m_DoubleClickRoutine);
            m_DoubleClickRoutine = null;
        }
        // If the group has no learned skill, the timer ends without opening anything.
        if (m_DragonSkill != null)
        {
            DragonSkillDetailPopup.Parameter parameter = new DragonSkillDetailPopup.Parameter();
            parameter.usability = m_Usablity;
            parameter.skillId = m_DragonSkill.internalId;
            // Setting isDistribute to true makes the popup show its distribute button and hide the
            // undistribute one.
            parameter.isDistribute = true;
            parameter.OnEquip = m_OnEquip;
            UIManager.inst.OpenPopup("Dragon/DragonSkillDetailPopup", parameter);
        }
    }

    public void OnDoubleClicked()
    {
        if (m_DoubleClickRoutine != null)
        {
            StopCoroutine(m_DoubleClickRoutine);
            m_DoubleClickRoutine = null;
        }
        if (m_OnEquip != null)
        {
            m_OnEquip.Invoke(m_DragonSkill.internalId);
        }
    }

    public void UpdateUI()
    {
        // The star root is hidden first, so it stays hidden unless a positive star level is found
        // below.
        m_rootStarLevel.SetActive(false);
        BuilderFactory.Instance.HandyBuild(m_SkillIcon, m_DragonSkillGroup.IconPath, null);
        m_SkillLevel.text = m_DragonSkill.level.ToString();

        int extraLev = DBManager.inst.DB_Artifact.GetExtarLevel(PlayerData.inst.uid, m_DragonSkillGroup.internalId);
        // For example, an artifact bonus of 2 shows "+2", while zero or a negative value shows an
        // empty label.
        m_extraLev.text = extraLev > 0 ? "+" + extraLev : string.Empty;

        bool equipped = PlayerData.inst.dragonData.Skills.IsSetupSkill(m_Usablity, m_DragonSkill.internalId);
        m_Equipped.SetActive(equipped);

        if (PlayerData.inst.dragonData != null)
        {
            int starLevel = PlayerData.inst.dragonData.GetSkillGroupStarLevel(m_DragonSkill.group_id);
            if (starLevel > 0)
            {
                m_rootStarLevel.SetActive(true);
                m_labelStarLevel.text = starLevel.ToString();
            }
        }
    }
}
