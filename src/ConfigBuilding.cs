/*
 * Defines building level rows and serves lookups and lists built from them. BuildDB hands the
 * table to ConfigParseEx. GetData turns name_level strings into internal ids through s2i, fetches
 * the row and writes the key onto it. GetMaxLevelByType and GetBuildingInfosOfZone each build a
 * cache from every row on first call and reuse it until Clear resets the caches. The cost
 * properties run raw costs through the benefit calc table and clamp them at zero.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using KingdomDetails;

public class BuildingInfo
{
    // city_zone 属性
    public const string CITY_ZONE_RURAL = "rural";
    /// <summary>
    /// Rows with this zone, or any value other than rural or urban, go into neither zone list in
    /// GetBuildingInfosOfZone.
    /// </summary>
    public const string CITY_ZONE_FIXED = "fixed";
    public const string CITY_ZONE_URBAN = "urban";

    /// <summary>
    /// Not a config column; GetData(long) writes the lookup key into it on each successful fetch.
    /// </summary>
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string ID;

    [ConfigAttribute(Name = "type")]
    public string Type;

    [ConfigAttribute(Name = "city_zone")]
    public string City_Zone;

    [ConfigAttribute(Name = "destroyed")]
    public int Destrotyed;

    [ConfigAttribute(Name = "priority")]
    public int Priority;

    /// <summary>
    /// 唯一类建筑,1级建造后不能再建造(如:王宫、行宫...)
    /// 1为有此属性,0为没有
    /// </summary>
    [ConfigAttribute(Name = "unique")]
    public int unique;
    /// <summary>
    /// unique属性访问时将其转换为bool值
    /// </summary>
    public bool Unique { get { return unique == 1; } }

    [ConfigAttribute(Name = "level")]
    public int Building_Lvl;

    [ConfigAttribute(Name = "req_id_1")]
    public string Requirement_ID_1;

    [ConfigAttribute(Name = "req_id_2")]
    public string Requirement_ID_2;

    [ConfigAttribute(Name = "req_id_3")]
    public string Requirement_ID_3;

    [ConfigAttribute(Name = "req_id_4")]
    public string Requirement_ID_4;

    [ConfigAttribute(Name = "req_id_5")]
    public string Requirement_ID_5;

    [ConfigAttribute(Name = "req_value_1")]
    public int Requirement_Value_1;


    [ConfigAttribute(Name = "req_value_2")]
    public int Requirement_Value_2;


    [ConfigAttribute(Name = "req_value_3")]
    public int Requirement_Value_3;


    [ConfigAttribute(Name = "req_value_4")]
    public int Requirement_Value_4;


    [ConfigAttribute(Name = "req_value_5")]
    public int Requirement_Value_5;

    [ConfigAttribute(Name = "food")]
    public double Food;

    [ConfigAttribute(Name = "wood")]
    public double Wood;

    [ConfigAttribute(Name = "ore")]
    public double Ore;

    [ConfigAttribute(Name = "silver")]
    public double Silver;

    [ConfigAttribute(Name = "build_time")]
    public double Build_Time;

    public int BenefitWood
    {
        get
        {
            // Runs the raw wood cost through calc_construct_wood_cost, clamps it at 0 and
            // truncates, so -3.5 becomes 0 and 120.8 becomes 120.
            return (int)UnityEngine.Mathf.Max(0, ConfigManager.inst.DB_BenefitCalc.GetFinalData((float)Wood, "calc_construct_wood_cost"));
        }
    }

    public int BenefitFood
    {
        get
        {
            return (int)UnityEngine.Mathf.Max(0, ConfigManager.inst.DB_BenefitCalc.GetFinalData((float)Food, "calc_construct_food_cost"));
        }
    }
    public int BenefitOre
    {
        get
        {
            return (int)UnityEngine.Mathf.Max(0, ConfigManager.inst.DB_BenefitCalc.GetFinalData((float)Ore, "calc_construct_ore_cost"));
        }
    }
    public int BenefitSilver
    {
        get
        {
            return (int)UnityEngine.Mathf.Max(0, ConfigManager.inst.DB_BenefitCalc.GetFinalData((float)Silver, "calc_construct_silver_cost"));
        }
    }

    [ConfigAttribute(Name = "benefit_id_1")]
    public string Benefit_ID_1;

    [ConfigAttribute(Name = "benefit_display_1")]
    public int benefit_Display_1;
    /// <summary>
    /// Only the value 1 counts as displayed; any other number reads as false.
    /// </summary>
    public bool Benefit_Display_1 { get { return benefit_Display_1 == 1; } }

    [ConfigAttribute(Name = "benefit_value_1")]
    public double Benefit_Value_1;

    [ConfigAttribute(Name = "benefit_id_2")]
    public string Benefit_ID_2;

    [ConfigAttribute(Name = "benefit_display_2")]
    public int benefit_Display_2;

    public bool Benefit_Display_2 { get { return benefit_Display_2 == 1; } }


    [ConfigAttribute(Name = "benefit_value_2")]
    public double Benefit_Value_2;

    [ConfigAttribute(Name = "benefit_id_3")]
    public string Benefit_ID_3;

    [ConfigAttribute(Name = "benefit_display_3")]
    public int benefit_Display_3;

    public bool Benefit_Display_3 { get { return benefit_Display_3 == 1; } }

    [ConfigAttribute(Name = "benefit_value_3")]
    public double Benefit_Value_3;

    [ConfigAttribute(Name = "benefit_id_4")]
    public string Benefit_ID_4;

    [ConfigAttribute(Name = "benefit_display_4")]
    public int benefit_Display_4;
    public bool Benefit_Display_4 { get { return benefit_Display_4 == 1; } }

    [ConfigAttribute(Name = "benefit_value_4")]
    public double Benefit_Value_4;

    [ConfigAttribute(Name = "rural_benefits_1")]
    public int GenerateInHour;

    [ConfigAttribute(Name = "rural_benefits_2")]
    public int Storage;

    [ConfigAttribute(Name = "collect_min")]
    public int CollectionMin;

    [ConfigAttribute(Name = "speedup_gold")]
    public int SpeedupGold;

    [ConfigAttribute(Name = "hero_xp")]
    public int Hero_XP;

    [ConfigAttribute(Name = "power")]
    public int Power;

    [ConfigAttribute(Name = "image_path")]
    public string Building_ImagePath;

    [ConfigAttribute(Name = "loc_id")]
    public string Building_LOC_ID;

    public string Building_NAME_LOC_ID
    {
        // Localization keys come from ID; an ID of X_3 gives X_3_name here and X_3_description
        // below.
        get { return ID + "_name"; }
    }

    public string Building_Description_LOC_ID
    {
        get { return ID + "_description"; }
    }

}

public class ConfigBuilding
{
    //用来存储各个区建造的建筑们
    private List<BuildingInfo> _ruralBuildings = new List<BuildingInfo>();
    /// <summary>
    /// Filled together with the rural list on the first GetBuildingInfosOfZone call; both lists
    /// hold only level-1 rows.
    /// </summary>
    private List<BuildingInfo> _urbanBuildings = new List<BuildingInfo>();

    //用于加速查询某S建筑的等级上限
    private Dictionary<string, int> _maxLevels = new Dictionary<string, int>();

    /// <summary>
    /// Guards the one-time fill of the two zone lists; Clear resets it.
    /// </summary>
    private bool _zoneBuildingReady;
    private bool _maxLevelsReady;//用于判别 缓存是否已经建立

    /// <summary>
    /// Owns the parsed rows and the string-to-internal-id mapping that GetData uses.
    /// </summary>
    private ConfigParseEx<BuildingInfo> _parse = new ConfigParseEx<BuildingInfo>();

    /// <summary>
    /// 加载数据
    /// </summary>
    public void BuildDB(object res)
    {
        _parse.Initialize(res as Hashtable);
    }

    /// <summary>
    /// 根据名字 和 等级 查找建筑物信息
    /// </summary>
    /// <param name="buildName"></param>
    /// <param name="level"></param>
    /// <returns></returns>
    public BuildingInfo GetData(string buildName, long level)
    {
        // Builds ids of the form name_level, so name X at level 3 becomes X_3.
        string id = buildName + "_" + level;
        return GetData(id);
    }

    public BuildingInfo GetData(string id)
    {
        // Converts the string id to the parser's internal id before the numeric lookup.
        int intId = _parse.s2i(id);
        return GetData(intId);
    }

    /// <summary>
    /// 根据键查找
    /// </summary>
    /// <param name="internalId">键值</param>
    /// <returns>建筑配置信息</returns>
    public BuildingInfo GetData(long internalId)
    {
        BuildingInfo data = _parse.Get(internalId);

        if (data != null)
        {
            // Writes the key used here onto the returned row every time it is fetched
            // successfully.
            data.internalId = internalId;
        }

        return data;
    }

    /// <summary>
    /// 获得某建筑类型的等级上限
    /// </summary>
    public int GetMaxLevelByType(string type)
    {
        if (!_maxLevelsReady)
        {
            // Scans every row once and keeps the highest Building_Lvl for each Type.
            List<int> intIds = _parse.InternalIds;
            for (int i = 0; i < intIds.Count; ++i)
            {
                int intId = intIds[i];
                BuildingInfo data = GetData(intId);
                int max;
                if (!_maxLevels.TryGetValue(data.Type, out max))
                {
                    // Seeds 0 for a newly seen type, so the first positive level found is stored
                    // by the check below.
                    _maxLevels[data.Type] =max= 0;
                }
                if (data.Building_Lvl > max)
                {
                    _maxLevels[data.Type] = data.Building_Lvl;
                }
            }
            _maxLevelsReady = true;
        }
        // Throws KeyNotFoundException for a type that no row has.
        return _maxLevels[type];
    }

    /// <summary>
    /// 清理数据
    /// </summary>
    public void Clear()
    {
        // Only the caches are reset; the rows parsed into _parse stay loaded.
        _ruralBuildings.Clear();
        _urbanBuildings.Clear();
        _maxLevels.Clear();

        _zoneBuildingReady = false;
        _maxLevelsReady = false;
    }

    /// <summary>
    /// 提供给行宫建造 建筑，以方便，建筑的建造
    /// </summary>
    /// <param name="cityZone"></param>
    /// <returns></returns>
    public List<BuildingInfo> GetBuildingInfosOfZone(int cityZone)
    {
        if (!_zoneBuildingReady)
        {
            // Both zone lists are filled in one pass on the first call, whichever zone was asked
            // for.
            List<int> intIds = _parse.InternalIds;
            for (int i = 0; i < intIds.Count; ++i)
            {
                BuildingInfo data = GetData(intIds[i]);
                // Only level-1 rows are listed.
                if (data.Building_Lvl != 1)
                {
                    continue;
                }

                if (data.City_Zone == BuildingInfo.CITY_ZONE_RURAL)
                {
                    _ruralBuildings.Add(data);
                }
                else if (data.City_Zone == BuildingInfo.CITY_ZONE_URBAN)
                {
                    _urbanBuildings.Add(data);
                }
            }
            _zoneBuildingReady = true;
        }
        // Any zone value other than rural or urban returns null. The lists returned are the cached
        // instances, so changes made by callers persist until Clear.
        switch (cityZone)
        {
            case (int)CityDetails.CITY_ZONE_TYPE.RURAL:
                return _ruralBuildings;
            case (int)CityDetails.CITY_ZONE_TYPE.URBAN:
                return _urbanBuildings;
            default:
                return null;
        }
    }
}
