/*
 * Displays one slot of a dragon skill bar and handles taps on it. SetData resolves the skill id to
 * its main and group config and looks up the slot's unlock level from its index. It then redraws
 * the icon, level, star level and extra level, and passes the lock state to the emblem slot. A
 * single tap waits 0.3 seconds, and a double tap within that time cancels the wait. A single tap
 * opens the skill detail popup and a double tap unequips through OnUnEquip; on empty or locked
 * slots a tip is shown instead. Emblem taps open either the inset popup or the removal popup.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using DB;
using UI;

/// <summary>
/// Called with the internal id of the skill to remove.
/// </summary>
public delegate void OnDragonSkillUnEquipCallback(long skillID);

public class DragonSkillBarSlot : MonoBehaviour
{
    private const string TEXTURE_PATH = "Texture/Dragon/";

    public UITexture m_EmptyIcon;
    public UITexture m_SkillIcon;
    public UILabel m_SkillLevel;
    public UILabel m_SlotUnlockLevel;
    public UILabel m_extraLev;
    public GameObject m_LevelObject;
    public GameObject m_EmptyObject;
    public GameObject m_LockObject;

    public GameObject m_rootStarLevel;
    public UILabel m_labelStarLevel;

    /// <summary>
    /// Set by the owning bar before SetData. It selects the empty-slot icon and is passed on to the
    /// detail popup.
    /// </summary>
    public string Usability;
    /// <summary>
    /// Position in the bar. It is compared with the dragon's unlocked slot count and used to look
    /// up the unlock level.
    /// </summary>
    public int SlotIndex;

    public DragonEmblemSlot EmblemSlot;

    public OnDragonSkillUnEquipCallback OnUnEquip;

    private ConfigDragonSkillMainInfo m_DragonSkillMainInfo;
    private ConfigDragonSkillGroupInfo m_DragonSkillGroupInfo;
    /// <summary>
    /// The level shown on the lock and in the locked-slot toast.
    /// </summary>
    private int m_UnlockLevel;

    /// <summary>
    /// Handle of the pending single-tap timer; while it is non-null, a tap is waiting to see
    /// whether a second one follows.
    /// </summary>
    private Coroutine m_DoubleClickRoutine;
    /// <summary>
    /// Uid passed to SetData, used for the extra level lookup in DB_Artifact.
    /// </summary>
    private long _uid;

    public void SetData(long uid, long skill_id)
    {
        _uid = uid;
        m_DragonSkillMainInfo = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfo(skill_id);
        // When no main info is found, the group info also stays null; a null main info marks the
        // slot as empty everywhere else in this class.
        m_DragonSkillGroupInfo = m_DragonSkillMainInfo == null ? null : ConfigManager.inst.DB_ConfigDragonSkillGroup.GetDragonSkillGroupInfo(m_DragonSkillMainInfo.group_id);
        m_UnlockLevel = ConfigManager.inst.DB_ConfigDragon.GetSlotUnlockLevel(SlotIndex);
        UpdateUI();

        bool isLocked = IsLocked();
        // The lock state comes from the dragon's current level and is passed to the emblem slot
        // along with the index and skill id.
        EmblemSlot.SetData(isLocked, SlotIndex, skill_id, OnEmblemClick);
    }

    public ConfigDragonSkillMainInfo dragonSkill
    {
        get
        {
            return m_DragonSkillMainInfo;
        }
    }

    public long dragonSkillID
    {
        get
        {
            // 0 stands for an empty slot, matching the id the bar writes when it clears slots.
            return m_DragonSkillMainInfo == null ? 0L : m_DragonSkillMainInfo.internalId;
        }
    }

    public void OnSingleClick()
    {
        if (m_DoubleClickRoutine != null)
        {
            StopCoroutine(m_DoubleClickRoutine);
            m_DoubleClickRoutine = null;
        }
        // Each tap cancels any pending timer and starts a new one, so the single-tap action runs
        // 0.3 seconds after the latest tap.
        m_DoubleClickRoutine = StartCoroutine(SingleClickTimeout());
    }

    private IEnumerator SingleClickTimeout()
    {
        yield return new WaitForSeconds(0.3f);

        // The wait has elapsed, so the handle is reset and a later double tap finds nothing to
        // cancel.
        if (m_DoubleClickRoutine != null)
        {
            StopCoroutine(m_DoubleClickRoutine);
            m_DoubleClickRoutine = null;
        }

        // A locked slot reports its unlock level, an unlocked empty slot shows the assign tip, and
        // a filled slot opens the detail popup with isDistribute false and the unequip callback.
        if (!IsLocked())
        {
            if (m_DragonSkillMainInfo != null)
            {
                DragonSkillDetailPopup.Parameter parameter = new DragonSkillDetailPopup.Parameter();
                parameter.usability = Usability;
                parameter.skillId = m_DragonSkillMainInfo.internalId;
                parameter.isDistribute = false;
                parameter.OnUnEquip = OnUnEquip;
                UIManager.inst.OpenPopup("Dragon/DragonSkillDetailPopup", parameter);
            }
            else
            {
                string content = ScriptLocalization.Get("dragon_skill_assign_empty_slot_tip");
                UIManager.inst.toast.Show(content, null);
            }
        }
        else
        {
            Dictionary<string, string> para = new Dictionary<string, string>();
            para["num"] = m_UnlockLevel.ToString();
            string content = ScriptLocalization.GetWithPara("toast_dragon_skill_slot_locked", para);
            UIManager.inst.toast.Show(content, null);
        }
    }

    public void OnDoubleClick()
    {
        // Cancels the pending single-tap timer so the detail popup does not also open.
        if (m_DoubleClickRoutine != null)
        {
            StopCoroutine(m_DoubleClickRoutine);
            m_DoubleClickRoutine = null;
        }

        // A filled slot is unequipped without a lock check; only empty slots fall through to the
        // locked or empty tips.
        if (m_DragonSkillMainInfo != null && OnUnEquip != null)
            OnUnEquip(m_DragonSkillMainInfo.internalId);
        else if (IsLocked())
        {
            Dictionary<string, string> para = new Dictionary<string, string>();
            para["num"] = m_UnlockLevel.ToString();
            string content = ScriptLocalization.GetWithPara("toast_dragon_skill_slot_locked", para);
            UIManager.inst.toast.Show(content, null);
        }
        else
        {
            string content = ScriptLocalization.Get("dragon_skill_assign_empty_slot_tip");
            UIManager.inst.toast.Show(content, null);
        }
    }

    private void OnEmblemClick(long emblemType, DragonEmblemInfo info)
    {
        // With no emblem info, the inset popup opens; otherwise the removal popup receives that
        // info. Both receive the slot index and the skill id, which is 0 for an empty slot.
        if (info == null)
        {
            UIManager.inst.OpenPopup("DragonEmblem/DragonEmblemInsetPopup", new DragonEmblemInsetPopup.Parameter
            {
                emblemType = emblemType,
                slotIndex = SlotIndex,
                skillID = m_DragonSkillMainInfo == null ? 0L : m_DragonSkillMainInfo.internalId
            });
        }
        else
        {
            UIManager.inst.OpenPopup("DragonEmblem/DragonEmblemRemovePopup", new DragonEmblemRemovePopup.Parameter
            {
                emblemInfo = info,
                slotIndex = SlotIndex,
                skillID = m_DragonSkillMainInfo == null ? 0L : m_DragonSkillMainInfo.internalId,
            });
        }
    }

    private void UpdateUI()
    {
        // The star badge starts hidden and is shown only for a filled, unlocked slot whose star
        // level is above 0.
        m_rootStarLevel.SetActive(false);
        // The empty icon depends only on usability; an unknown usability gives an empty name, so
        // the path ends at the folder.
        BuilderFactory.Instance.HandyBuild(m_EmptyIcon, TEXTURE_PATH + GetEmptyIconPath(Usability), null);

        int level = 0;
        if (m_DragonSkillMainInfo != null)
            level = DBManager.inst.DB_Artifact.GetExtarLevel(_uid, m_DragonSkillMainInfo.group_id);

        // An extra level of 2 shows "+2", and 0 or less shows nothing. On empty slots the level
        // stays 0, because the lookup needs main info.
        m_extraLev.text = level > 0 ? "+" + level : string.Empty;

        // Exactly one of the level, empty and lock objects ends up active.
        if (!IsLocked())
        {
            if (m_DragonSkillMainInfo != null)
            {
                BuilderFactory.Instance.HandyBuild(m_SkillIcon, m_DragonSkillGroupInfo.IconPath, null);
                m_SkillLevel.text = m_DragonSkillMainInfo.level.ToString();

                if (PlayerData.inst.dragonData != null)
                {
                    int skillStarLevel = PlayerData.inst.dragonData.GetSkillGroupStarLevel(m_DragonSkillMainInfo.group_id);
                    if (skillStarLevel > 0)
                    {
                        m_rootStarLevel.SetActive(true);
                        m_labelStarLevel.text = skillStarLevel.ToString();
                    }
                }
                m_LevelObject.SetActive(true);
                m_EmptyObject.SetActive(false);
                m_LockObject.SetActive(false);
            }
            else
            {
                m_SkillIcon.mainTexture = null;
                m_LevelObject.SetActive(false);
                m_EmptyObject.SetActive(true);
                m_LockObject.SetActive(false);
            }
        }
        else
        {
            m_SkillIcon.mainTexture = null;
            m_LevelObject.SetActive(false);
            m_EmptyObject.SetActive(false);
            m_LockObject.SetActive(true);
            // Shows the level at which the slot opens, for example "Lv. 10".
            m_SlotUnlockLevel.text = "Lv. " + m_UnlockLevel.ToString();
        }
    }

    private bool IsLocked()
    {
        DragonInfo dragonInfo = ConfigManager.inst.DB_ConfigDragon.GetDragonInfoByLevel(PlayerData.inst.dragonData.Level);
        int skillSlotNum = dragonInfo.skill_slot;
        // Slots unlock from index 0 upward: with skill_slot 3, indices 0-2 are open and 3-7 are
        // locked.
        return SlotIndex >= skillSlotNum;
    }

    /// <summary>
    /// Maps each usability to its empty-slot icon name.
    /// </summary>
    private static string GetEmptyIconPath(string type)
    {
        switch (type)
        {
            case "attack":
                return "icon_dragon_skill_attack";
            case "defend":
                return "icon_dragon_skill_defense";
            case "gather":
                return "icon_dragon_skill_gather";
            case "attack_monster":
                return "icon_dragon_skill_monster";
            default:
                return string.Empty;
        }
    }
}
