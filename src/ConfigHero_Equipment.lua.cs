/*
 * Builds hero equipment records from header-indexed rows. Column indices are resolved once,
 * including up to MAX_BENEFIT_COUNT numbered benefit column triples. Each row then fills a
 * Hero_EquipmentData and is passed to PushData. PushData keeps the first row per internal id,
 * keeps the first internal id per text id, and registers each kept row with ConfigManager.inst.
 * Lookups go by internal id or by text id, and the name helpers return an empty string for unknown
 * ids.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConfigHero_Equipment
{
    public Dictionary<long, Hero_EquipmentData> datas;
    private Dictionary<string, long> dicByUniqueId;

    public ConfigHero_Equipment()
    {
        datas = new Dictionary<long, Hero_EquipmentData>();
        dicByUniqueId = new Dictionary<string, long>();
    }

    public void BuildDB(object res)
    {
        Hashtable resTable = res as Hashtable;
        if (resTable == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", GetType());
            return;
        }
        ArrayList headers = resTable["headers"] as ArrayList;
        if (headers == null)
        {
            D.error("The Config({0}) load error ; headers is not a hashtable or not exsit", GetType());
            return;
        }

        //get index of each property 
        var indexID = ConfigManager.GetIndex(headers, "id");
        var indexType = ConfigManager.GetIndex(headers, "type");
        var indexQuality = ConfigManager.GetIndex(headers, "quality");
        var indexEssence = ConfigManager.GetIndex(headers, "essence");
        // Three parallel arrays hold one index per benefit slot, and slot i uses entry i in each
        // array.
        var indexBenefitId = new int[Hero_EquipmentData.Benefit.MAX_BENEFIT_COUNT];
        var indexBenefitMin = new int[Hero_EquipmentData.Benefit.MAX_BENEFIT_COUNT];
        var indexBenefitMax = new int[Hero_EquipmentData.Benefit.MAX_BENEFIT_COUNT];
        for (var i = 0; i < Hero_EquipmentData.Benefit.MAX_BENEFIT_COUNT; i++)
        {
            // Column names are a prefix plus the 1-based slot number, so i = 0 reads
            // "benefit_id_1", "benefit_min_1" and "benefit_max_1", and the last slot reads the
            // names ending in 4.
            indexBenefitId[i] = ConfigManager.GetIndex(headers, Hero_EquipmentData.Benefit.BENEFIT_ID_NAME_PRE + (i + 1));
            indexBenefitMin[i] = ConfigManager.GetIndex(headers, Hero_EquipmentData.Benefit.BENEFIT_MIN_NAME_PRE + (i + 1));
            indexBenefitMax[i] = ConfigManager.GetIndex(headers, Hero_EquipmentData.Benefit.BENEFIT_MAX_NAME_PRE + (i + 1));
        }

        var indexSetInternalID = ConfigManager.GetIndex(headers, "set_id");
        var indexLocNameID = ConfigManager.GetIndex(headers, "loc_name_id");
        var indexLocDescriptionID = ConfigManager.GetIndex(headers, "loc_description_id");
        var indexAssetFilename = ConfigManager.GetIndex(headers, "asset_filename");
        var indexPrefab1 = ConfigManager.GetIndex(headers, "prefab1");
        var indexPrefab2 = ConfigManager.GetIndex(headers, "prefab2");
        // Removes the header entry from the caller's table so the row loop sees only row keys.
        resTable.Remove("headers");

        foreach (var key in resTable.Keys)
        {
            long internalId;
            if (!long.TryParse(key.ToString(), out internalId))
            {
                continue; //don't log error here , it will be check if the internalID is 0 before
            }

            var data = new Hero_EquipmentData();
            var valueArr = resTable[key] as ArrayList;

            // An entry whose value is not an ArrayList is skipped, even though its key parsed.
            if (valueArr == null)
                continue;
            // The internal id comes from the row key, not from a column.
            data.InternalID = internalId;
            data.ID = ConfigManager.GetString(valueArr, indexID);

            data.Essence = ConfigManager.GetInt(valueArr, indexEssence);
            for (var index = 0; index < Hero_EquipmentData.Benefit.MAX_BENEFIT_COUNT; index++)
            {
                // A benefit slot is added only when its id cell is non-empty, so benefits holds 0
                // to 4 entries in slot order. For example, if slots 1 and 3 are filled,
                // benefits[0] comes from slot 1 and benefits[1] from slot 3, so list positions can
                // differ from slot numbers.
                if (string.IsNullOrEmpty(ConfigManager.GetString(valueArr, indexBenefitId[index]))) continue;

                var benefit = new Hero_EquipmentData.Benefit();
                benefit.benefitId = ConfigManager.GetInt(valueArr, indexBenefitId[index]);
                benefit.minValue = ConfigManager.GetFloat(valueArr, indexBenefitMin[index]);
                benefit.maxValue = ConfigManager.GetFloat(valueArr, indexBenefitMax[index]);
                data.benefits.Add(benefit);
            }

            // Read from the "set_id" column.
            data.SetInternalID = ConfigManager.GetInt(valueArr, indexSetInternalID);
            data.LOC_Name_ID = ConfigManager.GetString(valueArr, indexLocNameID);
            data.LOC_Description_ID = ConfigManager.GetString(valueArr, indexLocDescriptionID);
            data.Asset_Filename = ConfigManager.GetString(valueArr, indexAssetFilename);
            data.Prefab1 = ConfigManager.GetString(valueArr, indexPrefab1);
            data.Prefab2 = ConfigManager.GetString(valueArr, indexPrefab2);

            PushData(data.InternalID, data.ID, data);
        }
    }

    public Dictionary<long, Hero_EquipmentData>.ValueCollection Values
    {
        get { return datas.Values; }
    }

    private void PushData(long internalId, string uniqueId, Hero_EquipmentData data)
    {
        // A repeated internal id is ignored, so the first row enumerated is the one kept in datas
        // and in ConfigManager.
        if (datas.ContainsKey(internalId)) return;

        datas.Add(internalId, data);
        // A text id that appears again keeps pointing at the internal id added first.
        if (!dicByUniqueId.ContainsKey(uniqueId))
        {
            dicByUniqueId.Add(uniqueId, internalId);
        }
        ConfigManager.inst.AddData(internalId, data);
    }

    /// <summary>
    /// Empties both dictionaries but keeps the instances, so a later BuildDB adds into the same
    /// objects.
    /// </summary>
    public void Clear()
    {
        if (datas != null)
        {
            datas.Clear();
        }
        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
        }
    }

    public Hero_EquipmentData GetData(long internalId)
    {
        if (datas.ContainsKey(internalId))
            return datas[internalId];
        return null;
    }

    /// <summary>
    /// Resolves the text id to an internal id, then reads datas; PushData fills the two together.
    /// </summary>
    public Hero_EquipmentData GetData(string uniqueId)
    {
        if (!dicByUniqueId.ContainsKey(uniqueId))
        {
            return null;
        }
        return datas[dicByUniqueId[uniqueId]];
    }
    /// <summary>
    /// Returns the stored Asset_AlterName, or an empty string when the id is absent or maps to
    /// null.
    /// </summary>
    public string GetEquipmentAlter(int inInternalId)
    {
        if (datas.ContainsKey(inInternalId) && datas[inInternalId] != null)
        {
            return datas[inInternalId].Asset_AlterName;
        }
        return string.Empty;
    }
    /// <summary>
    /// Returns Asset_Filename, taken from the "asset_filename" column, or an empty string when the
    /// id is absent.
    /// </summary>
    public string GetEquipmentName(int inInternalId)
    {
        if (datas.ContainsKey(inInternalId) && datas[inInternalId] != null)
        {
            return datas[inInternalId].Asset_Filename;
        }
        return string.Empty;
    }
    /// <summary>
    /// Delegates to GetEquipmentName, so the sprite name is the same asset filename.
    /// </summary>
    public string GetGemsSpriteName(int inInternalId)
    {
        return GetEquipmentName(inInternalId);
    }
    public void GetAllCustomization(List<Hero_EquipmentData> ioHeadList, List<Hero_EquipmentData> ioHairList)
    {
    }

}
