/*
 * Lists the learned skills of one kind as a scrolling grid of slots that can be equipped. UpdateUI
 * destroys the current slots and creates one slot from the prefab per skill group, giving each the
 * usability and the OnEquip callback. It then repositions the grid and resets the scroll view.
 * While the component is enabled, any DB_Dragon change for the player's uid makes every slot
 * redraw itself without rebuilding the list.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;

public delegate void OnDragonSkillEquipCallback(long skillID);

public class DragonSkillConfigContainer : MonoBehaviour
{
    /// <summary>
    /// Handed to each slot that UpdateUI creates.
    /// </summary>
    public OnDragonSkillEquipCallback OnEquip;

    public UIGrid m_Grid;
    public UIScrollView m_ScrollView;
    public GameObject m_ItemPrefab;

    private List<DragonSkillConfigSlot> m_SkillConfigList = new List<DragonSkillConfigSlot>();

    private void OnEnable()
    {
        DBManager.inst.DB_Dragon.onDataChanged += new System.Action<long>(OnDragonDataChanged);
    }

    private void OnDisable()
    {
        if (GameEngine.IsAvailable && !GameEngine.IsShuttingDown)
        {
            DBManager.inst.DB_Dragon.onDataChanged -= new System.Action<long>(OnDragonDataChanged);
        }
    }

    private void OnDragonDataChanged(long generalID)
    {
        if (generalID == PlayerData.inst.uid)
        {
            for (int i = 0; i < m_SkillConfigList.Count; i++)
                m_SkillConfigList[i].UpdateUI();
        }
    }

    public void UpdateUI(string usability, List<ConfigDragonSkillGroupInfo> dragonSkillGroupList)
    {
        Clear();

        for (int i = 0; i < dragonSkillGroupList.Count; i++)
        {
            ConfigDragonSkillGroupInfo skillInfo = dragonSkillGroupList[i];

            // Each copy is activated and placed under the grid.
            GameObject item = GameObject.Instantiate(m_ItemPrefab);
            item.SetActive(true);
            item.transform.parent = m_Grid.transform;
            // Scale is reset after reparenting, because setting transform.parent keeps the world
            // scale, which changes the local scale under a scaled UI root.
            item.transform.localScale = Vector3.one;
            DragonSkillConfigSlot slot = item.GetComponent<DragonSkillConfigSlot>();
            slot.SetData(usability, skillInfo, OnEquip);
            m_SkillConfigList.Add(slot);
        }

        // The grid is laid out once all items are added, and then the scroll view moves back to
        // its start.
        m_Grid.Reposition();
        m_ScrollView.ResetPosition();
    }

    public void Clear()
    {
        for (int i = 0; i < m_SkillConfigList.Count; i++)
        {
            DragonSkillConfigSlot slot = m_SkillConfigList[i];
            // Detached before Destroy, because Destroy only takes effect at the end of the frame
            // and the grid would otherwise still see the old children when it repositions.
            slot.transform.parent = null;
            GameObject.Destroy(slot.gameObject);
        }

        m_SkillConfigList.Clear();
    }
}
