/*
 * Builds an in-memory table of Tech rows from a hashtable that holds a "headers" column list plus
 * one row list per numeric key. Each row is indexed both by its numeric internal id and by its
 * string id. BuildDB finds each column's position once, turns every usable row into a Tech and
 * passes it to Add. Add fills both dictionaries and registers the object with ConfigManager.inst.
 * The indexers, Contains and GetData only read those dictionaries, returning null or false for
 * unknown ids, and Clear empties both.
 */
using UnityEngine;
using System.Text;
using System.Collections;
using System.Collections.Generic;

public class ConfigTechs
{
    public Dictionary<long, Tech> Techs = new Dictionary<long, Tech>();
	/// <summary>
	/// Maps the string id column to the internal id, so a lookup by string takes a second step
	/// through Techs.
	/// </summary>
	private Dictionary<string, long> TechIDs = new Dictionary<string, long>();
    
    public ConfigTechs()
    {

    }

    public void BuildDB(object res)
    {
        Hashtable resValue = res as Hashtable;

        if (resValue == null)
        {
            D.error("{0} load error - invalid hashtable", this.GetType());
            return;
        }

        ArrayList headers = resValue["headers"] as ArrayList;

        if (headers == null)
        {
            D.error("{0} load error - invalid header hashtable", this.GetType());
            return;
        }

		long _internalId = 0;
		int id_idx = ConfigManager.GetIndex(headers, "id");
		int image_idx = ConfigManager.GetIndex(headers, "image");
		int tree_idx = ConfigManager.GetIndex(headers, "tree");
		int row_idx = ConfigManager.GetIndex(headers, "row");
		int tier_idx = ConfigManager.GetIndex(headers, "tier");

        // Removing the entry changes the caller's hashtable, and only row lists remain to be
        // walked.
        resValue.Remove("headers");

        foreach (object key in resValue.Keys)
        {
            // Keys that are not whole numbers, and rows that are not lists, are skipped without a
            // message.
            if (long.TryParse(key.ToString(), out _internalId))
            {
                ArrayList data = resValue[key] as ArrayList;

                if (data == null)
                    continue;

				this.Add(new Tech(_internalId
				        , ConfigManager.GetString(data, id_idx)
				        , ConfigManager.GetString(data, image_idx)
				        , ConfigManager.GetInt(data, tree_idx)
				        , ConfigManager.GetInt(data, row_idx)
				        , ConfigManager.GetInt(data, tier_idx)));
            }
        }
    }

	private void Add(Tech tech)
    {
		// The first row with a given internal id wins, and a later duplicate is neither stored nor
		// registered. When two rows share a string id, the string index keeps the first one's
		// internal id.
		if(!Techs.ContainsKey(tech.InternalID))
		{
			Techs.Add(tech.InternalID, tech);
			if(!(this.TechIDs.ContainsKey(tech.ID)))
			{
				this.TechIDs.Add(tech.ID, tech.InternalID);
			}
			
			ConfigManager.inst.AddData(tech.InternalID, tech);
		}
    }

    public void Clear()
    {
        if(Techs != null)
        {
            Techs.Clear();
        }
		
		if(TechIDs != null)
		{
			TechIDs.Clear();
		}
    }
    
    public Tech this[string ID]
    {
        get
        {
            return GetData(ID);
        }
    }
    
    public Tech this[int internalID]
    {
        get
        {
            return GetData(internalID);
        }
    }

    public bool Contains(string ID)
    {
        return TechIDs.ContainsKey(ID);
    }

    public bool Contains(int internalID)
    {
        return Techs.ContainsKey(internalID);
    }

	private Tech GetData(int internalID)
    {
		if(Techs.ContainsKey(internalID))
		{
			return Techs[internalID];
		}
		
		return null;
    }

	private Tech GetData(string ID)
    {
		if(TechIDs.ContainsKey(ID))
		{
			return Techs[TechIDs[ID]];
		}
		
		return null;
    }
}
