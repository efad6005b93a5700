/*
 * Keeps a bar of eight skill slots for one usability, such as attack or defend, in step with the
 * player's dragon data and with the server. SetData selects the usability and fills the slots from
 * the dragon's skill bar list. While the component is enabled, any DB_Dragon change for the
 * player's uid refills them. Equip puts a skill in the first free unlocked slot, and UnEquip
 * removes one and shifts the later skills left. Both change the slots locally first, then send the
 * whole unlocked column to the server and show a toast on success. The dragon's level config
 * decides how many slots are unlocked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;

public class DragonSkillBar : MonoBehaviour
{
    /// <summary>
    /// Must hold at least eight entries, since UpdateUI and GetEquippedSlot index 0 to 7 without
    /// checking the length.
    /// </summary>
    public DragonSkillBarSlot[] m_Slots;

    /// <summary>
    /// Serves both as the key for the dragon's skill bar list and as the column name sent to the
    /// server.
    /// </summary>
    private string m_Usability;

    private void OnEnable()
    {
        DBManager.inst.DB_Dragon.onDataChanged += OnDragonDataChanged;
    }

    private void OnDisable()
    {
        // Unsubscribing is skipped when the engine is unavailable or shutting down.
        if (GameEngine.IsAvailable && !GameEngine.IsShuttingDown)
        {
            DBManager.inst.DB_Dragon.onDataChanged -= OnDragonDataChanged;
        }
    }

    private void OnDragonDataChanged(long generalID)
    {
        if (generalID == PlayerData.inst.uid)
        {
            UpdateUI();
        }
    }

    public void SetData(string usability)
    {
        m_Usability = usability;
        UpdateUI();
    }

    private void UpdateUI()
    {
        List<long> skillBar = PlayerData.inst.dragonData.Skills.GetSkillBar(m_Usability);
        // All eight slots are refreshed, locked ones included, so each also receives its index,
        // the usability and the unequip callback before SetData redraws it.
        for (int i = 0; i < 8; i++)
        {
            m_Slots[i].Usability = m_Usability;

            m_Slots[i].SlotIndex = i;

            m_Slots[i].OnUnEquip = UnEquip;

            // Positions past the end of the stored list, or all positions when there is no list,
            // are cleared with skill id 0. A list of 3 fills slots 0-2 and empties slots 3-7.
            if (skillBar != null && i < skillBar.Count)
            {
                m_Slots[i].SetData(PlayerData.inst.dragonData.Uid, skillBar[i]);
            }
            else
            {
                m_Slots[i].SetData(PlayerData.inst.uid, 0);
            }
        }
    }

    public void Equip(long skill_id)
    {
        // Nothing happens when the skill is already on the bar or when every unlocked slot is
        // full.
        DragonSkillBarSlot equippedSlot = GetEquippedSlot(skill_id);
        if (equippedSlot == null)
        {
            DragonSkillBarSlot freeSlot = GetFreeSlot();
            if (freeSlot != null)
            {
                // The slot shows the skill before the server replies; a failed reply shows no
                // toast and leaves the slot as set.
                freeSlot.SetData(PlayerData.inst.uid, skill_id);
                this.UpdateServerDatabase((ret, data) =>
                {
                    if (ret)
                    {
                        ConfigDragonSkillGroupInfo skillGroupInfo = ConfigManager.inst.DB_ConfigDragonSkillGroup.GetDragonSkillGroupBySkillId(skill_id);
                        Dictionary<string, string> para = new Dictionary<string, string>();
                        para["skill"] = Utils.XLAT(skillGroupInfo.localization_name);
                        string content = I2.Loc.ScriptLocalization.GetWithPara("toast_dragon_skill_assign_success", para);
                        UIManager.inst.toast.Show(content, null, 3f, false);
                        AudioManager.Instance.StopAndPlaySound("sfx_city_dragon_skill_assign");
                    }
                });
            }
        }
    }

    public void UnEquip(long skill_id)
    {
        DragonSkillBarSlot equippedSlot = GetEquippedSlot(skill_id);
        if (equippedSlot != null)
        {
            DragonInfo dragonInfo = ConfigManager.inst.DB_ConfigDragon.GetDragonInfoByLevel(PlayerData.inst.dragonData.Level);
            int skillSlotNum = dragonInfo.skill_slot;

            // Shifts every later unlocked skill one slot left and empties the last unlocked slot.
            // With 4 unlocked slots holding A, B, C and D, removing B gives A, C, D and an empty
            // slot.
            for (int i = equippedSlot.SlotIndex; i < skillSlotNum - 1; i++)
            {
                m_Slots[i].SetData(PlayerData.inst.uid, m_Slots[i + 1].dragonSkillID);
            }

            m_Slots[skillSlotNum - 1].SetData(PlayerData.inst.uid, 0);
            this.UpdateServerDatabase((ret, data) =>
            {
                if (ret)
                {
                    ConfigDragonSkillGroupInfo skillGroupInfo = ConfigManager.inst.DB_ConfigDragonSkillGroup.GetDragonSkillGroupBySkillId(skill_id);
                    Dictionary<string, string> para = new Dictionary<string, string>();
                    para["skill"] = Utils.XLAT(skillGroupInfo.localization_name);
                    string content = I2.Loc.ScriptLocalization.GetWithPara("toast_dragon_skill_unassign_success", para);
                    UIManager.inst.toast.Show(content, null, 3f, false);
                }
            });
        }
    }

    private void UpdateServerDatabase(System.Action<bool, object> callback)
    {
        Hashtable parameters = new Hashtable();
        // Sends only this usability's column, for example skill_column = { attack: [id, id, 0] }
        // for three unlocked slots.
        parameters[m_Usability] = this.GetUpdateParameters();

        Hashtable postData = new Hashtable();
        postData["skill_column"] = parameters;

        MessageHub.inst.GetPortByAction("dragon:updateSkillColumn").SendRequest(postData, callback);
    }

    private ArrayList GetUpdateParameters()
    {
        ArrayList list = new ArrayList();
        DragonInfo dragonInfo = ConfigManager.inst.DB_ConfigDragon.GetDragonInfoByLevel(PlayerData.inst.dragonData.Level);
        int skillSlotNum = dragonInfo.skill_slot;
        // Exactly skill_slot entries are listed, with 0 for empty slots, so locked slots are never
        // sent.
        for (int i = 0; i < skillSlotNum; i++)
        {
            if (m_Slots[i].dragonSkill == null)
            {
                list.Add(0);
            }
            else
            {
                list.Add(m_Slots[i].dragonSkill.internalId);
            }    
        }

        return list;
    }

    private DragonSkillBarSlot GetFreeSlot()
    {
        DragonInfo dragonInfo = ConfigManager.inst.DB_ConfigDragon.GetDragonInfoByLevel(PlayerData.inst.dragonData.Level);
        int skillSlotNum = dragonInfo.skill_slot;
        // Only unlocked slots are searched, in order; the result is null when all of them are
        // filled.
        for (int i = 0; i < skillSlotNum; i++)
        {
            if (m_Slots[i].dragonSkill == null)
            {
                return m_Slots[i];
            }
        }
        return null;
    }

    private DragonSkillBarSlot GetEquippedSlot(long skill_id)
    {
        // All eight slots are searched, locked ones included.
        for (int i = 0; i < 8; i++)
        {
            if (m_Slots[i].dragonSkill != null && m_Slots[i].dragonSkill.internalId == skill_id)
                return m_Slots[i];
        }
        return null;
    }
}
