/*
 * Loads active hero talents through ConfigParse, keyed by "ID" and by internal id, and also places
 * each talent in a list indexed by its activeSlotId. slotCount is the largest slot id seen. It
 * starts from its previous value, so after several builds it is the largest across all of them.
 * Clear sets the dictionaries to null but keeps the slot list and slotCount.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigHeroTalentActive
{
    private Dictionary<string, HeroTalentActiveInfo> datas;
    private Dictionary<long, HeroTalentActiveInfo> dicByUniqueId;
    private List<HeroTalentActiveInfo> listBySlotId;
    private ConfigParse                parse = new ConfigParse();

    public int slotCount { get; private set; }

    public void BuildDB(object res)
    {
        parse.Parse<HeroTalentActiveInfo, string>(
            res as Hashtable, 
            "ID", 
            out datas, 
            out dicByUniqueId);

        listBySlotId = new List<HeroTalentActiveInfo>();

        foreach(var pickedHeroTalent in datas.Values)
        {
            if(pickedHeroTalent.activeSlotId > slotCount)
            {
                slotCount = pickedHeroTalent.activeSlotId;
            }
        }

        // Holds slotCount + 1 entries so that slot ids 0 to slotCount can each be used directly as
        // an index.
        listBySlotId = new List<HeroTalentActiveInfo>(slotCount + 1);
        for(int i = 0; i <= slotCount; i++)
        {
            // Each slot starts as an empty placeholder, so a slot with no row returns a blank info
            // rather than null.
            listBySlotId.Add(new HeroTalentActiveInfo());
        }

        foreach(var item in datas.Values)
        {
            // activeSlotId must be zero or more; when two talents share a slot, the one enumerated
            // later replaces the earlier one.
            listBySlotId[item.activeSlotId] = item;
        }
    }

    public void Clear()
    {
        if(datas != null)
        {
            datas.Clear();
            datas = null;
        }

        if(dicByUniqueId != null)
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

    public HeroTalentActiveInfo GetItem(long internalId)
    {
        if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }
        return null;
    }

    public HeroTalentActiveInfo GetItem(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

    /// <summary>
    /// Example with slot ids 1 and 3: slotCount is 3, indexes 0 and 2 return placeholders, and
    /// index 4 returns null. A negative index makes the list throw.
    /// </summary>
    public HeroTalentActiveInfo GetSkillBySlotIndex(int index)
    {
        if (index <= slotCount)
        {
            return listBySlotId[index];
        }
        return null;
    }
}
