/*
 * Holds, per rally slot number, the item a slot needs and how many, in two fixed arrays of
 * MAX_SLOT_NUM entries indexed by slot. BuildDB reads each row's id, strips the "rally_slot_"
 * prefix and uses the remaining number as the index. The getters read those arrays by level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConfigRallySlot
{
    #region Consts

    public const int MAX_SLOT_NUM = 101;

    public const int INVALID_ID = 0;

    const string PRE_ID = "rally_slot_";

    #endregion Consts

    #region Variables

    /// <summary>
    /// The index is the slot number. Slots with no row stay 0, which equals INVALID_ID.
    /// </summary>
    int[] itemRequireInternal = new int[MAX_SLOT_NUM];
    int[] itemRequireCount = new int[MAX_SLOT_NUM];

    #endregion Variables

    #region Constructors

    public ConfigRallySlot()
    {
    }

    #endregion Constructors

    #region Methods

    public void BuildDB(System.Object res)
    {

        Hashtable table = res as Hashtable;
        if (table == null)
        {
            D.error("{0} load error: res is not a hashtable", this.GetType());
            return;
        }

        ArrayList headers = table["headers"] as ArrayList;
        if (headers == null)
        {
            D.error("{0} load error: headers not a hashtable", this.GetType());
            return;
        }

        int id = ConfigManager.GetIndex(headers, "id");
        int req_id_1 = ConfigManager.GetIndex(headers, "req_id_1");
        int req_count_1 = ConfigManager.GetIndex(headers, "req_value_1");

        // The header entry is removed so the loop reads only data rows; the caller's table
        // changes.
        table.Remove("headers");
        int slot;
        foreach (object key in table.Keys)
        {
            ArrayList p = table[key] as ArrayList;
            if (p == null)
                continue;

            string uniqueID = ConfigManager.GetString(p, id);
            // The prefix is 11 characters, so "rally_slot_3" leaves "3" and fills index 3. Rows
            // whose remainder is not an int are skipped.
            if (int.TryParse(uniqueID.Remove(0,PRE_ID.Length), out slot))
            {
                itemRequireInternal[slot] = ConfigManager.GetInt(p, req_id_1);
                itemRequireCount[slot] = ConfigManager.GetInt(p, req_count_1);
            }
            else
            {
                continue;
            }
        }
    }

    /// <summary>
    /// level 从1开始
    /// 返回internal id。
    /// </summary>
    public int GetItemRequrieInternal(int level)
    {
        // Levels below MAX_SLOT_NUM read the array, giving indices 0 to 100.
        if (level < MAX_SLOT_NUM)
        {
            return itemRequireInternal[level];
        }
        return INVALID_ID;
    }

    /// <summary>
    /// level从1 开始。
    /// </summary>
    public int GetItemRequireCount(int level)
    {
        // Uses the same bound as GetItemRequrieInternal, so level 101 or higher returns a count of
        // 0.
        if (level < MAX_SLOT_NUM)
        {
            return itemRequireCount[level];
        }
        return 0;
    }
    #endregion Methods
}
