/*
 * Describes config rows for bosses, including a custom parser for their unit lists, and indexes
 * the rows by string id and by long internal id. UnitGroup turns a Hashtable of unit entries into
 * records, which ConfigGveBossData.TroopCount adds up. ImagePath builds a texture path from the
 * image column. ConfigGveBoss is filled by BuildDB and answers lookups with null for unknown keys.
 * Clear drops both maps until the next BuildDB.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class UnitGroup : ICustomParse
{
    /// <summary>
    /// Each record is one unit entry, with the table key as internal id and the table value as the
    /// amount that TroopCount sums.
    /// </summary>
    public class UnitRecord
    {
        public long internalId;
        public int value;
    }

    private List<UnitRecord> m_UnitRecordList = new List<UnitRecord>();

    public void Parse(object content)
    {
        // The list is cleared first, so a second Parse replaces the records. Content that is not a
        // Hashtable leaves the list empty.
        m_UnitRecordList.Clear();

        if (content as Hashtable == null) return;
        Hashtable table = content as Hashtable;

        foreach (DictionaryEntry kvp in table)
        {
            UnitRecord record = new UnitRecord();
            // The key and value are read as strings and converted into the record's fields by
            // DatabaseTools.UpdateData.
            DB.DatabaseTools.UpdateData(kvp.Key.ToString(), ref record.internalId);
            DB.DatabaseTools.UpdateData(kvp.Value.ToString(), ref record.value);
            m_UnitRecordList.Add(record);
        }
    }

    public List<UnitRecord> GetUnitList()
    {
        // This returns the live list, not a copy.
        return m_UnitRecordList;
    }
}


public class ConfigGveBossData
{
    public long internalId;
    [Config(Name = "id")]
    public string id;
    [Config(Name = "name")]
    public string name;
    [Config(Name = "image")]
    public string image;
    [Config(Name = "banner")]
    public string banner;
    [Config(Name = "boss_level")]
    public int boss_level;
    [Config(Name = "refresh_time")]
    public int refresh_time;
    [Config(Name = "Units", CustomParse = true, CustomType = typeof(UnitGroup))]
    public UnitGroup Units;
    [Config(Name = "BaseRewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward BaseRewards;
    [Config(Name = "KillRewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward KillRewards;
    [Config(Name = "AdvanceRewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward AdvanceRewards;
	[Config(Name = "advanced_req_id")]
	public int advanced_req_id;

    public const string IMAGE_ROOT_PATH="Texture/GvEBossIcon/";

    public string ImagePath
    {
        get
        {
            // For example, image boss_a gives Texture/GvEBossIcon/boss_a.
            return IMAGE_ROOT_PATH + image;
        }
    }

    public int TroopCount
    {
        get
        {
            // The count is recomputed on each read: records with values 3 and 5 give 8, and an
            // empty list gives 0.
            List<UnitGroup.UnitRecord> lst = Units.GetUnitList();
            int count = 0;
            for (int i = 0; i < lst.Count;++i)
            {
                count += lst[i].value;
            }
            return count;
        }
    }
}


public class ConfigGveBoss
{
    private Dictionary<string, ConfigGveBossData> m_GveBossByUniqueId;
    private Dictionary<long, ConfigGveBossData> m_GveBossByInternalId;

    public ConfigGveBoss()
    {
    }

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<ConfigGveBossData, string>(res as Hashtable, "id", out m_GveBossByUniqueId, out m_GveBossByInternalId);
    }

    /// <summary>
    /// Both lookups return null for an unknown key and need BuildDB to have run since the last
    /// Clear.
    /// </summary>
    public ConfigGveBossData GetData(long internalId)
    {
        ConfigGveBossData data = null;
        m_GveBossByInternalId.TryGetValue(internalId, out data);
        return data;
    }

    public ConfigGveBossData GetData(string id)
    {
        ConfigGveBossData data = null;
        m_GveBossByUniqueId.TryGetValue(id, out data);
        return data;
    }

    public void Clear()
    {
        if (m_GveBossByUniqueId != null)
        {
            m_GveBossByUniqueId.Clear();
            m_GveBossByUniqueId = null;
        }

        if (m_GveBossByInternalId != null)
        {
            m_GveBossByInternalId.Clear();
            m_GveBossByInternalId = null;
        }
    }
}
