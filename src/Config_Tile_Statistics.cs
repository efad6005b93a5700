/*
 * Loads tile statistics from a hashtable of a "headers" column list plus row lists under numeric
 * keys. Each row is stored as a Tile_StatisticsInfo by internal id, and its string id column is
 * indexed to that internal id. BuildDB resolves every column position once, copies each row's
 * cells into a new record and passes it to PushData. PushData fills both dictionaries and
 * registers the record with ConfigManager.inst. GetData and Values read the stored records, and
 * Clear empties both dictionaries.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A plain record with no Config attributes; BuildDB fills each field from its column by hand.
/// </summary>
public class Tile_StatisticsInfo
{
    public long internalId;
	public string ID;
	public string Tile_ID;
    public string Tile_Name_LOC_ID;
    public string Tile_Description_LOC_ID;
    public string Tile_Image_ID;
    public int Level;
    public string Resource_Type;
    public int Amount_Stored;
    public float Gathering_Rate;
    public string Reward_ID_1;
    public string Reward_ID_2;
    public string Reward_ID_3;
    public string Reward_ID_4;
    public string Reward_ID_5;
    public string Reward_ID_6;
    public string Reward_ID_7;
    public string Reward_ID_8;
    public string Reward_ID_9;
}

public class ConfigTile_Statistics
{
	/// <summary>
	/// Keyed by the numeric row key, it holds every record kept after duplicates are dropped.
	/// </summary>
	public Dictionary<long, Tile_StatisticsInfo> datas;
    /// <summary>
    /// Maps the "id" column to the internal id, and GetData(string) resolves through it into datas.
    /// </summary>
    private Dictionary<string, long> dicByUniqueId;

    public ConfigTile_Statistics()
    {
        datas = new Dictionary<long, Tile_StatisticsInfo>();
        dicByUniqueId = new Dictionary<string, long>();
    }

    public void BuildDB(object res)
    {
        Hashtable resValue = res as Hashtable;

        if (resValue == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", this.GetType());
            return;
        }

        ArrayList headers = resValue["headers"] as ArrayList;

        if (headers == null)
        {
            D.error("The Config({0}) load error ; headers is not a hashtable or not exsit", this.GetType());
            return;
        }
        // Each index is looked up once, so every row is read by position rather than by name.
        int id_idx = ConfigManager.GetIndex(headers, "id");
		int tile_id_idx = ConfigManager.GetIndex(headers, "tile_id");
		int loc_name_idx = ConfigManager.GetIndex(headers, "loc_name_id");
		int loc_description_idx = ConfigManager.GetIndex(headers, "loc_description_id");
		int image_idx = ConfigManager.GetIndex(headers, "image");
		int level_idx = ConfigManager.GetIndex(headers, "level");
		int resource_type_idx = ConfigManager.GetIndex(headers, "resource_type");
		int amount_stored_idx = ConfigManager.GetIndex(headers, "amount_stored");
		int gather_rate_idx = ConfigManager.GetIndex(headers, "gather_rate");
		int reward_id_1_idx = ConfigManager.GetIndex(headers, "reward_id_1");
		int reward_id_2_idx = ConfigManager.GetIndex(headers, "reward_id_2");
		int reward_id_3_idx = ConfigManager.GetIndex(headers, "reward_id_3");
		int reward_id_4_idx = ConfigManager.GetIndex(headers, "reward_id_4");
		int reward_id_5_idx = ConfigManager.GetIndex(headers, "reward_id_5");
		int reward_id_6_idx = ConfigManager.GetIndex(headers, "reward_id_6");
		int reward_id_7_idx = ConfigManager.GetIndex(headers, "reward_id_7");
		int reward_id_8_idx = ConfigManager.GetIndex(headers, "reward_id_8");
		int reward_id_9_idx = ConfigManager.GetIndex(headers, "reward_id_9");

        // Removing the entry changes the caller's hashtable.
        resValue.Remove("headers");

        foreach (object key in resValue.Keys)
        {
            Tile_StatisticsInfo info = new Tile_StatisticsInfo();
            // The row key is parsed straight into the new record. Keys that are not whole numbers
            // are skipped and the half-built record is dropped.
            if (!long.TryParse(key.ToString(), out info.internalId)) continue;

            ArrayList data = resValue[key] as ArrayList;

            // Rows that are not lists are skipped without a message.
            if (data == null) continue;

            info.ID = ConfigManager.GetString(data, id_idx);
			info.Tile_ID = ConfigManager.GetString(data, tile_id_idx);
			info.Tile_Name_LOC_ID = ConfigManager.GetString(data, loc_name_idx);
			info.Tile_Description_LOC_ID = ConfigManager.GetString(data, loc_description_idx);
			info.Tile_Image_ID = ConfigManager.GetString(data, image_idx);
			info.Level = ConfigManager.GetInt(data, level_idx);
			info.Resource_Type = ConfigManager.GetString(data, resource_type_idx);
			info.Amount_Stored = ConfigManager.GetInt(data, amount_stored_idx);
			info.Gathering_Rate = ConfigManager.GetFloat(data, gather_rate_idx);
			info.Reward_ID_1 = ConfigManager.GetString(data, reward_id_1_idx);
			info.Reward_ID_2 = ConfigManager.GetString(data, reward_id_2_idx);
			info.Reward_ID_3 = ConfigManager.GetString(data, reward_id_3_idx);
			info.Reward_ID_4 = ConfigManager.GetString(data, reward_id_4_idx);
			info.Reward_ID_5 = ConfigManager.GetString(data, reward_id_5_idx);
			info.Reward_ID_6 = ConfigManager.GetString(data, reward_id_6_idx);
			info.Reward_ID_7 = ConfigManager.GetString(data, reward_id_7_idx);
			info.Reward_ID_8 = ConfigManager.GetString(data, reward_id_8_idx);
			info.Reward_ID_9 = ConfigManager.GetString(data, reward_id_9_idx);

            // The internal id comes from the hashtable key and the string id from the "id" column.
            PushData(info.internalId, info.ID, info);
        }
		
    }

    /// <summary>
    /// Returns the dictionary's live value view rather than a copy, so it reflects later loads and
    /// Clear.
    /// </summary>
    public Dictionary<long , Tile_StatisticsInfo>.ValueCollection Values
    {
        get
        {
            return datas.Values;
        }
    }

    /// <summary>
    /// Only the first record for an internal id is stored and registered with ConfigManager, and a
    /// later one is ignored entirely. When two records share a string id, the string index keeps
    /// the first one's internal id.
    /// </summary>
    private void PushData(long internalId, string uniqueId, Tile_StatisticsInfo data)
    {
        if (!datas.ContainsKey(internalId))
        {
            datas.Add(internalId, data);
            if (!dicByUniqueId.ContainsKey(uniqueId))
            {
                dicByUniqueId.Add(uniqueId, internalId);
            }
            ConfigManager.inst.AddData(internalId, data);
        }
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

    public Tile_StatisticsInfo GetData(long internalId)
    {
        if (datas.ContainsKey(internalId))
        {
            return datas[internalId];
        }
        return null;
    }

    /// <summary>
    /// Returns null for an unknown string id. A known one resolves because PushData only adds to
    /// the string index right after adding the internal id to datas.
    /// </summary>
    public Tile_StatisticsInfo GetData(string uniqueId)
    {
        if (!dicByUniqueId.ContainsKey(uniqueId))
        {
            return null;
        }
        return datas[dicByUniqueId[uniqueId]];
    }
}
