/*
 * Handles dragging a talent skill onto the three skill slots, named "AssignedSkill_1" to
 * "AssignedSkill_3". On drag start it records the origin slot and its talent id. On release it
 * works out the target slot and edits the stored slot-to-talent dictionary: the dragged talent
 * moves in, and the target's talent moves back to the origin when the origin is a slot. The result
 * goes to the server as "dragonKnight:setSkill". If the request fails, the drag visuals are reset
 * and the dictionary is restored from a copy taken before the edit. A drop on anything that is not
 * a valid slot just undoes the drag.
 */
using DB;
using System.Collections;
using System.Collections.Generic;

public class DragonKnightDragDropItem : UIDragDropItemEx
{
    /// <summary>
    /// Captured in OnDragDropStart and read in OnDragDropRelease, so a release relies on a start
    /// having run first.
    /// </summary>
    int _originSlot;
    long _originSlotTalentId;

    private DragonKnightSkillSettingItemRenderer _settingItem;

    protected override string DragImagePath
    {
        get { return "Texture/Talent/Icon/"; }
    }

    protected override bool GenerateNewSurface
    {
        get { return false; }
    }

    protected override void OnDragDropStart()
    {
        // For a parent named "AssignedSkill_2" this gives 2. Any parent outside the slots gives 0.
        _originSlot = GetSkillSlotIndex(transform.parent.name);
        _originSlotTalentId = GetSlotSkillId(_originSlot);

        _settingItem = transform.parent.GetComponent<DragonKnightSkillSettingItemRenderer>();
        // When the origin is not a slot holding a stored skill, for example origin 0, the talent
        // id comes from the renderer's TalentInfo instead.
        if (_originSlotTalentId <= 0 && _settingItem != null && _settingItem.TalentInfo != null)
        {
            _originSlotTalentId = _settingItem.TalentInfo.internalId;
        }

        base.OnDragDropStart();
    }

    protected override void OnDragDropRelease(UnityEngine.GameObject surface)
    {
        // Hides the dragged clone before the drop is handled.
        CheckCloneObjects();

        // The slot index is read from the name of the drop surface's parent, in the same way as
        // for the origin.
        int finalSlot = GetSkillSlotIndex(surface.transform.parent.name);
        long finalSlotTalentId = GetSlotSkillId(finalSlot);
        if (IsAvailabeSlot(finalSlot))
        {
            base.OnDragDropRelease(surface);

            Hashtable postData = new Hashtable();
            DragonKnightDungeonData dkDungeonData = DBManager.inst.DB_DragonKnightDungeon.GetDragonKnightDungeonData(0L);
            Dictionary<int, long> storedSkills = dkDungeonData != null && dkDungeonData.AssignedSkill != null ? dkDungeonData.AssignedSkill.talentSkills : null;
            // The copy must be taken before AssignedSkills runs, because that method edits
            // storedSkills in place. The copy is what a failed request restores.
            Dictionary<int, long> previousSkills = storedSkills != null ? new Dictionary<int, long>(storedSkills) : null;
            Hashtable assignedSkills = AssignedSkills(_originSlot, _originSlotTalentId, finalSlot, finalSlotTalentId);
            postData.Add("uid", PlayerData.inst.uid);
            postData.Add("skills", assignedSkills);
            // AssignedSkills returns null when the dragged id is 0 or below, so no request is sent
            // in that case.
            if (assignedSkills != null && assignedSkills.Count > 0)
            {
                MessageHub.inst.GetPortByAction("dragonKnight:setSkill").SendRequest(postData, (bool ret, object data) =>
                {
                    // On server failure the drag visuals and the local dictionary edited in
                    // AssignedSkills are rolled back.
                    if (!ret)
                    {
                        ResetDragStatus();
                        if (previousSkills != null)
                        {
                            storedSkills.Clear();
                            foreach (var item in previousSkills)
                            {
                                storedSkills.Add(item.Key, item.Value);
                            }
                        }
                    }

                    BringBackward();

                    AudioManager.Instance.StopAndPlaySound("sfx_city_dragon_skill_assign");
                }, true);
            }
        }
        else
        {
            // A drop outside slots 1 to 3 undoes the drag and changes no data.
            ResetDragStatus();
            BringBackward();
        }

        // Runs on every release path, whether the drop was valid or not.
        EnableGeneratedObject(gameObject);
    }

    void CheckCloneObjects()
    {
        if (cloneOnDrag && mTouch.dragged != null)
        {
            NGUITools.SetActive(mTouch.dragged, false);
        }
    }

    void ResetDragStatus()
    {
        if (!cloneOnDrag)
        {
            ResetDropItem();
        }
        else
        {
            ClearCurrentTexture(true);
        }
    }

