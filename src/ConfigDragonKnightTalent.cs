/*
 * Loads the dragon knight talent table and answers lookups about it by string ID, by long internal
 * id and by talent tree node. BuildDB fills the two parsed dictionaries. It then groups every
 * entry under its talentTreeInternalId, sorts each group from highest to lowest level, and sets
 * each entry's maxLevel to the group size; the per-node queries below depend on that descending
 * order. Benefit text sums the first benefit pair over levels 1 up to the talent's level, using
 * node IDs from ConfigManager.inst.DB_DragonKnightTalentTree. Ownership checks go through
 * DB.DBManager.inst.DB_DragonKnightTalent, and Clear leaves an empty grouping dictionary so
 * BuildDB can run again.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigDragonKnightTalent
{
    private Dictionary<string, DragonKnightTalentInfo> datas;
    private Dictionary<long, DragonKnightTalentInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    /// <summary>
    /// Groups entries by talent tree node; after BuildDB each list runs from the highest level to
    /// the lowest.
    /// </summary>
    private Dictionary<long, List<DragonKnightTalentInfo>> dicByTalentTreeId = new Dictionary<long, List<DragonKnightTalentInfo>>();

    /// <summary>
    /// Must run on an empty dicByTalentTreeId, as it is after Clear.
    /// </summary>
    public void BuildDB(object res)
    {
        // Fills datas, keyed by the "ID" string, and dicByUniqueId, keyed by long internal id; if
        // dicByUniqueId comes back null, all of the grouping below is skipped.
        parse.Parse<DragonKnightTalentInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);

        if (dicByUniqueId != null)
        {
            foreach (var item in dicByUniqueId.Values)
            {
                if (!dicByTalentTreeId.ContainsKey(item.talentTreeInternalId))
                {
                    dicByTalentTreeId.Add(item.talentTreeInternalId, new List<DragonKnightTalentInfo>());
                }

                // Entries are appended in whatever order dicByUniqueId enumerates, which is why
                // each list is sorted afterwards.
                dicByTalentTreeId[item.talentTreeInternalId].Add(item);
            }

            foreach (var items in dicByTalentTreeId.Values)
            {
                // Comparing y to x sorts in descending order, so levels 1, 2, 3 become 3, 2, 1:
                // index 0 holds the top level and the last index holds the first level.
                items.Sort((DragonKnightTalentInfo x, DragonKnightTalentInfo y) => { return y.level.CompareTo(x.level); });
            }

            foreach (var items in dicByTalentTreeId.Values)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // maxLevel is the number of entries in the node, not the largest level value;
                    // a node with levels 1 to 3 gives all three entries a maxLevel of 3.
                    items[i].maxLevel = items.Count;
                }
            }
        }
    }

    /// <summary>
    /// Returns index 0, the highest level, or null when the node is unknown or its list is empty.
    /// </summary>
    public DragonKnightTalentInfo GetMaxLevelTalentByTalentTreeId(long talentTreeId)
    {
        if (dicByTalentTreeId.ContainsKey(talentTreeId))
        {
            List<DragonKnightTalentInfo> list = dicByTalentTreeId[talentTreeId];
            if (list.Count > 0)
            {
                return list[0];
            }
        }

        return null;
    }

    /// <summary>
    /// Walks from the highest level down and returns the first owned entry, so a player owning
    /// levels 1 and 2 gets level 2; returns null when no level is owned.
    /// </summary>
    public DragonKnightTalentInfo GetCurrentLevelTalentByTalentTreeId(long talentTreeId)
    {
        if (dicByTalentTreeId.ContainsKey(talentTreeId))
        {
            List<DragonKnightTalentInfo> list = dicByTalentTreeId[talentTreeId];
            for (int i = 0; i < list.Count; i++)
            {
                if (DB.DBManager.inst.DB_DragonKnightTalent.IsTalentOwned(list[i].internalId))
                {
                    return list[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the requirements of the last element, which is the lowest level after the sort, so
    /// the first-level entry's requirements stand for the whole node.
    /// </summary>
    public Requirements GetRequirementsByTalentTreeId(long talentTreeId)
    {
        if (dicByTalentTreeId.ContainsKey(talentTreeId))
        {
            List<DragonKnightTalentInfo> list = dicByTalentTreeId[talentTreeId];
            return list[list.Count - 1].require;
        }

        return null;
    }

    /// <summary>
    /// Returns "0" for an unknown internal id; otherwise defers to the string-ID version.
    /// </summary>
    public string GetBenefitByInternalId(long internalid)
    {
        DragonKnightTalentInfo info = GetDragonKnightTalentInfo(internalid);
        if (info == null)
        {
            return "0";
        }
        return GetBenefitByStringId(info.ID);
    }

    /// <summary>
    /// Returns the cumulative value of the first benefit pair: for a talent at level 3 on node "x"
    /// it adds the values of "x_1", "x_2" and "x_3". Returns "0" when the talent is unknown or has
    /// no pairs, and null for format types other than Percent and Integer.
    /// </summary>
    public string GetBenefitByStringId(string id)
    {
        string value = null;
        DragonKnightTalentInfo info = GetDragonKnightTalentInfo(id);
        if (info == null || info.benefit.GetBenefitsPairs(false).Count < 1)
        {
            return "0";
        }
        // Each level entry is found through the tree node's ID, not the talent's own ID, with "_"
        // and the level number appended.
        DragonKnightTalentTreeInfo tmpNode = ConfigManager.inst.DB_DragonKnightTalentTree.GetTalentTreeInfo(info.talentTreeInternalId);
        string rootId = tmpNode.ID;
        Benefits.BenefitValuePair pair = info.benefit.GetBenefitsPairs(false)[0];

        switch (pair.type)
        {
            case PropertyDefinition.FormatType.Percent:
                float values = 0.0f;
                for (int i = 1; i <= info.level; i++)
                {
                    DragonKnightTalentInfo tmpInfo = GetDragonKnightTalentInfo(rootId + "_" + i);
                    values += tmpInfo.benefit.GetBenefitsPairs(false)[0].value;
                }
                // Rounds to three decimals: a sum of 0.12345 becomes 123.95, is truncated to 123,
                // and ends as 0.123.
                values = (int)(values * 1000f + 0.5f) / 1000f;
                value = values.ToString();
                break;
            case PropertyDefinition.FormatType.Integer:
                int v = 0;
                for (int i = 1; i <= info.level; i++)
                {
                    DragonKnightTalentInfo tmpInfo = GetDragonKnightTalentInfo(rootId + "_" + i);
                    // Each level's value is truncated before it is added, so two levels of 2.7 sum
                    // to 4, not 5.
                    v += (int)tmpInfo.benefit.GetBenefitsPairs(false)[0].value;
                }
                value = v.ToString();
                break;
            default:
                break;
        }
        return value;
    }

    public PropertyDefinition.FormatType GetBenefitTypeByStringId(string id)
    {
        DragonKnightTalentInfo info = GetDragonKnightTalentInfo(id);
        if (info == null)
        {
            return PropertyDefinition.FormatType.Invalid;
        }
        if (info.benefit.GetBenefitsPairs(false).Count < 1)
        {
            return PropertyDefinition.FormatType.Invalid;
        }
        Benefits.BenefitValuePair pair = info.benefit.GetBenefitsPairs(false)[0];
        return pair.type;
    }

    public string GetIncreaseBenefitByInternalId(long internalid)
    {
        DragonKnightTalentInfo info = GetDragonKnightTalentInfo(internalid);
        if (info == null)
        {
            return "0";
        }
        return GetIncreaseBenefitByStringId(info.ID);
    }

    /// <summary>
    /// Gives only this level's own first-pair value, not the cumulative sum; Integer values are
    /// truncated, and any other type yields null.
    /// </summary>
    public string GetIncreaseBenefitByStringId(string id)
    {
        string value = null;
        DragonKnightTalentInfo info = GetDragonKnightTalentInfo(id);
        if (info == null || info.benefit.GetBenefitsPairs(false).Count < 1)
        {
            return "0";
        }

        Benefits.BenefitValuePair pair = info.benefit.GetBenefitsPairs(false)[0];
        switch (pair.type)
        {
            case PropertyDefinition.FormatType.Percent:
                float values = pair.value;
                value = values.ToString();
                break;
            case PropertyDefinition.FormatType.Integer:
                value = ((int)pair.value).ToString();
                break;
            default:
                break;
        }

        return value;
    }

    /// <summary>
    /// dicByTalentTreeId is replaced with an empty dictionary rather than set to null, which meets
    /// BuildDB's precondition and lets the tree queries run without null checks.
    /// </summary>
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

        if(dicByTalentTreeId != null)
        {
            dicByTalentTreeId.Clear();
            dicByTalentTreeId = new Dictionary<long, List<DragonKnightTalentInfo>>();
        }
    }

    /// <summary>
    /// 获取某个龙骑士天赋
    /// </summary>
    public DragonKnightTalentInfo GetDragonKnightTalentInfo(long internalId)
    {
        if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }

        return null;
    }

    /// <summary>
    /// 得到某个龙骑士天赋
    /// </summary>
    public DragonKnightTalentInfo GetDragonKnightTalentInfo(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

    /// <summary>
    /// Returns true when the node's first-level entry has no requirements; otherwise returns true
    /// as soon as any single required key maps to an owned talent, so the requirements act as
    /// alternatives rather than all being needed.
    /// </summary>
    public bool IsTalentTreeRequirementsComplete(long talentTreeId)
    {
        Requirements requirements = GetRequirementsByTalentTreeId(talentTreeId);
        if (requirements == null || requirements.requires == null || requirements.requires.Count == 0)
        {
            return true;
        }

        foreach (var current in requirements.requires.Keys)
        {
            long internalId = 0;
            // Converts the requirement key into a long internal id through the ref argument before
            // the ownership lookup.
            DB.DatabaseTools.UpdateData(current, ref internalId);
            if (DB.DBManager.inst.DB_DragonKnightTalent.IsTalentOwned(internalId))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Collects entries of the given type that also have a player record in DB_DragonKnightTalent,
    /// in dicByUniqueId enumeration order.
    /// </summary>
    public List<DragonKnightTalentInfo> GetDragonKnightActiveSkillsByType(int type)
    {
        List<DragonKnightTalentInfo> list = new List<DragonKnightTalentInfo>();
        foreach (var item in this.dicByUniqueId)
        {
            DB.DragonKnightTalentData dragonKnightTalentData = DB.DBManager.inst.DB_DragonKnightTalent.Get(item.Value.internalId);
            if (item.Value.type == type && dragonKnightTalentData != null)
            {
                list.Add(item.Value);
            }
        }

        return list;
    }

    /// <summary>
    /// The slot count comes from the benefit calculator entry "calc_dragon_knight_skill_equip", not
    /// from this table.
    /// </summary>
    public int GetDragonKnightUnlockedSkillSlotsCount()
    {
        return ConfigManager.inst.DB_BenefitCalc.GetFinalData(1, "calc_dragon_knight_skill_equip");
    }
}
