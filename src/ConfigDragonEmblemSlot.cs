/*
 * Loads the dragon emblem slot table into a string-keyed and an internal-id-keyed dictionary and
 * maps a slot to the emblem type it accepts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class DragonEmblemSlotInfo
{
    /// <summary>
    /// Internal identification name. Could be assigned at DBManager.LoadTable
    /// </summary>
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string ID;

    [ConfigAttribute(Name = "slot_id")]
    public long slotID;

    [ConfigAttribute(Name = "slot_type")]
    public long slotType;
}

public class ConfigDragonEmblemSlot
{
    Dictionary<string, DragonEmblemSlotInfo> datas;
    private Dictionary<long, DragonEmblemSlotInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
        parse.Parse<DragonEmblemSlotInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    public DragonEmblemSlotInfo GetData(long internalID)
    {
        DragonEmblemSlotInfo res = null;
        dicByUniqueId.TryGetValue(internalID, out res);
        return res;
    }

    /// <summary>
    /// slotID is zero-based while the table's slot_id starts at 1, so slotID 0 matches the row with
    /// slot_id 1. Returns 0 when no row matches.
    /// </summary>
    public long GetEmblemTypeBySlotID(long slotID)
    {
        using (var itetor = dicByUniqueId.GetEnumerator())
        {
            while (itetor.MoveNext())
            {
                if (itetor.Current.Value.slotID == slotID + 1)
                {
                    return itetor.Current.Value.slotType;
                }
            }
        }
        return default(long);
    }

    /// <summary>
    /// After Clear, BuildDB must run again before GetData or GetEmblemTypeBySlotID is called.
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
    }
}
