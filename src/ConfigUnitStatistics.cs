/*
 * Loads the unit statistics table and serves lookups of troop rows, plus cost, capacity and
 * asset-path values derived from them. ConfigUnit_Statistics.BuildDB reads the Hashtable's
 * "headers" list to find each column's position, turns every numeric-keyed row into a
 * Unit_StatisticsInfo and hands it to PushData. PushData indexes the row by internal ID in datas,
 * by string ID in dicByUniqueId and by building type in buildingTypeMap, and registers it with
 * ConfigManager. The cost and limit methods pass raw table values through
 * ConfigManager.inst.DB_BenefitCalc.GetFinalData with a calc key, so their results depend on
 * benefit state at call time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

/// <summary>
/// One row of the unit table; the three identity values are fixed by the constructor and read
/// through properties, while every public field is assigned by ConfigUnit_Statistics.BuildDB after
/// construction.
/// </summary>
public class Unit_StatisticsInfo
{
    private long   _internalID = 0L;         // 表格内部ID
    private string _ID; // string ID
    private int    _classInternalID = 0;
    public string Troop_Class_ID;
    public string Type;
    public int Troop_Tier;
    public int Power;
    public string Strength_1;
    public string Strength_2;
    public string Weakness_1;
    public string Weakness_2;
    public int Attack_Level;
    public int Defense_Level;
    public int Health_Level;
    public int Speed_Level;
    public string Damage_Type;
    public string Image;
    public string Requirement_ID_1;
    public string Requirement_ID_2;
    public double Requirement_Value_1;
    public double Requirement_Value_2;
    public int Food;
    public int Wood;
    public int Ore;
    public int Silver;
    public float Upkeep;
    public int Training_Time;
    public int Heal_Food;
    public int Heal_Wood;
    public int Heal_Ore;
    public int Heal_Honor;
    public int Heal_Silver;
    public int Heal_Time;
    public float Blessing;
    public float Healing_Return_Blessing;
    public float Training_Soldier_Return_Blessing;
    public int Health;
    public int Attack;
    public int Defense;
    public int GatherCapacity;
    public float Speed;
    public string AttackType;
    public string DefenseType;
    public string FromBuildingType;
    public int Priority;
    public float mGold;
    public int BuildSpeed;
    public Unit_StatisticsInfo(long internalID, string ID, int classInternalID)
    {
        _internalID = internalID;
        _ID = ID;
        _classInternalID = classInternalID;
    }
    public long internalId { get { return _internalID; } }
    public string ID { get { return _ID; } }
    public int ClassInternalID { get { return _classInternalID; } }

    /// <summary>
    /// These strings append to the row's ID; for an ID such as infantry_t1 the name key is
    /// infantry_t1_name and the icon path ends in portrait_unit_infantry_t1.
    /// </summary>
    public string Troop_Name_LOC_ID { get { return ID + "_name"; } }

    public string Troop_ICON { get { return "Texture/Unit/portrait_unit_" + ID; } }

	public string Troop_IMAGE { get { return "Texture/Unit/image_unit_" + ID; } }

    public string Puppet2DAnimPath { get { return "Prefab/Puppet2DAnimation/Troops2D/image_unit_" + ID; } }

    /// <summary>
    /// These keys and the icon path below are built from Troop_Class_ID rather than the row's own
    /// ID, so all tiers of one class share them.
    /// </summary>
    public string Troop_Class_NAME_LOC
    {
        get { return Troop_Class_ID + "_name"; }
    }
    public string Troop_Class_DES_LOC
    { 
        get { return Troop_Class_ID + "_description";}
    }

    public string Troop_Class_ICON_PATH
    {
        get
        {
            return "Texture/TroopClass/icon_" + Troop_Class_ID;
        }
    }

    /// <summary>
    /// Multiplies the per-unit cost by count as a float before applying the training cost calc; for
    /// count 100 and Food 50 the input is 5000, and the result is whatever GetFinalData makes of
    /// it.
    /// </summary>
    public float BenefitCostFood(long count)
    {
        return ConfigManager.inst.DB_BenefitCalc.GetFinalData(count * (float)Food, "calc_train_army_cost_decrease");
    } 

    public float BenefitCostWood(long count)
    {
        return ConfigManager.inst.DB_BenefitCalc.GetFinalData(count * (float)Wood, "calc_train_army_cost_decrease");
    }

    public float BenefitCostOre(long count)
    {
        return ConfigManager.inst.DB_BenefitCalc.GetFinalData(count * (float)Ore, "calc_train_army_cost_decrease");
    }

    public float BenefitCostSilver(long count)
    {
        return ConfigManager.inst.DB_BenefitCalc.GetFinalData(count * (float)Silver, "calc_train_army_cost_decrease");
    }

    /// <summary>
    /// Healing costs are per unit with no count; food, wood, ore and silver use
    /// calc_healing_army_cost_decrease, while honor uses its own calc key.
    /// </summary>
    public float Heal_Food_Benifit
    {
        get { return ConfigManager.inst.DB_BenefitCalc.GetFinalData((float)Heal_Food, "calc_healing_army_cost_decrease"); }
    }

    public float Heal_Wood_Benifit
    {
        get { return ConfigManager.inst.DB_BenefitCalc.GetFinalData((float)Heal_Wood, "calc_healing_army_cost_decrease"); }
    }

    public float Heal_Ore_Benifit
    {
        get { return ConfigManager.inst.DB_BenefitCalc.GetFinalData((float)Heal_Ore, "calc_healing_army_cost_decrease"); }
    }

    public float Heal_Honor_Benifit
    {
        get { return ConfigManager.inst.DB_BenefitCalc.GetFinalData((float)Heal_Honor, "calc_alliance_hospital_healing_cost"); }
    }

    public float Heal_Silver_Benifit
    {
        get { return ConfigManager.inst.DB_BenefitCalc.GetFinalData((float)Heal_Silver, "calc_healing_army_cost_decrease"); }
    }

    /// <summary>
    /// calc_infantry_healing_time
    /// </summary>
    public string HEAL_TIME_CAL_LEY
    {
        get
        {
            // Removes every "_class" in the formatted text: with Troop_Class_ID class_infantry,
            // calc_class_infantry_healing_time becomes calc_infantry_healing_time.
            return string.Format("calc_{0}_healing_time", Troop_Class_ID).Replace("_class", string.Empty);
        }
    }

    /// <summary>
    /// calc_infantry_training_time
    /// </summary>
    public string TRAIN_TIME_CAL_KEY
    {
        get
        {
            // Same rule as the healing key, so class_cavalry turns
            // calc_class_cavalry_training_time into calc_cavalry_training_time.
            return string.Format("calc_{0}_training_time", Troop_Class_ID).Replace("_class", string.Empty);
        }
    }

    /// <summary>
    /// Traps (FromBuildingType fortress) are limited both by free trap space and by per-batch
    /// capacity; other troops only by the class-specific training capacity.
    /// </summary>
    public long GetTrainLimit()
    {
        if (this.FromBuildingType == "fortress")
        {
            float max = DB.DBManager.inst.DB_Local_Benefit.Get("prop_trap_capacity_base_value").total;
            long inUse = BarracksManager.Instance.GetTotalTrapNum();
            // Free space is the benefit-adjusted total minus the traps BarracksManager counts; for
            // a computed total of 1000 and 400 in use it is 600, and it goes below zero when more
            // are in use than the total. The cast truncates the float toward zero.
            long capacity = (long)ConfigManager.inst.DB_BenefitCalc.GetFinalData(max, "calc_trap_capacity") - inUse;
            string base_prop = "prop_trap_training_capacity_base_value";
            string calc_prop = "calc_trap_training_capacity";
            float base_value = DB.DBManager.inst.DB_Local_Benefit.Get(base_prop).total;
            long base_count = (long)ConfigManager.inst.DB_BenefitCalc.GetFinalData(base_value, calc_prop);
            // The smaller value wins: with 600 free and a batch size of 500 the limit is 500; with
            // 150 free it is 150.
            long ret =  System.Math.Min(capacity, base_count);
            return ret;
        }
        else
        {
            string base_prop = "prop_army_training_capacity_base_value";
            // Unlike the time keys, this strips "class_" with its trailing underscore, so
            // class_cavalry yields calc_cavalry_training_capacity.
            string calc_prop = string.Format("calc_{0}_training_capacity", Troop_Class_ID.Replace("class_", string.Empty));
            float base_value = DB.DBManager.inst.DB_Local_Benefit.Get(base_prop).total;
            long ret = (long)ConfigManager.inst.DB_BenefitCalc.GetFinalData(base_value, calc_prop);
            return ret;
        }
    }

    /// <summary>
    /// Returns the whole benefit-adjusted trap capacity, without subtracting traps in use as
    /// GetTrainLimit does.
    /// </summary>
    public int GetTapBuildCapacity()
    {
        float max = DB.DBManager.inst.DB_Local_Benefit.Get("prop_trap_capacity_base_value").total;
        int trapCount = (int)ConfigManager.inst.DB_BenefitCalc.GetFinalData(max, "calc_trap_capacity");
        return trapCount;
    }

    /// <summary>
    /// The index is the numeric value of the TroopType member, including TroopType.invalid's value
    /// for unknown type text.
    /// </summary>
    public int GetUnitTypeIndex()
    {
        return (int)GetUnitTypeByString(this.Type);
    }

    public TroopType GetUnitType()
    {
        return GetUnitTypeByString(this.Type);
    }

    /// <summary>
    /// Maps the table's type text to TroopType; mage becomes class_artyclose and siege
    /// class_artyfar, and any other text, including null, gives TroopType.invalid.
    /// </summary>
    private static TroopType GetUnitTypeByString(string stringType)
    {
        switch (stringType)
        {
            case "infantry":
                return TroopType.class_infantry;
            case "cavalry":
                return TroopType.class_cavalry;
            case "ranged":
                return TroopType.class_ranged;
            case "mage":
                return TroopType.class_artyclose;
            case "siege":
                return TroopType.class_artyfar;
            case "trap":
                return TroopType.class_trap;
            default:
                return TroopType.invalid;
        }
    }
}


/// <summary>
/// Owns the three indexes over the unit rows; the constructor creates them empty so lookups before
/// BuildDB return null instead of throwing.
/// </summary>
public class ConfigUnit_Statistics
{
    public const string TROOP_TYPE_BASIC = "basic";
    public const string TROOP_TYPE_MONSTER = "monster";

    /// <summary>
    /// Key internalID, Data Unit_StatisticsInfo
    /// </summary>
    public Dictionary<long, Unit_StatisticsInfo> datas;

    /// <summary>
    /// 这里的Key对应的是为了与DBManager统一的uniqueId
    /// DT: Key string ID
    ///     Value internalID
    /// </summary>
    private Dictionary<string, long> dicByUniqueId;

	//key : buildingtype  value,  statistics info.
	private Dictionary<string, List<Unit_StatisticsInfo>> buildingTypeMap;
								
    public ConfigUnit_Statistics()
    {
        datas = new Dictionary<long, Unit_StatisticsInfo>();
        dicByUniqueId = new Dictionary<string, long>();
		buildingTypeMap = new Dictionary<string, List<Unit_StatisticsInfo>> ();
    }

    /// <summary>
    /// Both guards log through D.error and return. The indexes are not emptied first, so Clear must
    /// run before a reload, or rows whose internal ID is already present are kept and the new ones
    /// with that ID are ignored.
    /// </summary>
    public void BuildDB(object res)
    {
        Hashtable table = res as Hashtable;
        if (table == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", this.GetType());
            return;
        }

        ArrayList header = table["headers"] as ArrayList;
        if (header == null)
        {
            D.error("The Config({0}) load error ; headers is not a hashtable or not exsit", this.GetType());
            return;
        }

        // Each column's position is looked up once by header name and reused for every row,
        // because the row ArrayLists are read by index.
        int internalIndex = ConfigManager.GetIndex(header, "id");
        int classInternalIndex = ConfigManager.GetIndex(header, "class");
        int Troop_Class_ID_index = ConfigManager.GetIndex(header, "troop_class");
        int Type_index = ConfigManager.GetIndex(header, "type");
        int Troop_Tier_INDEX = ConfigManager.GetIndex(header, "tier");
        int Power_index = ConfigManager.GetIndex(header, "power");
        int Strength_1_index = ConfigManager.GetIndex(header, "strength_1");
        int Strength_2_index = ConfigManager.GetIndex(header, "strength_2");
        int Weakness_1_index = ConfigManager.GetIndex(header, "weakness_1");
        int Weakness_2_index = ConfigManager.GetIndex(header, "weakness_2");
        int Attack_Level_index = ConfigManager.GetIndex(header, "attack_level");
        int Defense_Level_index = ConfigManager.GetIndex(header, "defense_level");
        int Health_Level_index = ConfigManager.GetIndex(header, "health_level");
        int Speed_Level_index = ConfigManager.GetIndex(header, "speed_level");
        int Damage_Type_index = ConfigManager.GetIndex(header, "damage_type");
        int Image_index = ConfigManager.GetIndex(header, "image");
        int Troop_Name_LOC_ID_index = ConfigManager.GetIndex(header, "loc_name_id");
        int Requirement_ID_1_index = ConfigManager.GetIndex(header, "req_id_1");
        int Requirement_ID_2_index = ConfigManager.GetIndex(header, "req_id_2");
        int Requirement_Value_1_index = ConfigManager.GetIndex(header, "req_value_1");
        int Requirement_Value_2_index = ConfigManager.GetIndex(header, "req_value_2");
        int Food_index = ConfigManager.GetIndex(header, "food");
        int Wood_index = ConfigManager.GetIndex(header, "wood");
        int Ore_index = ConfigManager.GetIndex(header, "ore");
        int Silver_index = ConfigManager.GetIndex(header, "silver");
        int Upkeep_index = ConfigManager.GetIndex(header, "upkeep");
        int Training_Time_index = ConfigManager.GetIndex(header, "training_time");
        int Heal_Food_index = ConfigManager.GetIndex(header, "healing_food");
        int Heal_Wood_index = ConfigManager.GetIndex(header, "healing_wood");
        int Heal_Silver_index = ConfigManager.GetIndex(header, "healing_silver");
        int Heal_Ore_index = ConfigManager.GetIndex(header, "healing_ore");
        int Heal_Honor_index = ConfigManager.GetIndex(header, "alliance_heal_honor");
        int Heal_Time_index = ConfigManager.GetIndex(header, "healing_time");
        int Blessing_index = ConfigManager.GetIndex(header, "blessing");
        int Healing_Return_Blessing_index = ConfigManager.GetIndex(header, "healing_return_blessing");
        int Training_Soldier_Return_Blessing_INDEX = ConfigManager.GetIndex(header, "training_soilder_return_blessing");
        int Health_index = ConfigManager.GetIndex(header, "health");
        int Attack_index = ConfigManager.GetIndex(header, "attack");
        int Defense_index = ConfigManager.GetIndex(header, "defense");
        int GatherCapacity_index = ConfigManager.GetIndex(header, "load");
        int Speed_index = ConfigManager.GetIndex(header, "speed");
        int AttackType_index = ConfigManager.GetIndex(header, "attack_type");
        int DefenseType_index = ConfigManager.GetIndex(header, "defense_type");
        int FromBuildingType_index = ConfigManager.GetIndex(header, "building_type");
        int Priority_index = ConfigManager.GetIndex(header, "priority");
        int BuildSpeed_index = ConfigManager.GetIndex(header, "build_speed");


        // Removing the headers entry modifies the caller's Hashtable; the loop also skips any key
        // that is not a whole number and any value that is not an ArrayList.
        table.Remove("headers");
        foreach (object key in table.Keys)
        {
            long internalID = 0L;
            if (!long.TryParse(key.ToString(), out internalID)) continue;
            ArrayList data = table[key] as ArrayList;
            if (data == null) continue;
            // The id column supplies the string ID and the class column the class internal ID,
            // both fixed for the life of the object.
            Unit_StatisticsInfo statisticsInfo = new Unit_StatisticsInfo(internalID, ConfigManager.GetString(data, internalIndex), ConfigManager.GetInt(data, classInternalIndex));
            statisticsInfo.Troop_Class_ID = ConfigManager.GetString(data, Troop_Class_ID_index);
            statisticsInfo.Type = ConfigManager.GetString(data, Type_index);
            statisticsInfo.Troop_Tier = ConfigManager.GetInt(data, Troop_Tier_INDEX);
            statisticsInfo.Power = ConfigManager.GetInt(data, Power_index);
            statisticsInfo.Strength_1 = ConfigManager.GetString(data, Strength_1_index);
            statisticsInfo.Strength_2 = ConfigManager.GetString(data, Strength_2_index);
            statisticsInfo.Weakness_1 = ConfigManager.GetString(data, Weakness_1_index);
            statisticsInfo.Weakness_2 = ConfigManager.GetString(data, Weakness_2_index);
            statisticsInfo.Attack_Level = ConfigManager.GetInt(data, Attack_Level_index);
            statisticsInfo.Defense_Level = ConfigManager.GetInt(data, Defense_Level_index);
            statisticsInfo.Health_Level = ConfigManager.GetInt(data, Health_Level_index);
            statisticsInfo.Speed_Level = ConfigManager.GetInt(data, Speed_Level_index);
            statisticsInfo.Damage_Type = ConfigManager.GetString(data, Damage_Type_index);
            statisticsInfo.Image = ConfigManager.GetString(data, Image_index);
            statisticsInfo.Requirement_ID_1 = ConfigManager.GetString(data, Requirement_ID_1_index);
            statisticsInfo.Requirement_ID_2 = ConfigManager.GetString(data, Requirement_ID_2_index);
            // Requirement values are read as float and widened to double;
            // GetUnitsUnlockedByBuilding compares Requirement_Value_1 with a building level.
            statisticsInfo.Requirement_Value_1 = ConfigManager.GetFloat(data, Requirement_Value_1_index);
            statisticsInfo.Requirement_Value_2 = ConfigManager.GetFloat(data, Requirement_Value_2_index);
            statisticsInfo.Food = ConfigManager.GetInt(data, Food_index);
            statisticsInfo.Wood = ConfigManager.GetInt(data, Wood_index);
            statisticsInfo.Ore = ConfigManager.GetInt(data, Ore_index);
            statisticsInfo.Silver = ConfigManager.GetInt(data, Silver_index);
            statisticsInfo.Upkeep = ConfigManager.GetFloat(data, Upkeep_index);
            statisticsInfo.Training_Time = ConfigManager.GetInt(data, Training_Time_index);
            statisticsInfo.Heal_Food = ConfigManager.GetInt(data, Heal_Food_index);
            statisticsInfo.Heal_Wood = ConfigManager.GetInt(data, Heal_Wood_index);
            statisticsInfo.Heal_Silver = ConfigManager.GetInt(data, Heal_Silver_index);
            statisticsInfo.Heal_Ore = ConfigManager.GetInt(data, Heal_Ore_index);
            statisticsInfo.Heal_Honor = ConfigManager.GetInt(data, Heal_Honor_index);
            statisticsInfo.Heal_Time = ConfigManager.GetInt(data, Heal_Time_index);
            statisticsInfo.Health = ConfigManager.GetInt(data, Health_index);
            statisticsInfo.Attack = ConfigManager.GetInt(data, Attack_index);
            statisticsInfo.Defense = ConfigManager.GetInt(data, Defense_index);
            statisticsInfo.GatherCapacity = ConfigManager.GetInt(data, GatherCapacity_index);
            statisticsInfo.Speed = ConfigManager.GetFloat(data, Speed_index);
            statisticsInfo.AttackType = ConfigManager.GetString(data, AttackType_index);
            statisticsInfo.DefenseType = ConfigManager.GetString(data, DefenseType_index);
            statisticsInfo.FromBuildingType = ConfigManager.GetString(data, FromBuildingType_index);
            statisticsInfo.Priority = ConfigManager.GetInt(data, Priority_index);
            statisticsInfo.BuildSpeed = ConfigManager.GetInt(data, BuildSpeed_index);
            statisticsInfo.Blessing = ConfigManager.GetFloat(data, Blessing_index);
            statisticsInfo.Healing_Return_Blessing = ConfigManager.GetFloat(data, Healing_Return_Blessing_index);
            statisticsInfo.Training_Soldier_Return_Blessing = ConfigManager.GetFloat(data, Training_Soldier_Return_Blessing_INDEX);
            // The row's numeric table key, not a column, becomes its internal ID.
            PushData(statisticsInfo.internalId, statisticsInfo.ID, statisticsInfo);
        }
    }


    /// <summary>
    /// Builds the string ID from class name and tier, so infantry and 3 give infantry_t3, then
    /// looks it up in dicByUniqueId.
    /// </summary>
    public Unit_StatisticsInfo GetData(string className, int tier)
    {
        string uniqueId = string.Format(
            "{0}{1}{2}"
            , className
            , "_t"
            , tier.ToString()
            );
        return GetData(uniqueId);
    }

    /// <summary>
    /// Exposes the live value collection of datas, so it reflects later adds and clears.
    /// </summary>
    public Dictionary<long, Unit_StatisticsInfo>.ValueCollection Values
    {
        get { return datas.Values; }
    }
    
	// Input internalId, uniqueId, data
    private void PushData(long internalId, string uniqueId, Unit_StatisticsInfo data)
    {
        // The first row seen for an internal ID wins; later rows with that ID are dropped
        // entirely, from the other indexes and ConfigManager too.
        if (!datas.ContainsKey(internalId))
        {
            // If two internal IDs share a string ID, the string lookup keeps pointing at the
            // first, while datas holds both.
            datas.Add(internalId, data);

            // Input the the dicByUniqueId
            if (!dicByUniqueId.ContainsKey(uniqueId))
                dicByUniqueId.Add(uniqueId, internalId);

			// Input the data by the building type.
			if(!buildingTypeMap.ContainsKey(data.FromBuildingType))
			{
				// A new building type gets its list with this row as the first entry; the Contains
				// check below keeps the same object from being listed twice.
				buildingTypeMap.Add(data.FromBuildingType, new List<Unit_StatisticsInfo>());
				buildingTypeMap[data.FromBuildingType].Add(data);
			}else if(!buildingTypeMap[data.FromBuildingType].Contains(data))
			{
				buildingTypeMap[data.FromBuildingType].Add(data);
			}

            // Each accepted row is also registered with ConfigManager under its internal ID; Clear
            // does not undo this.
            ConfigManager.inst.AddData(internalId, data);
        }
    }

    /// <summary>
    /// Empties the three indexes but keeps the dictionary objects, so lookups after Clear return
    /// null until BuildDB runs again.
    /// </summary>
    public void Clear()
    {
        if (datas != null)
            datas.Clear();
        if (dicByUniqueId != null)
            dicByUniqueId.Clear();
        if (buildingTypeMap != null)
            buildingTypeMap.Clear();
    }

    public Unit_StatisticsInfo GetData(long internalId)
    {
        if (datas.ContainsKey(internalId))
            return datas[internalId];
        return null;
    }

    public Unit_StatisticsInfo GetData(string uniqueId)
    {
        // Returns null for unknown IDs; a known ID maps to a datas entry because PushData adds
        // both together and Clear empties both.
        if (!dicByUniqueId.ContainsKey(uniqueId))
            return null;
        return datas[dicByUniqueId[uniqueId]];
    }

    public Unit_StatisticsInfo GetData(int tier)
    {
        Unit_StatisticsInfo rt = null;
        // Returns the first row with this tier in dictionary enumeration order, which may belong
        // to any troop class; null when no row has it.
        foreach (var item in datas)
        {
            if (item.Value.Troop_Tier == tier)
            {
                rt = item.Value;
                break;
            }
        }

        return rt;
    }

    /// <summary>
    /// Builds the same &lt;type&gt;_t&lt;level&gt; string ID as the two-argument overload, so mage
    /// and 2 give mage_t2; enum members other than the five listed return null.
    /// </summary>
    public Unit_StatisticsInfo GetData(PVEResult.TroopType type ,int level)
    {
        switch (type)
        {
            case PVEResult.TroopType.infantry:
                return GetData(string.Format("{0}_t{1}", "infantry", level));
            case PVEResult.TroopType.ranged:
                return GetData(string.Format("{0}_t{1}", "ranged", level));
            case PVEResult.TroopType.cavalry:
                return GetData(string.Format("{0}_t{1}", "cavalry", level));
            case PVEResult.TroopType.mage:
                return GetData(string.Format("{0}_t{1}", "mage", level));
            case PVEResult.TroopType.siege:
                return GetData(string.Format("{0}_t{1}", "siege", level));
            default:
                return null;
        }
    }
	// Get all Unit Statics by the building type.
	public List<Unit_StatisticsInfo> GetAllUnitStaticsticsInfosByBuildingType(string buildingType)
	{
		List<Unit_StatisticsInfo> statisticsInfos;
		// The list returned is the one stored in buildingTypeMap, so changes to it alter the
		// index; null for an unknown building type.
		buildingTypeMap.TryGetValue(buildingType, out statisticsInfos);
		return statisticsInfos;
	}

	// Get unit list by building type and level.
	public List<Unit_StatisticsInfo> GetUnitsUnlockedByBuilding(string buildingType, int buildingLevel)
	{
		List<Unit_StatisticsInfo> unitsUnlocked = new List<Unit_StatisticsInfo> ();

		List<Unit_StatisticsInfo> unitsBelongToBuilding = GetAllUnitStaticsticsInfosByBuildingType (buildingType);
		if (unitsBelongToBuilding == null)
			return unitsUnlocked;
		for (int i = 0; i < unitsBelongToBuilding.Count; i++) {
			// Only units whose first requirement value equals the level exactly are returned, so a
			// level-5 building lists units with Requirement_Value_1 of 5 but not those of 4.
			if(unitsBelongToBuilding[i].Requirement_Value_1 == buildingLevel)
			{
				unitsUnlocked.Add(unitsBelongToBuilding[i]);
			}
		}

		return unitsUnlocked;
	}

}
