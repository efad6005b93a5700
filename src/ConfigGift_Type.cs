/*
 * Loads gift types from a Hashtable resource keyed by numeric internal id. Each type is indexed
 * both by internal id and by its text id. BuildDB maps the header columns to Gift_TypeInfo fields
 * and hands each row to PushData. PushData keeps the first row per internal id, keeps the first
 * internal id per text id, and registers each kept row with ConfigManager.inst.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigGift_Type
{
    public Dictionary<long, Gift_TypeInfo> datas;

    private Dictionary<string, long> dicByUniqueId;

    public ConfigGift_Type()
    {
        datas = new Dictionary<long, Gift_TypeInfo>();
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

        int indexID = ConfigManager.GetIndex(headers, "id");
        // indexName holds the "iap" column, which is read into IAP_ID; indexReward holds the
        // "image" column, which is read into Icon.
        int indexName = ConfigManager.GetIndex(headers, "iap");
        int indexAmount = ConfigManager.GetIndex(headers, "gift_points");
        int indexReward = ConfigManager.GetIndex(headers, "image");

        // Removes the header entry from the caller's table so the loop sees only row keys.
        resTable.Remove("headers");

        foreach (var key in resTable.Keys)
        {
            Gift_TypeInfo data = new Gift_TypeInfo();

            if (!long.TryParse(key.ToString(), out data.internalId)) continue; //don't log error here , it will be check if the internalID is 0 before
            ArrayList valueArr = resTable[key] as ArrayList;

            // An entry whose value is not an ArrayList produces no row.
            if (valueArr == null)
                continue;
            
            data.ID = ConfigManager.GetString(valueArr, indexID);
            data.IAP_ID = ConfigManager.GetString(valueArr, indexName);
            data.Gift_Points = ConfigManager.GetInt(valueArr, indexAmount);
            data.Icon = ConfigManager.GetString(valueArr, indexReward);

            PushData(data.internalId, data.ID , data);
        }
    }

    public Dictionary<long, Gift_TypeInfo>.ValueCollection Values
    {
        get { return datas.Values; }
    }

    private void PushData(long internalId, string uniqueId, Gift_TypeInfo data)
    {
        // A repeated internal id is ignored, so the first row enumerated stays.
        if (datas.ContainsKey(internalId)) return;

        datas.Add(internalId, data);
        // A text id that appears again keeps pointing at the first internal id added for it.
        if (!dicByUniqueId.ContainsKey(uniqueId))
        {
            dicByUniqueId.Add(uniqueId, internalId);
        }
        ConfigManager.inst.AddData(internalId, data);
    }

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

    /// <summary>
    /// The int argument widens to the long key; returns null when the id is absent.
    /// </summary>
    public Gift_TypeInfo GetData(int internalId)
    {
        if (datas.ContainsKey(internalId))
            return datas[internalId];
        return null;
    }
    /// <summary>
    /// Maps the text id to an internal id first, then reads datas; PushData fills both dictionaries
    /// together.
    /// </summary>
    public Gift_TypeInfo GetData(string uniqueId)
    {
        if (!dicByUniqueId.ContainsKey(uniqueId))
        {
            return null;
        }
        return datas[dicByUniqueId[uniqueId]];
    }
}
