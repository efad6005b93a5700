/*
 * Turns a property table into PropertyDefinition objects and three lookups: by internal id, by
 * string ID, and from short key to string ID. BuildDB reads the header row to find column
 * positions, then parses each row keyed by a numeric internal id. It rejects rows with an unknown
 * format type or with an ID that lacks "_value" or "_percent". Add stores each accepted
 * definition, fills the side maps and passes it to ConfigManager.inst.AddData. The two indexers,
 * GetIDByShortKey and Contains then answer from those shared maps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class ConfigProperties
{
	/// <summary>
	/// 储存所有的预定义属性
	/// </summary>
	Dictionary<long, PropertyDefinition> Properties = new Dictionary<long, PropertyDefinition>();
	/// <summary>
	/// 储存简称与ID之间的映射
	/// </summary>
	Dictionary<string, string> ShortKey2ID = new Dictionary<string,string>();
	/// <summary>
	/// 储存属性ID与内部ID之间的映射
	/// </summary>
	Dictionary<string, long> PropertyIDs = new Dictionary<string, long>();

	public ConfigProperties()
	{
    }

    public void BuildDB(System.Object res)
    {
        Hashtable table = res as Hashtable;
        if (table == null)
        {
            D.error("{0} load error - invalid hashtable", this.GetType());
            return;
        }

        ArrayList headers = table["headers"] as ArrayList;
        if (headers == null)
        {
            D.error("{0} load error - invalid header hashtable", this.GetType());
            return;
        }

        // Column positions are looked up once from the header names so each row can be read by
        // index. The five subproperty columns are gathered into an array so the row loop can walk
        // them.
        int id = ConfigManager.GetIndex(headers, "id");
        int type = ConfigManager.GetIndex(headers, "type");
        int loc_key = ConfigManager.GetIndex(headers, "loc_key");
        int target_image = ConfigManager.GetIndex(headers, "target_image");
        int image = ConfigManager.GetIndex(headers, "image");
        int negative = ConfigManager.GetIndex(headers, "negative");
        int priority = ConfigManager.GetIndex(headers, "priority");
        int short_key = ConfigManager.GetIndex(headers, "short_key");
        int category = ConfigManager.GetIndex(headers, "category");
        int[] subproperty = {
                    ConfigManager.GetIndex(headers, "subproperty_1"),
                    ConfigManager.GetIndex(headers, "subproperty_2"),
                    ConfigManager.GetIndex(headers, "subproperty_3"),
                    ConfigManager.GetIndex(headers, "subproperty_4"),
                    ConfigManager.GetIndex(headers, "subproperty_5")
                };

        // Dropping the header entry keeps it out of the row loop below; this changes the Hashtable
        // passed in by the caller.
        table.Remove("headers"); // remove header

        foreach (object each in table.Keys)
        {
            long eachid;
            // Only keys that parse as long are rows. The parsed key becomes the definition's
            // internal id, which is separate from the string ID column.
            if (!long.TryParse(each.ToString(), out eachid))
                continue;
            ArrayList p = table[each] as ArrayList;
            if (p == null)
                continue;

            PropertyDefinition.FormatType t = PropertyDefinition.ParseFormatType(ConfigManager.GetString(p, type));
            if (t == PropertyDefinition.FormatType.Invalid)
            {
                D.error("Bad game data. Invalid type assigned to property {0}: '{1}'", ConfigManager.GetString(p, id), ConfigManager.GetString(p, type));
                continue;
            }

            string pid = ConfigManager.GetString(p, id);
            // The string ID must name a value or percent property: "attack_percent" passes, while
            // "attack" is logged and skipped.
            if (!pid.Contains("_value") && !pid.Contains("_percent"))
            {
                D.error("Bad game data. Invalid ID format for property: {0}", ConfigManager.GetString(p, id));
                continue;
            }

            PropertyDefinition pd = new PropertyDefinition(eachid,
                ConfigManager.GetString(p, id),
                t,
                ConfigManager.GetString(p, loc_key),
                ConfigManager.GetString(p, target_image),
                ConfigManager.GetString(p, image),
                ConfigManager.GetBool(p, negative),
                ConfigManager.GetInt(p, priority),
                ConfigManager.GetString(p, short_key),
                ConfigManager.GetString(p, category)
                );

            // Subproperties are added after Add and still reach the stored object, because Add
            // keeps the same reference. All five columns are passed on whatever they hold.
            Add(pd);

            for (int j = 0; j < subproperty.Length; ++j)
            {
                pd.AddSubproperty(ConfigManager.GetInt(p, subproperty[j]));
            }
        }
    }
		
	public Dictionary<long, PropertyDefinition>.ValueCollection Values
	{
		get { return Properties.Values;	}
	}
	
	void Add(PropertyDefinition property)
	{
		// The first definition with a given internal id wins. A later duplicate is ignored without
		// a log and is not registered with ConfigManager.
		if (!Properties.ContainsKey(property.InternalID))
		{
			Properties.Add(property.InternalID, property);
			// String IDs follow the same first-wins rule, so two internal ids sharing an ID
			// resolve to the earlier one. Blank short keys are never mapped.
			if (!PropertyIDs.ContainsKey(property.ID))
				PropertyIDs.Add(property.ID, property.InternalID);
			if (!string.IsNullOrEmpty(property.ShortKey) && !ShortKey2ID.ContainsKey(property.ShortKey))
			    ShortKey2ID.Add (property.ShortKey, property.ID);
			ConfigManager.inst.AddData(property.InternalID, property);
		}
	}
	
	public void Clear()
	{
		if (Properties != null)
			Properties.Clear();
		if (PropertyIDs != null)
			PropertyIDs.Clear();
	}
	
	public PropertyDefinition this[long internalID]
	{
		get 
		{
			// Returns null rather than throwing when the internal id is unknown.
			if (Properties.ContainsKey(internalID))
				return Properties[internalID];
			return null;
		}
	}

	/// <summary>
	/// 根据简称获取对应的属性ID
	/// </summary>
	/// <returns>属性ID</returns>
	/// <param name="key">简称</param>
	public string GetIDByShortKey(string key)
	{
        // An unknown short key gives string.Empty, which then misses in the string indexer and in
        // Contains.
        if (ShortKey2ID.ContainsKey(key))
            return ShortKey2ID[key];
        return string.Empty;
	}

	public PropertyDefinition this[string ID]
	{
		get 
		{
			// Resolves the string ID to its internal id first, then reads the definition from
			// Properties.
			if (PropertyIDs.ContainsKey(ID))
				return Properties[PropertyIDs[ID]];
			return null;
		}
	}
	
	public bool Contains(string ID)
	{
		return PropertyIDs.ContainsKey(ID);
	}

	public bool Contains(long internalID)
	{
		return Properties.ContainsKey(internalID);
	}
}
