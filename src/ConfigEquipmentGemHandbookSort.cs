/*
 * Holds the gem handbook sort categories loaded from config, looked up by string id or by internal
 * id. It hands out lists of them ordered by ascending priority, either all of them or only those
 * for one slot type. BuildDB fills both dictionaries and must come before any other call, and
 * Clear sets them to null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ConfigEquipmentGemHandbookSort
{
    private Dictionary<string, EquipmentGemHandbookSortInfo> m_DataByID;
    private Dictionary<long, EquipmentGemHandbookSortInfo> m_DataByInternalID;

    public void BuildDB(object result)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<EquipmentGemHandbookSortInfo, string>(result as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
    }

    public EquipmentGemHandbookSortInfo Get(string id)
    {
        EquipmentGemHandbookSortInfo info;
        m_DataByID.TryGetValue(id, out info);
        return info;
    }

    public EquipmentGemHandbookSortInfo Get(long internalId)
    {
        EquipmentGemHandbookSortInfo info;
        m_DataByInternalID.TryGetValue(internalId, out info);
        return info;
    }

    public List<EquipmentGemHandbookSortInfo> GetDatas()
    {
        List<EquipmentGemHandbookSortInfo> list = new List<EquipmentGemHandbookSortInfo>();
        foreach (var pair in m_DataByID)
        {
            list.Add(pair.Value);
        }
        // A new list is built on each call, so callers may reorder or trim it without touching the
        // stored dictionaries.
        list.Sort(Compare);
        return list;
    }

    public List<EquipmentGemHandbookSortInfo> GetDatas(GemConstant.SlotType slotType)
    {
        List<EquipmentGemHandbookSortInfo> list = new List<EquipmentGemHandbookSortInfo>();
        foreach (var pair in m_DataByID)
        {
            EquipmentGemHandbookSortInfo info = pair.Value;
            // The enum is compared by its member name as text, e.g. SlotType.lord matches a config
            // slot_type of "lord"; null rows are skipped.
            if (info != null && info.slotType == slotType.ToString())
            {
                list.Add(info);
            }
        }
        list.Sort(Compare);
        return list;
    }

    /// <summary>
    /// Math.Sign maps the difference to -1, 0 or 1, e.g. priorities 5 and 2 give 1, so a sorts
    /// after b. List.Sort is not stable, so rows with equal priority come out in no guaranteed
    /// order.
    /// </summary>
    private int Compare(EquipmentGemHandbookSortInfo a, EquipmentGemHandbookSortInfo b)
    {
        return Math.Sign(a.priority - b.priority);
    }

    public void Clear()
    {
        if (m_DataByID != null)
        {
            m_DataByID.Clear();
            m_DataByID = null;
        }
        if (m_DataByInternalID != null)
        {
            m_DataByInternalID.Clear();
            m_DataByInternalID = null;
        }
    }
}
