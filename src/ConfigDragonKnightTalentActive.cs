/*
 * Loads the active skill slot table and indexes it by string ID, by internal id and by slot
 * number. BuildDB finds the largest activeSlotId and builds a list with one blank placeholder for
 * each slot from 0 up to that number. It then places each row at the index equal to its slot id,
 * and the slot queries read that list.
 */
using System.Collections;
using System.Collections.Generic;

public class DragonKnightTalentActiveInfo
{
    #region Xlsx
    public long internalId;
    [Config(Name = "id")]
    public string ID;                                                   // ID		主动技能表id	-	主动技能表id
    [Config(Name = "skill_id")]
    public long talentId;                                              // skill_id		技能id		-	主动技能id
    [Config(Name = "active_slot_id")]
    public int activeSlotId;                                            // active_slot_id		插槽编号	-	1-6
    [Config(Name = "priority")]
    public int priority;                                                // priority		优先级	-	数值低优先级高
    [Config(Name = "description")]
    public string description;                                          // description		描述	-	主动技能效果描述
    [Config(Name = "skill_priority")]
    public int skillPriority;

    #endregion
}

public class ConfigDragonKnightTalentActive
{
    private Dictionary<string, DragonKnightTalentActiveInfo> datas;
    private Dictionary<long, DragonKnightTalentActiveInfo> dicByUniqueId;
    private List<DragonKnightTalentActiveInfo> listBySlotId;
    private ConfigParse parse = new ConfigParse();

    /// <summary>
    /// Holds the highest activeSlotId seen by BuildDB; because BuildDB compares against the current
    /// value, it only ever grows.
    /// </summary>
    public int slotCount
    {
        get;
        private set;
    }


    public void BuildDB(object res)
    {
        parse.Parse<DragonKnightTalentActiveInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
        listBySlotId = new List<DragonKnightTalentActiveInfo>();
        foreach (var current in datas.Values)
        {
            if (current.activeSlotId > this.slotCount)
            {
                this.slotCount = current.activeSlotId;
            }
        }

        // The list has one extra element because slot ids are used directly as indexes: slots 1 to
        // 6 give seven entries, with index 0 left as a placeholder.
        listBySlotId = new List<DragonKnightTalentActiveInfo>(this.slotCount + 1);

        for (int i = 0; i <= this.slotCount; i++)
        {
            listBySlotId.Add(new DragonKnightTalentActiveInfo());
        }
        foreach (var current in datas.Values)
        {
            // Slots with no row keep their blank placeholder, whose talentId is 0; when two rows
            // share a slot, the one enumerated last stays.
            listBySlotId[current.activeSlotId] = current;
        }
    }

    /// <summary>
    /// 通过技能ID来找到是否有技能插入了
    /// </summary>
    /// <returns>技能所在插槽信息</returns>
    public DragonKnightTalentActiveInfo GetItemBySkillId(long talentId)
    {
        // Linear scan over every slot, placeholders included, so asking for talentId 0 returns the
        // first empty slot.
        for (int i = 0; i < listBySlotId.Count; ++i)
        {
            if (listBySlotId[i].talentId == talentId)
            {
                return listBySlotId[i];
            }
        }
        return null;
    }

    public void Clear()
    {
        if (datas != null)
        {
            datas.Clear();
            datas = null;
        }

        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
    }

    public bool Contains(long internalId)
    {
        return dicByUniqueId.ContainsKey(internalId);
    }

    public bool Contains(string id)
    {
        return datas.ContainsKey(id);
    }

    public DragonKnightTalentActiveInfo GetItem(long internalId)
    {
        if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }

        return null;
    }

    public DragonKnightTalentActiveInfo GetItem(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }

        return null;
    }

    /// <summary>
    /// 通过LIST的下标，最小是1，用于遍历该配置表
    /// </summary>
    public DragonKnightTalentActiveInfo GetSkillBySlotIndex(int index)
    {
        // Index 0 returns the placeholder, and indexes above slotCount return null.
        if (index <= slotCount)
        {
            return listBySlotId[index];
        }
        return null;
    }
}
