/*
 * Builds the lookup table of named game entities from a sheet shaped as a headers row plus
 * numbered data rows. BuildDB finds column positions from the headers and turns each row into a
 * LookupInfo. PushData then stores it here and registers it with ConfigManager. Lookups and
 * Contains work before BuildDB because the constructor creates both tables.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ConfigLookup
{
    public const string SheetName = "lookup";

    public Dictionary<long, LookupInfo> datas;
    private Dictionary<string, LookupInfo> dicByUniqueId;

    public ConfigLookup()
    {
        datas = new Dictionary<long, LookupInfo>();
        dicByUniqueId = new Dictionary<string, LookupInfo>();
    }

    public void BuildDB(object res)
    {
        if (res == null)
        {
            Debug.LogError(string.Format("Can't find json object {0}", SheetName + ".json"));
            return;
        }
        Hashtable table = res as Hashtable;
        if (table == null)
        {
            Debug.LogError(string.Format("JSON object {0} need to be a HashTable", SheetName + ".json"));
            return;
        }

        if (!table.ContainsKey("headers"))
        {
            Debug.LogError(string.Format("JSON object {0} need to have headers", SheetName + ".json"));
            return;
        }

        ArrayList header = table["headers"] as ArrayList;
        int iID = ConfigManager.GetIndex(header, "id");
        int iType = ConfigManager.GetIndex(header, "type");
        int iLocID = ConfigManager.GetIndex(header, "loc_id");
        int iImage = ConfigManager.GetIndex(header, "image");

        // The headers entry is removed from the caller's table so the loop sees only data rows.
        // Each remaining key is the row's internal ID, converted to int.
        table.Remove("headers");

        foreach (DictionaryEntry kvp in table)
        {
            ArrayList items = kvp.Value as ArrayList;
            if (items != null)
            {
                LookupInfo info = new LookupInfo(Convert.ToInt32(kvp.Key), items[iID] as string, LookupInfo.TryParseLookupType(ConfigManager.GetString(items, iType)), items[iLocID] as string, items[iImage] as string);
                PushData(info.InternalID, info.ID, info);
            }
        }
    }

    /// <summary>
    /// The first row with a given internal ID wins, and later ones are dropped entirely. A repeated
    /// string ID with a new internal ID is still stored by internal ID and sent to ConfigManager,
    /// but the string table keeps the first.
    /// </summary>
    private void PushData(long internalID, string ID, LookupInfo data)
    {
        if (!datas.ContainsKey(internalID))
        {
            datas.Add(internalID, data);

            if (!dicByUniqueId.ContainsKey(ID))
            {
                dicByUniqueId.Add(ID, data);
            }

            ConfigManager.inst.AddData(internalID, data);
        }
    }

    public void Clear()
    {
        if (datas != null)
            datas.Clear();
        if (dicByUniqueId != null)
            dicByUniqueId.Clear();
    }

    /// <summary>
    /// An int index reads by internal ID and a string index by ID; both return null when the entry
    /// is absent.
    /// </summary>
    public LookupInfo this[int internalID]
    {
        get { return GetData(internalID); }
    }

    public LookupInfo this[string ID]
    {
        get { return GetData(ID); }
    }

    public bool Contains(string ID)
    {
        return dicByUniqueId.ContainsKey(ID);
    }

    public bool Contains(int internalID)
    {
        return datas.ContainsKey(internalID);
    }

    public LookupInfo GetData(long internalId)
    {
        if (datas.ContainsKey(internalId))
            return datas[internalId];
        return null;
    }

    public LookupInfo GetData(string ID)
    {
        if (dicByUniqueId.ContainsKey(ID))
            return dicByUniqueId[ID];
        return null;
    }

    /// <summary>
    /// Falls back to "icon_missing" for an unknown ID, the same name LookupInfo uses for an empty
    /// image.
    /// </summary>
    public string GetImage(string uniqueId)
    {
        LookupInfo info = GetData(uniqueId);
        return info != null ? info.Image : "icon_missing";
    }
}
