/*
 * Loads legend slot rows, each carrying a gold amount, and offers lookup by string ID or internal
 * ID plus a count of configured slots. BuildDB must run before the string lookup; the internal-ID
 * lookup and the count tolerate an unbuilt or cleared state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CsvParser;
using Object = UnityEngine.Object;

public class LegendSlotInfo
{
    public long internalId;
    [ConfigAttribute(Name = "id")]
    public string ID;
    [ConfigAttribute(Name = "gold")]
    public int Gold;
}

public class ConfigLegendSlot
{
    private Dictionary<string, LegendSlotInfo> datas;
    private Dictionary<long, LegendSlotInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    public void Clear()
    {
        if (this.datas != null)
        {
            this.datas.Clear();
            this.datas = null;
        }
        if (this.dicByUniqueId != null)
        {
            this.dicByUniqueId.Clear();
            this.dicByUniqueId = null;
        }
    }

    public void BuildDB(object res)
    {
        this.parse.Parse<LegendSlotInfo, string>(res as Hashtable, "ID", out this.datas, out this.dicByUniqueId);
    }
    public LegendSlotInfo GetLegendSlotInfo(long internalId)
    {
        if (this.dicByUniqueId != null && this.dicByUniqueId.ContainsKey(internalId))
        {
            return this.dicByUniqueId[internalId];
        }
        return null;
    }

    public LegendSlotInfo GetLegendSlotInfo(string id)
    {
        if (this.datas.ContainsKey(id))
            return this.datas[id];
        return null;
    }

    /// <summary>
    /// Counts entries in the internal-ID table, and returns 0 before BuildDB or after Clear, which
    /// sets that table to null.
    /// </summary>
    public int GetTotalNum()
    {
        if (dicByUniqueId != null)
            return dicByUniqueId.Count;
        return 0;
    }
}
