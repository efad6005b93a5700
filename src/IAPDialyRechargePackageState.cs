/*
 * Holds today's purchase status for the daily packs: bought counts keyed by pack internalID and an
 * all-bought flag. Decode rebuilds the counts from "buyTimes", parsing the string keys and values
 * to long.
 */
using System.Collections;
using System.Collections.Generic;

public class IAPDialyRechargePackageState
{
    public bool all;
    Dictionary<long, long> boughtPackagesDic = new Dictionary<long, long>();

    public Dictionary<long, long> BoughtPackagesDic
    {
        get
        {
            return boughtPackagesDic;
        }
    }

    public void Decode(Hashtable data)
    {
        boughtPackagesDic.Clear();
        if (data.ContainsKey("buyTimes"))
        {
            Hashtable boughtTimes = data["buyTimes"] as Hashtable;
            if (boughtTimes != null)
            {
                IDictionaryEnumerator enumerator = boughtTimes.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    long key = 0;
                    long value = 0;
                    DB.DatabaseTools.UpdateData(enumerator.Key.ToString(), ref key);
                    DB.DatabaseTools.UpdateData(enumerator.Value.ToString(), ref value);
                    // If two keys parse to the same number, the first value is kept.
                    if (!boughtPackagesDic.ContainsKey(key))
                    {
                        boughtPackagesDic.Add(key, value);
                    }
                }
            }
        }
        // When "all" is absent, the flag keeps its previous value, because it is not reset here.
        if (data.ContainsKey("all"))
        {
            DB.DatabaseTools.UpdateData(data, "all", ref all);
        }
    }
}
