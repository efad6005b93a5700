/*
 * Maps an internalId to the name of the configuration table it belongs to, using range keys loaded
 * from a Hashtable. That name is then used to classify ids as buildings, items, researches or
 * benefits.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
    
public class ConfigAddress
{

    private Dictionary<string, string> addresss = new Dictionary<string, string>();


    public void BuildDB(object res)
    {
        Hashtable hash = res as Hashtable;
        foreach (DictionaryEntry en in hash)
        {
            addresss.Add(en.Key.ToString(), en.Value.ToString());
        }
    }

    public string GetConfigName(long interalID)
    {
        // Keeps the digits above the last five and appends "00000". Example: 2001234 / 100000 =
        // 20, giving the key "2000000". An unknown key leaves output null.
        string key = interalID / 100000 + "00000";
        string output = string.Empty;
        addresss.TryGetValue(key, out output);
        return output;
    }
	public bool IsBuilding(long internalID)
	{
		return GetConfigName (internalID).Equals ("buildings");
	}
    public bool IsItem(long internalID)
    {
        return GetConfigName(internalID).Equals("itemlist");
    }

    public bool IsResearch(long internalID)
    {
        return GetConfigName(internalID).Equals("researches");
    }

    public bool IsBenefit(long internalID)
    {
        return GetConfigName(internalID).Equals("benefits");
    }

    public void Clear()
    {
        if (addresss != null)
        {
            addresss.Clear();
        }
    }

}
