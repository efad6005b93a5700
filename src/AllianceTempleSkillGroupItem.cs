/*
 * Builds one column of skill cells for a single temple level, split into attack, defense and
 * development grids. SetAllianceTempleLevel stores the level and builds the column, and the dialog
 * calls UpdateUI again every second. Real skill cells are cached by skill id and reused. A group
 * with no skills at this level gets one placeholder cell, which is locked. The level label is
 * coloured by whether the player's temple level has reached this column's level.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class AllianceTempleSkillGroupItem : MonoBehaviour
{
    [SerializeField]
    protected Color m_labelEnabledColor;
    [SerializeField]
    protected Color m_labelDisabledColor;
    [SerializeField]
    private AllianceTempleSkillItem m_skillItemTemplate;
    [SerializeField]
    protected UILabel m_labelLevel;
    [SerializeField]
    protected UIGrid m_attackSkillContainer;
    [SerializeField]
    protected UIGrid m_defendSkillContainer;
    [SerializeField]
    protected UIGrid m_developSkillContainer;

    protected int m_allianceTempleLevel;

    /// <summary>
    /// Holds at most one placeholder per group name, so repeated updates do not create more.
    /// </summary>
    private Dictionary<string, AllianceTempleSkillItem> m_emptyItem = new Dictionary<string, AllianceTempleSkillItem>();
    /// <summary>
    /// Keyed by the skill's internalId so that each refresh reuses the same cell instead of
    /// creating a new one.
    /// </summary>
    protected Dictionary<long, AllianceTempleSkillItem> m_allTempleSkillItem = new Dictionary<long, AllianceTempleSkillItem>();

    public void SetAllianceTempleLevel(int allianceTempleLevel)
    {
        m_allianceTempleLevel = allianceTempleLevel;
        UpdateUI();
    }

    public void UpdateUI()
    {
        int currentLevel = Utils.GetPlayerAllianceTempleLevel();
        // Example: with the player's temple at level 3, the column for level 5 uses the disabled
        // colour.
        bool enabled = currentLevel >= m_allianceTempleLevel;
        m_labelLevel.color = enabled ? m_labelEnabledColor : m_labelDisabledColor;
        // The localised level prefix is joined directly to the number, with no separator added in
        // code.
        m_labelLevel.text = ScriptLocalization.Get("id_lv", true) + m_allianceTempleLevel;
        List<TempleSkillInfo> attackSkillList = ConfigManager.inst.DB_TempleSkill.GetByLevelAndGroup(m_allianceTempleLevel, "attack");
        if (attackSkillList != null && attackSkillList.Count > 0)
        {
            foreach(TempleSkillInfo templeSkillInfo in attackSkillList)
            {
                AllianceTempleSkillItem allianceTempleSkillItem = GetAllianceTempleSkillItem(templeSkillInfo);
                allianceTempleSkillItem.SetTempleSkillInfo(templeSkillInfo);
            }
        }
        else
        {
            // Lock does its work only on the first call, so this runs safely every refresh.
            GetItem("attack").Lock();
        }
        List<TempleSkillInfo> defenseSkillList = ConfigManager.inst.DB_TempleSkill.GetByLevelAndGroup(m_allianceTempleLevel, "defense");
        if (defenseSkillList != null && defenseSkillList.Count > 0)
        {
            foreach (TempleSkillInfo templeSkillInfo in defenseSkillList)
            {
                AllianceTempleSkillItem allianceTempleSkillItem = GetAllianceTempleSkillItem(templeSkillInfo);
                allianceTempleSkillItem.SetTempleSkillInfo(templeSkillInfo);
            }
        }
        else
        {
            GetItem("defense").Lock();
        }
        List<TempleSkillInfo> developSkillList = ConfigManager.inst.DB_TempleSkill.GetByLevelAndGroup(m_allianceTempleLevel, "development");
        if (developSkillList != null && developSkillList.Count > 0)
        {
            foreach (TempleSkillInfo templeSkillInfo in developSkillList)
            {
                AllianceTempleSkillItem allianceTempleSkillItem = GetAllianceTempleSkillItem(templeSkillInfo);
                allianceTempleSkillItem.SetTempleSkillInfo(templeSkillInfo);
            }
        }
        else
        {
            GetItem("development").Lock();
        }
        // 刷新排版
        m_attackSkillContainer.repositionNow = true;
        m_attackSkillContainer.Reposition();
        m_defendSkillContainer.repositionNow = true;
        m_defendSkillContainer.Reposition();
        m_developSkillContainer.repositionNow = true;
        m_developSkillContainer.Reposition();
    }

    /// <summary>
    /// Maps a group name to its grid; any other name gives null, and the cell is then parented at
    /// the scene root.
    /// </summary>
    protected Transform GetTempleSkillContainer(string group)
    {
        if (group == "attack")
        {
            return m_attackSkillContainer.transform;
        }
        else if (group == "defense")
        {
            return m_defendSkillContainer.transform;
        }
        else if (group == "development")
        {
            return m_developSkillContainer.transform;
        }
        return null;
    }


    /// <summary>
    /// Creates the group's placeholder under that group's grid the first time and returns the
    /// cached one afterwards.
    /// </summary>
    private AllianceTempleSkillItem GetItem(string group)
    {
        if (m_emptyItem.ContainsKey(group))
        {
            return m_emptyItem[group];
        }
        GameObject go = GameObject.Instantiate(m_skillItemTemplate.gameObject);
        // SetParent keeps world scale, so local scale is reset to one; the same applies to real
        // skill cells.
        go.transform.SetParent(GetTempleSkillContainer(group));
        go.transform.localScale = Vector3.one;
        AllianceTempleSkillItem item = go.GetComponent<AllianceTempleSkillItem>();
        m_emptyItem.Add(group, item);
        return item;
    }

    /// <summary>
    /// Returns the cached cell for this skill id, or creates one under the grid named by the
    /// skill's own Group and caches it.
    /// </summary>
    protected AllianceTempleSkillItem GetAllianceTempleSkillItem(TempleSkillInfo templeSkillInfo)
    {
        if (m_allTempleSkillItem.ContainsKey(templeSkillInfo.internalId))
        {
            return m_allTempleSkillItem[templeSkillInfo.internalId];
        }
        GameObject go = GameObject.Instantiate(m_skillItemTemplate.gameObject);
        go.transform.SetParent(GetTempleSkillContainer(templeSkillInfo.Group));
        go.transform.localScale = Vector3.one;
        AllianceTempleSkillItem item = go.GetComponent<AllianceTempleSkillItem>();
        m_allTempleSkillItem.Add(templeSkillInfo.internalId, item);
        return item;
    }
}
