/*
 * Loads mini wonder rows from a header-plus-rows Hashtable into MiniWonderData records indexed by
 * numeric internal id. BuildDB finds each column's position from the "headers" list once, then
 * reads every row by those positions and fills up to three regular and three alliance benefit
 * slots. It hands each record to PushData, which stores it locally and also registers it with
 * ConfigManager.inst. GetData reads only the local dictionary.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ConfigMiniWonder
{
    /// <summary>
    /// Keyed by the row key parsed as a long; PushData keeps only the first record for each key.
    /// </summary>
    Dictionary<long, MiniWonderData> m_MiniWonderDict = new Dictionary<long, MiniWonderData>();

    public void BuildDB(object result)
    {
        Hashtable table = result as Hashtable;
        if (table == null)
        {
            D.error("The Config({0}) load error ; result is not a hashtable or not exsit", GetType());
            return;
        }

        ArrayList headers = table["headers"] as ArrayList;
        if (headers == null)
        {
            D.error("The Config({0}) load error ; headers is not a hashtable or not exsit", GetType());
            return;
        }

        // Columns are looked up by header name, so rows can list columns in any order as long as
        // the order matches the headers list.
        int nIdIndex = ConfigManager.GetIndex(headers, "id");
        int nLevelIndex = ConfigManager.GetIndex(headers, "level");
        int nPrefabIndex = ConfigManager.GetIndex(headers, "prefab");
        int nCityLevelYiIndex = ConfigManager.GetIndex(headers, "stronghold_lv_min");
        int nCityLevelErIndex = ConfigManager.GetIndex(headers, "stronghold_lv_max");
        int nBenefitIDYIIndex = ConfigManager.GetIndex(headers, "benefit_id_1");
        int nBenefitIDErIndex = ConfigManager.GetIndex(headers, "benefit_id_2");
        int nBenefitIDSanIndex = ConfigManager.GetIndex(headers, "benefit_id_3");
        int nBenefitValueYiIndex = ConfigManager.GetIndex(headers, "benefit_value_1");
        int nBenefitValueErIndex = ConfigManager.GetIndex(headers, "benefit_value_2");
        int nBenefitValueSanIndex = ConfigManager.GetIndex(headers, "benefit_value_3");
        int nallianceBenefits = ConfigManager.GetIndex(headers, "AllianceBenefits");
        // Removing the header row keeps the loop below to data rows only.
        table.Remove("headers");

        foreach (var key in table.Keys)
        {
            MiniWonderData temp = new MiniWonderData();
            // A row whose key does not parse as a long is skipped and never stored.
            if (!long.TryParse(key.ToString(), out temp.InternalId))
            {
                continue;
            }

            ArrayList items = table[key] as ArrayList;
            if (items == null)
            {
                continue;
            }

            temp.ID = ConfigManager.GetString(items, nIdIndex);
            temp.Level = ConfigManager.GetInt(items, nLevelIndex);
            temp.Prefab = ConfigManager.GetString(items, nPrefabIndex);
            temp.MinCityLevel = ConfigManager.GetInt(items, nCityLevelYiIndex);
            temp.MaxCityLevel = ConfigManager.GetInt(items, nCityLevelErIndex);
            temp.BenefitId[0] = ConfigManager.GetInt(items, nBenefitIDYIIndex);
            temp.BenefitId[1] = ConfigManager.GetInt(items, nBenefitIDErIndex);
            temp.BenefitId[2] = ConfigManager.GetInt(items, nBenefitIDSanIndex);
            temp.BenefitValue[0] = ConfigManager.GetDouble(items, nBenefitValueYiIndex);
            temp.BenefitValue[1] = ConfigManager.GetDouble(items, nBenefitValueErIndex);
            temp.BenefitValue[2] = ConfigManager.GetDouble(items, nBenefitValueSanIndex);
            // The AllianceBenefits cell maps benefit id to value. If it is not a Hashtable, the
            // alliance slots keep whatever the new record started with.
            var allianceBenefits = items[nallianceBenefits] as Hashtable;
            if (allianceBenefits != null)
            {
                int cnt = 0;
                IDictionaryEnumerator enu = allianceBenefits.GetEnumerator();
                // At most three pairs are taken, in Hashtable enumeration order, and that order is
                // not defined. For a map with two pairs, slots 0 and 1 are filled and slot 2 is
                // left as is.
                while (enu.MoveNext() && cnt < 3)
                {
                    int index = 0;
                    double val = 0;
                    DB.DatabaseTools.UpdateData(enu.Key.ToString(), ref index);
                    DB.DatabaseTools.UpdateData(enu.Value.ToString(), ref val);
                    temp.AllianceBenefitId[cnt] = index;
                    temp.AllianceBenefitValue[cnt] = val;
                    ++cnt;
                }
            }
            PushData(temp.InternalId, temp);
        }
    }

    /// <summary>
    /// A repeated internalId is ignored in both places, so the first record wins here and in
    /// ConfigManager.
    /// </summary>
    public void PushData(long internalId, MiniWonderData data)
    {
        if (!m_MiniWonderDict.ContainsKey(internalId))
        {
            m_MiniWonderDict.Add(internalId, data);
            ConfigManager.inst.AddData(internalId, data);
        }
    }

    /// <summary>
    /// Only empties the local dictionary; records already added to ConfigManager.inst stay there.
    /// </summary>
    public void Clear()
    {
        if (m_MiniWonderDict != null)
        {
            m_MiniWonderDict.Clear();
        }
    }

    public MiniWonderData GetData(int id)
    {
        MiniWonderData ret = null;
        m_MiniWonderDict.TryGetValue(id, out ret);
        return ret;
    }
}