    /// <summary>
    /// Strips the "AssignedSkill_" prefix and parses what is left. If parsing fails, TryParse
    /// leaves resInt at 0, and IsAvailabeSlot rejects 0.
    /// </summary>
    int GetSkillSlotIndex(string surfaceParentName)
    {
        string orginSlotName = surfaceParentName.Replace("AssignedSkill_", string.Empty);

        int resInt = 0;
        int.TryParse(orginSlotName, out resInt);

        return resInt;
    }

    long GetSlotSkillId(int slotIndex)
    {
        long talentId = 0L;

        DragonKnightDungeonData dkDungeonData = DBManager.inst.DB_DragonKnightDungeon.GetDragonKnightDungeonData(0L);
        if (dkDungeonData != null && dkDungeonData.AssignedSkill != null)
        {
            dkDungeonData.AssignedSkill.talentSkills.TryGetValue(slotIndex, out talentId);
        }

        return talentId;
    }

    /// <summary>
    /// Worked example, a swap: start with {1:101, 2:202} and drag slot 1 onto slot 2. Removing 101
    /// gives {2:202}. Assigning 101 to slot 2 gives {2:101}. Slot 1 is a valid origin, so 202 is
    /// removed (not found, no change) and assigned to slot 1, giving {1:202, 2:101}.
    /// </summary>
    Hashtable AssignedSkills(int originSlot, long originSlotTalentId, int finalSlot, long finalSlotTalentId)
    {
        if (originSlotTalentId <= 0 || !IsAvailabeSlot(finalSlot))
            return null;

        DragonKnightDungeonData dkDungeonData = DBManager.inst.DB_DragonKnightDungeon.GetDragonKnightDungeonData(0L);
        Dictionary<int, long> assignedSkills = new Dictionary<int, long>();
        // This is the stored dictionary itself, not a copy, so the edits below change the database
        // data right away.
        assignedSkills = dkDungeonData != null && dkDungeonData.AssignedSkill != null ? dkDungeonData.AssignedSkill.talentSkills : assignedSkills;

        // Removing the talent from its old slot first keeps a talent from sitting in two slots.
        RemoveExistSkill(originSlotTalentId, ref assignedSkills);

        AssignSkill(finalSlot, originSlotTalentId, ref assignedSkills);

        // Only a slot origin gets the target's old talent back. If the target was empty, its id is
        // 0 and AssignSkill ignores it, so {1:101} dragged to slot 3 becomes {3:101}. A drag from
        // outside the slots drops the target's old talent.
        if (IsAvailabeSlot(originSlot))
        {
            RemoveExistSkill(finalSlotTalentId, ref assignedSkills);

            AssignSkill(originSlot, finalSlotTalentId, ref assignedSkills);
        }

        return ConvertDict2Hash(assignedSkills);
    }

    /// <summary>
    /// Keys become strings, "1" to "3", for the request body.
    /// </summary>
    Hashtable ConvertDict2Hash(Dictionary<int, long> dict)
    {
        Hashtable hash = new Hashtable();
        if (dict != null)
        {
            foreach (var item in dict)
            {
                hash.Add(item.Key.ToString(), item.Value);
            }
        }

        return hash;
    }

    /// <summary>
    /// Valid slots are 1 to 3 inclusive. 0, which comes from unparsable names, is rejected.
    /// </summary>
    bool IsAvailabeSlot(int slot)
    {
        if (slot <= 0 || slot > 3)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Removes only the first slot found holding the id. If no slot holds it, removeKey stays 0,
    /// which is outside slots 1 to 3.
    /// </summary>
    void RemoveExistSkill(long removeSkillId, ref Dictionary<int, long> assignedSkills)
    {
        int removeKey = 0;
        if (assignedSkills != null)
        {
            foreach (var item in assignedSkills)
            {
                if (item.Value == removeSkillId)
                {
                    removeKey = item.Key;
                    break;
                }
            }

            assignedSkills.Remove(removeKey);
        }
    }

    /// <summary>
    /// Overwrites the slot if it is present and adds it if not. Invalid slots and ids of 0 or below
    /// are ignored.
    /// </summary>
    void AssignSkill(int slotIndex, long assignSkillId, ref Dictionary<int, long> assignedSkills)
    {
        if (!IsAvailabeSlot(slotIndex) || assignSkillId <= 0)
            return;

        if (assignedSkills != null)
        {
            if (assignedSkills.ContainsKey(slotIndex))
            {
                assignedSkills[slotIndex] = assignSkillId;
            }
            else
            {
                assignedSkills.Add(slotIndex, assignSkillId);
            }
        }
    }
}
