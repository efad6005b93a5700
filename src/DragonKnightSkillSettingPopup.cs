/*
 * Builds one row per active talent skill of type 1, sorted by internalId, and labels three slots
 * from the stored assignment of dungeon record 0. Slot selection and skill taps are refused for
 * slots above the unlocked count. A tap copies the assignment, moves the skill into the selected
 * slot, and sends it keyed by slot-number strings. On success, the result is copied back into the
 * stored dictionary before the slots are relabeled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;

/// <summary>
/// The dragon knight's battle skills ("DragonKnight/DragonKnightSkillSettingPopup"): the three skill
/// slots of the dungeon run (DragonKnightDungeonData.AssignedSkill; the slots past
/// DragonKnightUtils.GetActiveSkillSlotCount are locked) and the learned active talent skills.
/// Tap a slot, then a skill: the skill moves into that slot (out of any other) and the whole
/// assignment is sent with "dragonKnight:setSkill".
/// </summary>
public class DragonKnightSkillSettingPopup : Popup
{
    private const int SLOT_COUNT = 3;
    private const int ACTIVE_SKILL_TYPE = 1;

    public UILabel slot1Label;
    public UILabel slot2Label;
    public UILabel slot3Label;
    public UIScrollView scrollView;
    public UIGrid grid;
    /// <summary>Skill row template: the skill's name; a tap puts it into the selected slot.</summary>
    public UILabel skillTemplate;

    /// <summary>
    /// Maps each row's GameObject to its talent so a click can find its skill; ClearRows destroys
    /// every key.
    /// </summary>
    private readonly Dictionary<GameObject, DragonKnightTalentInfo> _rows = new Dictionary<GameObject, DragonKnightTalentInfo>();
    /// <summary>
    /// Slots are numbered 1 to 3. Slot 1 is selected by default, and the choice persists across
    /// shows.
    /// </summary>
    private int _selectedSlot = 1;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        skillTemplate.gameObject.SetActive(false);
        ShowSkills();
        UpdateSlots();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearRows();
    }

    private Dictionary<int, long> Assigned
    {
        get
        {
            // Looked up on every access, so later reads see the current record. Null when there is
            // no dungeon data, which every caller handles.
            DragonKnightDungeonData dungeonData = DBManager.inst.DB_DragonKnightDungeon.GetDragonKnightDungeonData(0L);
            return dungeonData != null ? dungeonData.AssignedSkill.talentSkills : null;
        }
    }

    private void ShowSkills()
    {
        ClearRows();
        List<DragonKnightTalentInfo> skills = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightActiveSkillsByType(ACTIVE_SKILL_TYPE);
        skills.Sort((a, b) => a.internalId.CompareTo(b.internalId));
        for (int i = 0; i < skills.Count; i++)
        {
            GameObject go = NGUITools.AddChild(grid.gameObject, skillTemplate.gameObject);
            go.SetActive(true);
            go.GetComponent<UILabel>().text = skills[i].LocName;
            UIEventListener.Get(go).onClick = OnSkillRowClick;
            _rows.Add(go, skills[i]);
        }
        grid.Reposition();
        scrollView.ResetPosition();
    }

    private void UpdateSlots()
    {
        int unlocked = DragonKnightUtils.GetActiveSkillSlotCount();
        // Indexed by slot - 1, so slot 1 uses slot1Label.
        UILabel[] labels = { slot1Label, slot2Label, slot3Label };
        Dictionary<int, long> assigned = Assigned;
        for (int slot = 1; slot <= SLOT_COUNT; slot++)
        {
            UILabel label = labels[slot - 1];
            long talentId = 0;
            if (assigned != null)
                assigned.TryGetValue(slot, out talentId);
            DragonKnightTalentInfo info = talentId > 0 ? ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo(talentId) : null;
            // A locked slot shows the locked text even when a skill is stored for it.
            if (slot > unlocked)
                label.text = Utils.XLAT("id_locked");
            else
                label.text = info != null ? info.LocName : string.Empty;
            // The selected slot is green; the others are white.
            label.color = slot == _selectedSlot ? Color.green : Color.white;
        }
    }

    public void OnSlot1Click()
    {
        SelectSlot(1);
    }

    public void OnSlot2Click()
    {
        SelectSlot(2);
    }

    public void OnSlot3Click()
    {
        SelectSlot(3);
    }

    private void SelectSlot(int slot)
    {
        if (slot > DragonKnightUtils.GetActiveSkillSlotCount())
            return;
        _selectedSlot = slot;
        UpdateSlots();
    }

    private void OnSkillRowClick(GameObject go)
    {
        DragonKnightTalentInfo info;
        // Ignores unknown rows, and a selected slot that is no longer unlocked.
        if (!_rows.TryGetValue(go, out info) || _selectedSlot > DragonKnightUtils.GetActiveSkillSlotCount())
            return;
        // Works on a copy, so the stored assignment changes only after the server accepts the new
        // one.
        Dictionary<int, long> skills = Assigned != null ? new Dictionary<int, long>(Assigned) : new Dictionary<int, long>();
        // The skill leaves any other slot, so it is never in two.
        List<int> oldSlots = new List<int>();
        foreach (KeyValuePair<int, long> pair in skills)
        {
            if (pair.Value == info.internalId)
                oldSlots.Add(pair.Key);
        }
        // The keys are removed after the loop because a dictionary cannot change while it is
        // enumerated. For example, {1: 10, 2: 20} with skill 20 put into slot 1 becomes {1: 20};
        // skill 10 is dropped.
        for (int i = 0; i < oldSlots.Count; i++)
            skills.Remove(oldSlots[i]);
        skills[_selectedSlot] = info.internalId;

        Hashtable assignment = new Hashtable();
        foreach (KeyValuePair<int, long> pair in skills)
            assignment[pair.Key.ToString()] = pair.Value;
        Hashtable postData = new Hashtable();
        postData["uid"] = PlayerData.inst.uid;
        postData["skills"] = assignment;
        MessageHub.inst.GetPortByAction("dragonKnight:setSkill").SendRequest(postData, (bool ret, object data) =>
        {
            // A reply after the popup is destroyed or hidden is ignored, and the stored assignment
            // is then left unchanged.
            if (this == null || !IsShown)
                return;
            if (ret)
            {
                // The stored slots take the accepted assignment, as the drag-and-drop slots do.
                Dictionary<int, long> assigned = Assigned;
                if (assigned != null)
                {
                    assigned.Clear();
                    foreach (KeyValuePair<int, long> pair in skills)
                        assigned[pair.Key] = pair.Value;
                }
                AudioManager.Instance.StopAndPlaySound("sfx_city_dragon_skill_assign");
            }
            // Relabels on failure too, so the slots show the unchanged stored assignment.
            UpdateSlots();
        }, true);
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    private void ClearRows()
    {
        foreach (GameObject go in _rows.Keys)
        {
            // Deactivated first so the row disappears from the grid this frame, since Destroy only
            // takes effect at the end of the frame.
            go.SetActive(false);
            Object.Destroy(go);
        }
        _rows.Clear();
    }
}
