/*
 * Lets the player assign dragon skills to the bars of four usabilities, one per tab. On show it
 * routes both skill lists' OnEquip to the skill bar and selects the requested tab, or the first
 * one. It then loads the learned light and dark skills and the bar for that tab's usability. A tab
 * change reloads all three only when the selected index actually changes. The dialog also shows a
 * new-emblem marker and a button to the emblem compose dialog.
 */
using I2.Loc;
using UnityEngine;
using UI;
using DB;

public class DragonSkillConfigDialog : Dialog
{
    public class Parameter : DialogParameter
    {
        /// <summary>
        /// Index into m_Toggles, which must be within its length.
        /// </summary>
        public int tabIndex;
    }

    public UIToggle[] m_Toggles;
    public DragonSkillConfigContainer m_LightPanel;
    public DragonSkillConfigContainer m_DarkPanel;
    public DragonSkillBar m_SkillBar;
    public UIButton ButtonGoToEmblem;
    public GameObject EmblemNotify;

    /// <summary>
    /// -1 means nothing is loaded yet. It is reset on every show, so the next toggle check always
    /// reloads.
    /// </summary>
    private int m_SelectedIndex = -1;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        m_LightPanel.OnEquip = OnEquip;
        m_DarkPanel.OnEquip = OnEquip;

        Parameter parameter = orgParam as Parameter;
        m_SelectedIndex = -1;
        if (parameter != null)
        {
            m_Toggles[parameter.tabIndex].Set(true);
        }
        else
        {
            m_Toggles[0].Set(true);
        }

        // Called directly after the reset so the content loads whether or not the toggle raises
        // its own change event.
        OnToggleValueChanged();

        EmblemNotify.SetActive(DragonEmblemManager.Instance.HasNewFlag());
        // Assigned in OnShow and cleared in OnHide, so the button only acts while the dialog is
        // shown.
        UIEventListener.Get(ButtonGoToEmblem.gameObject).onClick = OnGoToEmblem;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        UIEventListener.Get(ButtonGoToEmblem.gameObject).onClick = null;
    }

    public void OnToggleValueChanged()
    {
        int newIndex = GetSelectedIndex();
        // Skips when no toggle is on or the same tab is already loaded, so repeated calls for one
        // tab do not rebuild the lists.
        if (m_SelectedIndex != newIndex && newIndex != -1)
        {
            m_SelectedIndex = newIndex;
            string usability = GetUsability();
            var lightSkills = DBManager.inst.DB_DragonSkill.GetLearnedDragonSkillGroupsByTypeAndUsability(ConfigDragonSkillGroupInfo.LIGHT, usability);
            var darkSkills = DBManager.inst.DB_DragonSkill.GetLearnedDragonSkillGroupsByTypeAndUsability(ConfigDragonSkillGroupInfo.DARK, usability);
            m_LightPanel.UpdateUI(usability, lightSkills);
            m_DarkPanel.UpdateUI(usability, darkSkills);
            m_SkillBar.SetData(usability);
        }
    }

    private void OnEquip(long skill_id)
    {
        this.m_SkillBar.Equip(skill_id);
    }

    private void OnUnEquip(long skill_id)
    {
        this.m_SkillBar.UnEquip(skill_id);
    }

    private string GetUsability()
    {
        // The index order must match the toggle order: 0 attack, 1 defend, 2 gather, 3
        // attack_monster; any other index gives an empty string.
        switch (m_SelectedIndex)
        {
            case 0:
                return "attack";
            case 1:
                return "defend";
            case 2:
                return "gather";
            case 3:
                return "attack_monster";
            default:
                return string.Empty;
        }
    }

    private int GetSelectedIndex()
    {
        // Returns the first toggle that is on, or -1 when none is.
        for (int i = 0; i < m_Toggles.Length; i++)
        {
            if (m_Toggles[i].value)
            {
                return i;
            }
        }
        return -1;
    }

    private void OnGoToEmblem(GameObject go)
    {
        // Opens the compose dialog with no item or slot preselected: index -1, info id 0, slot -1.
        UIManager.inst.OpenDlg("DragonEmblem/DragonEmblemComposeDialog", new DragonEmblemComposeDialog.Parameter
        {
            index = -1,
            currentSelectInfoID = 0L,
            slotIndex = -1
        }, true, true, true);
    }
}
