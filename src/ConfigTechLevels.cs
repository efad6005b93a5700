/*
 * Reads the raw research-level table without ConfigParse. The header list is used to find each
 * column's position by name. Every row with a numeric key becomes a TechLevelData. Each one
 * receives building and tech requirements, four resource costs and up to five effects. It is then
 * stored under its internal key, its string ID is mapped to that key, and it is passed to
 * ConfigManager.inst.AddData. The indexers resolve entries by int key or by string ID through
 * these two maps.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;

public class TechLevelData : IGameData
{
    private long _internalID;
    private string _id;
    private int _power;
    private int _duration;
    private int _techInternalID;
    private int _techLevel;
    private string _description;
    private string _treeName;
    private string _treeDescription;
    private string _loc_research_name_id;
    private string _loc_research_description_id;
    /// <summary>
    /// These public lists start empty and are filled by ConfigTechLevels.BuildDB after the
    /// constructor runs.
    /// </summary>
    public List<int> RequiredBuildingLevels = new List<int>();
    public List<int> RequiredTechLevels = new List<int>();
    public List<KeyValuePair<CityResourceInfo.ResourceType, int>> Costs = new List<KeyValuePair<CityResourceInfo.ResourceType, int>>();
    public List<Effect> Effects = new List<Effect>();
    
	public TechLevelData(long internalID, string ID, int power, int duration, int techInternalID, int techLevel, string loc_research_name_id, string loc_research_description_id)
    {
        _internalID = internalID;
        _id = ID;
        _power = power;
        _duration = duration;
        _techInternalID = techInternalID;
        _techLevel = techLevel;
        _loc_research_name_id = loc_research_name_id;
        _loc_research_description_id = loc_research_description_id;
    }

    private static readonly string NameKey = "_name";
    private static readonly string DescKey = "_description";

    public long InternalID { get { return _internalID; } }
    public string ID { get { return _id; } }
    /// <summary>
    /// The name and description are looked up in ScriptLocalization on every read, using the
    /// localization ids from the row rather than the ID-based keys.
    /// </summary>
    public string Name { get { return ScriptLocalization.Get(_loc_research_name_id, true); } }
    /// <summary>
    /// Appends "_name" to the ID. For example, "tech_1" gives "tech_1_name".
    /// </summary>
    public string NameLocKey { get { return _id + NameKey; }}
    public string Description { get { return ScriptLocalization.Get(_loc_research_description_id, true); } }
    public int Power { get { return _power; } }
    public int TechInternalID { get { return _techInternalID; } }
    public int TechLevel { get { return _techLevel; } }
    public int Duration { get { return _duration; } }
}


public class ConfigTechLevels
{
    /// <summary>
    /// REQUIREMENT_COUNT covers the req_id_3 to req_id_6 columns, and EFFECT_COUNT covers five
    /// benefit id/value column pairs.
    /// </summary>
    private static readonly int REQUIREMENT_COUNT = 4;
    private static readonly int EFFECT_COUNT = 5;
    Dictionary<long, TechLevelData> TechLevels = new Dictionary<long, TechLevelData>();
    /// <summary>
    /// Maps a string ID to its internal key. The data itself is held only in TechLevels.
    /// </summary>
    Dictionary<string, long> TechLevelIDs = new Dictionary<string, long>();

    public ConfigTechLevels()
    {
    }

    public void BuildDB(object res)
    {
        Hashtable source = res as Hashtable;
        if (source == null)
        {
            D.error("{0} load error - invalid hashtable", GetType());
            return;
        }

        // The header list supplies column names, and GetIndex turns each name into a position that
        // is used for every row.
        ArrayList headers = source["headers"] as ArrayList;
        if (headers == null)
        {
            D.error("{0} load error - invalid header hashtable", GetType());
            return;
        }

        int idIndex = ConfigManager.GetIndex(headers, "id");
        int techInternalIDIndex = ConfigManager.GetIndex(headers, "researches_id");
        int techLevelIndex = ConfigManager.GetIndex(headers, "level");
        int durationIndex = ConfigManager.GetIndex(headers, "duration");
        int powerIndex = ConfigManager.GetIndex(headers, "power");
        int foodIndex = ConfigManager.GetIndex(headers, "food");
        int woodIndex = ConfigManager.GetIndex(headers, "wood");
        int oreIndex = ConfigManager.GetIndex(headers, "ore");
        int silverIndex = ConfigManager.GetIndex(headers, "silver");
        int req_id_1_index = ConfigManager.GetIndex(headers, "req_id_1");
        int req_id_2_index = ConfigManager.GetIndex(headers, "req_id_2");
        int logNameIndex = ConfigManager.GetIndex(headers, "loc_research_name_id");
        int logDescIndex = ConfigManager.GetIndex(headers, "loc_research_description_id");

        // The four columns req_id_3 to req_id_6 become tech-level requirements, while req_id_1 and
        // req_id_2 become building-level requirements.
        int[] req_id_length3_index = new int[REQUIREMENT_COUNT];
        req_id_length3_index[0] = ConfigManager.GetIndex(headers, "req_id_3");
        req_id_length3_index[1] = ConfigManager.GetIndex(headers, "req_id_4");
        req_id_length3_index[2] = ConfigManager.GetIndex(headers, "req_id_5");
        req_id_length3_index[3] = ConfigManager.GetIndex(headers, "req_id_6");

        int[] benefitIdIndex = new int[EFFECT_COUNT];
        benefitIdIndex[0] = ConfigManager.GetIndex(headers, "benefit_id_1");
        benefitIdIndex[1] = ConfigManager.GetIndex(headers, "benefit_id_2");
        benefitIdIndex[2] = ConfigManager.GetIndex(headers, "benefit_id_3");
        benefitIdIndex[3] = ConfigManager.GetIndex(headers, "benefit_id_4");
        benefitIdIndex[4] = ConfigManager.GetIndex(headers, "benefit_id_5");

        int[] benefitValueIndex = new int[EFFECT_COUNT];
        benefitValueIndex[0] = ConfigManager.GetIndex(headers, "benefit_value_1");
        benefitValueIndex[1] = ConfigManager.GetIndex(headers, "benefit_value_2");
        benefitValueIndex[2] = ConfigManager.GetIndex(headers, "benefit_value_3");
        benefitValueIndex[3] = ConfigManager.GetIndex(headers, "benefit_value_4");
        benefitValueIndex[4] = ConfigManager.GetIndex(headers, "benefit_value_5");

        // The header entry is removed so the loop below sees only data rows. This changes the
        // Hashtable the caller passed in, and it happens before enumeration starts, not during it.
        source.Remove("headers");

        long rid;
        foreach (var key in source.Keys)
        {
            // Keys that are not numeric are skipped, and each numeric key becomes the internal ID
            // of its row.
            if (!long.TryParse(key.ToString(), out rid))
            {
                continue;
            }

            ArrayList techLevel = source[key] as ArrayList;
            if (techLevel == null)
            {
                continue;
            }

            TechLevelData techData = new TechLevelData(
            rid,
            ConfigManager.GetString(techLevel, idIndex),
            ConfigManager.GetInt(techLevel, powerIndex),
            ConfigManager.GetInt(techLevel, durationIndex),
            ConfigManager.GetInt(techLevel, techInternalIDIndex),
            ConfigManager.GetInt(techLevel, techLevelIndex),
            ConfigManager.GetString(techLevel, logNameIndex),
            ConfigManager.GetString(techLevel, logDescIndex)
            );

            // Only positive values become requirements. A zero or negative cell adds nothing.
            if (ConfigManager.GetInt(techLevel, req_id_1_index) > 0)
            {
                techData.RequiredBuildingLevels.Add(ConfigManager.GetInt(techLevel, req_id_1_index));
            }

            if (ConfigManager.GetInt(techLevel, req_id_2_index) > 0)
            {
                techData.RequiredBuildingLevels.Add(ConfigManager.GetInt(techLevel, req_id_2_index));
            }

            for (int i = 0; i < REQUIREMENT_COUNT; ++i)
            {
                if (ConfigManager.GetInt(techLevel, req_id_length3_index[i]) > 0)
                {
                    techData.RequiredTechLevels.Add(ConfigManager.GetInt(techLevel, req_id_length3_index[i]));
                }
            }

            // Costs always gets four entries in the order silver, food, wood, ore, even when an
            // amount is zero.
            techData.Costs.Add(new KeyValuePair<CityResourceInfo.ResourceType, int>(CityResourceInfo.ResourceType.SILVER, ConfigManager.GetInt(techLevel, silverIndex)));
            techData.Costs.Add(new KeyValuePair<CityResourceInfo.ResourceType, int>(CityResourceInfo.ResourceType.FOOD, ConfigManager.GetInt(techLevel, foodIndex)));
            techData.Costs.Add(new KeyValuePair<CityResourceInfo.ResourceType, int>(CityResourceInfo.ResourceType.WOOD, ConfigManager.GetInt(techLevel, woodIndex)));
            techData.Costs.Add(new KeyValuePair<CityResourceInfo.ResourceType, int>(CityResourceInfo.ResourceType.ORE, ConfigManager.GetInt(techLevel, oreIndex)));

            for (int i = 0; i < EFFECT_COUNT; ++i)
            {
                // An effect is created whenever the benefit id cell is a non-empty string, and
                // that id is read as an int. Each effect uses the tech's internal ID as its
                // Research source. For example, if benefit_id_3 is blank, effects are built only
                // from slots 1, 2, 4 and 5.
                if (ConfigManager.GetString(techLevel, benefitIdIndex[i]).Length > 0)
                {
                    techData.Effects.Add(new Effect(ConfigManager.GetInt(techLevel, benefitIdIndex[i]),
                        0, ConfigManager.GetFloat(techLevel, benefitValueIndex[i]), Effect.SourceType.Research, techData.TechInternalID, 0, Effect.ConditionType.all));
                }
            }

            Add(techData);
        }
    }

    public Dictionary<long, TechLevelData>.ValueCollection Values
    {
        get { return TechLevels.Values; }
    }

    /// <summary>
    /// The first row with a given InternalID wins and later duplicates are dropped completely. A
    /// repeated string ID keeps the internal key it was first mapped to. ConfigManager.inst.AddData
    /// is called only for newly added entries.
    /// </summary>
    void Add(TechLevelData techLevelData)
    {
        if (!TechLevels.ContainsKey(techLevelData.InternalID))
        {
            TechLevels.Add(techLevelData.InternalID, techLevelData);
            if (!TechLevelIDs.ContainsKey(techLevelData.ID))
            {
                TechLevelIDs.Add(techLevelData.ID, techLevelData.InternalID);
            }
            ConfigManager.inst.AddData<TechLevelData>(techLevelData.InternalID, techLevelData);
        }
    }

    /// <summary>
    /// Empties only these two maps. Entries already given to ConfigManager.inst.AddData are not
    /// touched here.
    /// </summary>
    public void Clear()
    {
        if (TechLevels != null)
        {
            TechLevels.Clear();
        }
        if (TechLevelIDs != null)
        {
            TechLevelIDs.Clear();
        }
    }

    public TechLevelData this[int internalID]
    {
        get { return GetData(internalID); }
    }

    public TechLevelData this[string ID]
    {
        get { return GetData(ID); }
    }

    /// <summary>
    /// The int key is widened to long for the lookup. Returns null when the key is absent.
    /// </summary>
    TechLevelData GetData(int internalID)
    {
        if (TechLevels.ContainsKey(internalID))
        {
            return TechLevels[internalID];
        }
        return null;
    }

    /// <summary>
    /// Looks up in two steps, from string ID to internal key and then from key to data. Returns
    /// null when the ID is unknown.
    /// </summary>
    TechLevelData GetData(string ID)
    {
        if (TechLevelIDs.ContainsKey(ID))
        {
            return TechLevels[TechLevelIDs[ID]];
        }
        return null;
    }
}
