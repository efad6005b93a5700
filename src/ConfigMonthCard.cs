/*
 * Loads month card definitions and their base rewards. BuildDB registers ParseDict as the custom
 * parser for the BaseRewards column, then parses rows into two maps: one keyed by the id string
 * and one keyed by long internal id. The GetMonthCardInfo overloads read those maps, and Clear
 * empties and drops both.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MonthCardInfo
{
	public long internalId;
	[Config(Name = "id")]
	public string id;
	[Config(Name = "level_req_min")]
    public int level_req_min;
	[Config(Name = "level_req_max")]
    public int level_req_max;
	[Config(Name = "reward_multi")]
    public int reward_multi;
	[Config(Name = "base_gold")]
    public int base_gold;
    [Config(Name = "BaseRewards", CustomParse = true, ParseFuncKey = "ParseComposeItems")]
    public Dictionary<long, int> rewards;
    [Config(Name = "prosperity_down")]
    public int prosperity_down;
    [Config(Name = "prosperity_down_no_card")]
    public int prosperity_down_no_card;
}


public class ConfigMonthCard
{
    private Dictionary<string, MonthCardInfo> datas;
	private Dictionary<long, MonthCardInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();


    /// <summary>
    /// Turns a Hashtable of item id to count into a Dictionary&lt;long, int&gt;, skipping any pair
    /// whose key is not a long or whose value is not an int. For example, {"2001":"5","x":"3"}
    /// gives {2001:5}. Input that is not a Hashtable yields an empty dictionary, not null.
    /// </summary>
    public object ParseDict(object rs)
    {
        Hashtable valueHashtable = rs as Hashtable;
        Dictionary<long, int> valuePairs = new Dictionary<long, int>();
        if (valueHashtable == null) return valuePairs;

        IEnumerator etor = valueHashtable.Keys.GetEnumerator();
        while (etor.MoveNext())
        {
            string itemId = etor.Current.ToString();
            long dicKey;
            //key
            bool parse = long.TryParse(itemId, out dicKey);
            if (!parse) continue;

            itemId = valueHashtable[etor.Current].ToString();

            int dicValue;
            //value
            parse = int.TryParse(itemId, out dicValue);
            if (!parse) continue;

            valuePairs.Add(dicKey, dicValue);
        }

        return valuePairs;
    }


	public void BuildDB(object res)
    {
        // Has to come before Parse, because the rewards field names "ParseComposeItems" as its
        // parse function key.
        parse.AddParseFunc("ParseComposeItems", ParseDict);
        parse.Parse<MonthCardInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);
    }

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

	public MonthCardInfo GetMonthCardInfo(long internalId)
    {
		if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
        {
			return dicByUniqueId[internalId];
		}
        
        return null;
	}
	
	public MonthCardInfo GetMonthCardInfo(string id)
    {
		if (datas.ContainsKey(id))
        {
			return datas[id];
		}
        
        return null;
	}

    public Dictionary<long, MonthCardInfo> GetAllMonthCard()
    {
        // Returns the live dictionary, not a copy, and null after Clear.
        return dicByUniqueId;
    }
}
