/*
 * Loads benefit calculation rows from a parsed config hashtable and applies them to base values.
 * BuildDB reads each row's id, formula and two parameter lists, then PushData indexes the row by
 * internal id and by string id and registers it with ConfigManager. GetFinalData sums the player's
 * local benefit totals for each listed property name into param1 and param2. It can remove
 * artifact and title parts and adds dragon and kingdom-buff extras through GetOptionValue, then
 * passes both sums to the row's formula. GetUnitFinalData builds calc ids from a unit's troop
 * class and fills a shared static struct.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using DB;

public class ConfigBenefitCalc
{
    /// <summary>
    /// String ids of calc rows, for use with GetFinalData(string) and GetData(string).
    /// </summary>
    public class ConfigBenefitCalcConst
    {
        public const string CALC_RESEARCH_TIME = "calc_research_time";
        public const string CALC_HEALING_CAPACITY = "calc_healing_capacity";
        public const string CALC_TRAP_CAPACITY = "calc_trap_capacity";
        public const string CALC_CITY_DEFENSE= "calc_city_defense";
        public const string CALC_CHURCH_CAPACITY = "calc_church_capacity_rate";
        public const string CALC_TRADING_SEND_WEIGHT = "calc_trading_assistance_send_weight";
    }
    public struct CalcID
    {
        public const string RESEARCH_TIME = "";
        public const string MARCH_TIME = "";
    }
    /// <summary>
    /// Bit flags. The five low values pick dragon benefit sources, which GetOptionValue checks one
    /// bit at a time. The 64 and 128 bits make GetFinalData subtract artifact and title parts.
    /// assemble equals excludeArtifact (64), and assembleDragonEquip is 64 | 16 = 80.
    /// </summary>
    public enum CalcOption
    {
        none = 0,
        dragonAttack = 1,
        dragonDefense = 2,
        dragonGather = 4,
        dragonAttackMonster = 8,
        dragonAll = 16,
        excludeArtifact = 64,
        excludeTitle = 128,
        assemble = excludeArtifact,
        assembleDragonEquip = assemble | dragonAll,
    }
    /// <summary>
    /// Number of low bits (1, 2, 4, 8, 16) scanned by the loop in GetOptionValue; a flag at bit 32
    /// or higher is not reached by that loop.
    /// </summary>
    private const int CALC_OPTION_COUNT = 5;

    /// <summary>
    /// Bit flags choosing which UnitFinalStruct fields GetUnitFinalData recalculates. Speed, Loads
    /// and gatherCapacity are aliases of existing bits, and Marching combines speed and load
    /// (0x00C0).
    /// </summary>
    public enum UnitCalcType
    {
        upkeep       = 0x0001,
        trainingTime = 0x0002,
        healingTime  = 0x0004,
        health       = 0x0008,
        attack       = 0x0010,
        defense      = 0x0020,
        load         = 0x0040,
        speed        = 0x0080,
        count        = 0x0100,
        powerForText = 0x0200,
        Speed = speed,
        Loads = load,
        gatherCapacity = load,
        Marching = speed | load,
    }

    /// <summary>
    /// 0xFFFF &gt;&gt; 8 is 0x00FF, which covers the eight bits from upkeep through speed but not
    /// count or powerForText.
    /// </summary>
    public const UnitCalcType ALL_CALC = (UnitCalcType)(0xFFFF >> 8);


    /// <summary>
    /// Troop_Class_ID is cut from this index on, so its first six characters are dropped before
    /// calc ids are built.
    /// </summary>
    private const int TROOP_CLASS_HEAD_INDEX = 6;
    /// <summary>
    /// Unit calc ids take the form calc_&lt;class&gt;_&lt;tail&gt;; a class part X with tail attack
    /// gives calc_X_attack.
    /// </summary>
    private const string UNIT_HEAD_CALC = "calc";
    private const string UNIT_TAIL_UPKEEP = "upkeep";
    private const string UNIT_TAIL_TRAINING_TIME = "training_time";
    private const string UNIT_TAIL_HEALING_TIME = "healing_time";
    private const string UNIT_TAIL_HEALTH  = "health";
    private const string UNIT_TAIL_ATTACK  = "attack";
    private const string UNIT_TAIL_DEFENSE = "defense";
    private const string UNIT_TAIL_LOAD    = "load";
    private const string UNIT_TAIL_SPEED   = "speed";
    
    /// <summary>
    /// Rows keyed by numeric internal id; dicByUniqueId maps each string id to one of these keys.
    /// </summary>
    public Dictionary<long, BenefitCalcInfo> datas;
    private Dictionary<string, long> dicByUniqueId;

    public struct UnitFinalStruct
    {
        public float upkeep;
        public int trainingTime;
        public int healingTime;
        public int health;
        public int attack;
        public int defense;
        public float load;
        public float speed;
    }
    /// <summary>
    /// Shared buffer returned by GetUnitFinalData. Fields not selected by calcType keep their
    /// values from earlier calls, and a missing unit returns whatever the buffer last held.
    /// </summary>
    private static UnitFinalStruct _unitFinalStruct;

    public ConfigBenefitCalc()
    {
        datas = new Dictionary<long, BenefitCalcInfo>();
        dicByUniqueId = new Dictionary<string, long>();
    }

    /// <summary>
    /// Expects a Hashtable whose headers entry is a list of column names and whose other entries
    /// map an internal id key to a row ArrayList. If either is missing, it logs and returns without
    /// loading anything.
    /// </summary>
    public void BuildDB(object res)
    {
        Hashtable tables = res as Hashtable;
        if (tables == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", this.GetType());
            return;
        }

        ArrayList headers = tables["headers"] as ArrayList;

        if (headers == null)
        {
            D.error("The Config({0}) load error ; headers is not a hashtable or not exsit", this.GetType());
            return;
        }

        // Column positions are resolved once from headers, so each row is then read by index.
        int idIndex = ConfigManager.GetIndex(headers, "id");
        int formulaIndex = ConfigManager.GetIndex(headers, "formula");
        int param1Index = ConfigManager.GetIndex(headers, "Para1s");
        int param2Index = ConfigManager.GetIndex(headers, "Para2s");

        // Removes headers from the caller's table so the loop below sees only data rows.
        tables.Remove("headers");

        foreach (object key in tables.Keys)
        {
            BenefitCalcInfo benefitInfo = new BenefitCalcInfo();
            // Keys that don't parse as long, and values that are not row lists, are skipped
            // without a log.
            if (!long.TryParse(key.ToString(), out benefitInfo.internalId))
                continue;

            if (!(tables[key] is ArrayList))
                continue;

            ArrayList arrayList = tables[key] as ArrayList;
            benefitInfo.ID = ConfigManager.GetString(arrayList, idIndex);
            benefitInfo.formula = ConfigManager.GetInt(arrayList, formulaIndex);

            // Parameter cells are hashtables whose keys are benefit property names; their values
            // are ignored. An empty or non-table cell leaves the array null, and order does not
            // matter because the names are only summed.
            Hashtable paramTable = arrayList[param1Index] as Hashtable;
            if (paramTable != null && paramTable.Count > 0)
            {
                benefitInfo.param1 = new string[paramTable.Count];
                int i = 0;
                foreach (object str in paramTable.Keys)
                {
                    benefitInfo.param1[i] = str.ToString();
                    ++i;
                }
            }
            else
            {
                benefitInfo.param1 = null;
            }

            paramTable = arrayList[param2Index] as Hashtable;
            if (paramTable != null && paramTable.Count > 0)
            {
                benefitInfo.param2 = new string[paramTable.Count];
                int i = 0;
                foreach (object str in paramTable.Keys)
                {
                    benefitInfo.param2[i] = str.ToString();
                    ++i;
                }
            }
            else
            {
                benefitInfo.param2 = null;
            }

            PushData(benefitInfo.internalId, benefitInfo.ID, benefitInfo);
        }
    }

    /// <summary>
    /// 获取数据集合
    /// </summary>
    public Dictionary<long, BenefitCalcInfo>.ValueCollection Values
    {
        get { return datas.Values; }
    }

    /// <summary>
    /// Keeps the first row for a given internal id and drops later duplicates. A repeated string id
    /// under a new internal id is stored in datas, but the string lookup still points at the first
    /// row.
    /// </summary>
    private void PushData(long internalId, string uniqueId, BenefitCalcInfo data)
    {
        if (!datas.ContainsKey(internalId))
        {
            datas.Add(internalId, data);
            if (!dicByUniqueId.ContainsKey(uniqueId))
            {
                dicByUniqueId.Add(uniqueId, internalId);
            }
            // The row is registered in ConfigManager's shared store only on first insert.
            ConfigManager.inst.AddData(internalId, data);
        }
    }
    /// <summary>
    /// 清除数据
    /// </summary>
    public void Clear()
    {
        // Empties both indexes here; rows that PushData added to ConfigManager are not touched.
        if (datas != null)
            datas.Clear();
        if (dicByUniqueId != null)
            dicByUniqueId.Clear();
    }

    /// <summary>
    /// 根据ID查找BenefitCalcInfo
    /// </summary>
    /// <param name="internalId"></param>
    /// <returns></returns>
    public BenefitCalcInfo GetData(long internalId)
    {
        if (datas.ContainsKey(internalId))
        {
            return datas[internalId];
        }
        return null;
    }

    public BenefitCalcInfo GetData(string uniqueId)
    {
        // Resolves the string id to an internal id first and returns null for unknown ids; a null
        // id throws from the dictionary lookup.
        if (!dicByUniqueId.ContainsKey(uniqueId))
        {
            return null;
        }
        return datas[dicByUniqueId[uniqueId]];
    }

    public int GetFinalData(int baseValue, string BenefitCalcID)
    {
        // Truncates the float result toward zero, so 9.7 becomes 9.
        return (int)GetFinalData((float)baseValue, BenefitCalcID);
    }

    public float GetFinalData(float baseValue, string BenefitCalcID)
    {
        return GetFinalData(baseValue, BenefitCalcID, CalcOption.none);
    }
    public float GetFinalData(float baseValue, int BenefitCalcInternalID)
    {
        // Unlike the string overloads, an unknown internal id throws KeyNotFoundException from the
        // indexer instead of returning baseValue.
        return GetFinalData(baseValue, datas[BenefitCalcInternalID].ID, CalcOption.none);
    }

    public float GetFinalData(float baseValue, string BenefitCalcID, CalcOption option)
    {
        // Returns baseValue unchanged when the calc id is unknown or when its formula is not 1, 2
        // or 4.
        BenefitCalcInfo benefitCalcInfo = GetData(BenefitCalcID);
        if (benefitCalcInfo == null)
        {
            return baseValue;
        }
        float param1 = 0;
        float param2 = 0;
        

        int _int_option = (int)option;
        int exclude_artifact = (int)CalcOption.excludeArtifact;
        int exclude_title = (int)CalcOption.excludeTitle;
        // Only the artifact and title bits are read here; the dragon bits are handled inside
        // GetOptionValue.
        bool exclude_artifact_flag = (exclude_artifact & _int_option) > 0;
        bool exclude_title_flag = (exclude_title & _int_option) > 0;

        if (benefitCalcInfo.param1 != null)
        {
            for (int i = 0; i < benefitCalcInfo.param1.Length; ++i)
            {
                if (!string.IsNullOrEmpty(benefitCalcInfo.param1[i]))
                {
                    // Each named benefit adds its total, minus any excluded sources, plus extras
                    // from GetOptionValue. GetOptionValue runs even with option none, because
                    // kingdom buffs are added in every case.
                    var benefitInfo = DBManager.inst.DB_Local_Benefit.Get(benefitCalcInfo.param1[i]);
                    param1 += benefitInfo.total;
                    if (exclude_artifact_flag)
                        param1 -= benefitInfo.artifact.value;
                    if (exclude_title_flag)
                        param1 -= benefitInfo.title.value;
                    // The name is mapped to its property internal id because dragon and kingdom
                    // buff data are keyed by numeric benefit id.
                    PropertyDefinition def = ConfigManager.inst.DB_Properties[benefitCalcInfo.param1[i]];
                    param1 += GetOptionValue(def.InternalID, option);
                }
            }
        }


        if (benefitCalcInfo.param2 != null)
        {
            // param2 is built exactly like param1, but from the second list.
            for (int i = 0; i < benefitCalcInfo.param2.Length; ++i)
            {
                if (!string.IsNullOrEmpty(benefitCalcInfo.param2[i]))
                {
                    var benefitInfo = DBManager.inst.DB_Local_Benefit.Get(benefitCalcInfo.param2[i]);
                    param2 += benefitInfo.total;
                    if (exclude_artifact_flag)
                        param2 -= benefitInfo.artifact.value;
                    if (exclude_title_flag)
                        param2 -= benefitInfo.title.value;
                    PropertyDefinition def = ConfigManager.inst.DB_Properties[benefitCalcInfo.param2[i]];
                    param2 += GetOptionValue(def.InternalID, option);
                }
            }
        }
        // The formulas are defined in BenefitCalcInfo and receive param1 and param2 as raw sums.
        switch(benefitCalcInfo.formula)
        {
            case BenefitCalcInfo.Formula.FORMULA_1:
                return BenefitCalcInfo.BenefitFormula1(baseValue, param1, param2);
            case BenefitCalcInfo.Formula.FORMULA_2:
                return BenefitCalcInfo.BenefitFormula2(baseValue, param1, param2);
            case BenefitCalcInfo.Formula.FORMULA_4:
                return BenefitCalcInfo.BenefitFormula4(baseValue, param1, param2);
            default:
                return baseValue;
        }
    }

    /// <summary>
    /// Adds up extra value for one property id. It adds the dragon knight's value once if any
    /// dragon flag is set, adds active kingdom buffs always, and adds per-flag dragon benefit
    /// tables when option is not none.
    /// </summary>
    private float GetOptionValue(long benefitID, CalcOption config)
    {
        float value = 0;

        if (config != CalcOption.none)
        {
            var options = (int)config;
            if ((options & (int)CalcOption.dragonAll) > 0 ||
                (options & (int)CalcOption.dragonAttack) > 0 ||
                (options & (int)CalcOption.dragonDefense) > 0 ||
                (options & (int)CalcOption.dragonAttackMonster) > 0 ||
                (options & (int)CalcOption.dragonGather) > 0)
            {
                // Any dragon flag adds the dragon knight's value for this property once, on top of
                // the per-flag dragon tables below.
                var dk = DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
                if (dk != null)
                {
                    PropertyDefinition propertyDefinition = ConfigManager.inst.DB_Properties[benefitID];
                    value += dk.GetBenefitValue(propertyDefinition.ID);
                }
            }
        }


        // Kingdom buffs count for every option, including none.
        List<KingdomBuffPayload.KingdomBuffData> kingdomBuff = KingdomBuffPayload.Instance.KingdomBuffDataList;
        if (kingdomBuff != null)
        {
            for (int i = 0; i < kingdomBuff.Count;++i)
            {
                var data = kingdomBuff[i];
                var buffData =ConfigManager.inst.DB_KingdomBuff.Get(data.buffId);
                bool use = true;
                // The buff tied to the after_war_training king skill is skipped once the player's
                // KingdomTrainLeft is 0 or less. It still applies when there is no user param row.
                var kingSkill = ConfigManager.inst.DB_KingSkill.GetByType("after_war_training");
                if (kingSkill != null)
                {
                    if (kingSkill.KingdomBuffId == data.buffId)
                    {
                        var userParam = DBManager.inst.DB_UserBenefitParam.Get(PlayerData.inst.uid);
                        if(userParam != null)
                        {
                            if(userParam.KingdomTrainLeft<=0)
                            {
                                use = false;
                            }
                        }
                    }
                }

                // Only buffs whose configured benefitId matches this property add their value.
                if (use && buffData != null && buffData.benefitId == benefitID)
                {
                    value += data.benefitValue;
                }
            }
        }

        // With no option, only the kingdom buff sum is returned.
        if (config == CalcOption.none)
        {
            return value;
        }
        DragonData.DragonBenfitsInfo info = null;
        if (PlayerData.inst != null && PlayerData.inst.dragonData != null && PlayerData.inst.dragonData.benefits != null)
        {
            info = PlayerData.inst.dragonData.benefits;
        }

        // Checks bits 1, 2, 4, 8 and 16. For assembleDragonEquip (80) only bit 16 is set here, so
        // only dragonAll adds; bit 64 lies outside the loop.
        for (int i = 0; i < CALC_OPTION_COUNT; ++i)
        {
            if (((int)config & (1 << i)) > 0)
            {
                switch (1 << i)
                {
                    case (int)CalcOption.dragonAttack:
                        Dictionary<long, float> dict;
                        // dragonAttack reads the attack table, while the flags below read the
                        // defend, attack_monster and gather tables.
                        if (info != null && info.datas.TryGetValue(UNIT_TAIL_ATTACK, out dict) && dict != null && dict.ContainsKey(benefitID))
                        {
                            value += dict[benefitID];
                        }
                        break;

                    case (int)CalcOption.dragonDefense:
                        Dictionary<long, float> dict2;
                        if (info != null && info.datas.TryGetValue("defend", out dict2) && dict2 != null && dict2.ContainsKey(benefitID))
                        {
                            value += dict2[benefitID];
                        }
                        break;

                    case (int)CalcOption.dragonAttackMonster:
                        Dictionary<long, float> dict3;
                        if (info != null && info.datas.TryGetValue("attack_monster", out dict3) && dict3 != null && dict3.ContainsKey(benefitID))
                        {
                            value += dict3[benefitID];
                        }
                        break;

                    case (int)CalcOption.dragonGather:
                        Dictionary<long, float> dict4;
                        if (info != null && info.datas.TryGetValue("gather", out dict4) && dict4 != null && dict4.ContainsKey(benefitID))
                        {
                            value += dict4[benefitID];
                        }
                        break;

                    case (int)CalcOption.dragonAll:
                        if (info != null)
                        {
                            // dragonAll asks the benefits object for a combined value instead of
                            // one table. If another dragon flag is also set, that flag's table
                            // adds on top.
                            value += PlayerData.inst.dragonData.benefits.GetBenefit(benefitID);
                        }
                        break;
                }
            }
        }

        return value;
    }

    public float GetBenefitPercentage(string BenefitCalcID)
    {
        // Sums only the first parameter list's local benefit totals, with no formula, options or
        // kingdom buffs; an unknown id gives 0.
        BenefitCalcInfo benefitCalcInfo = GetData(BenefitCalcID);
        if (benefitCalcInfo == null)
        {
            return 0f;
        }
        float param1 = 0f;
        if (benefitCalcInfo.param1 != null)
        {
            for (int i = 0; i < benefitCalcInfo.param1.Length; i++)
            {
                if (!string.IsNullOrEmpty(benefitCalcInfo.param1[i]))
                {
                    param1 += (float)DBManager.inst.DB_Local_Benefit.Get(benefitCalcInfo.param1[i]).total;
                }
            }
        }
        return param1;
    }

    public float GetBenefitValue(string BenefitCalcID)
    {
        // Works like GetBenefitPercentage but over the second parameter list.
        BenefitCalcInfo benefitCalcInfo = GetData(BenefitCalcID);
        if (benefitCalcInfo == null)
        {
            return 0;
        }
        float param2 = 0;
        if (benefitCalcInfo.param2 != null)
        {
            for (int i = 0; i < benefitCalcInfo.param2.Length; ++i)
            {
                if (!string.IsNullOrEmpty(benefitCalcInfo.param2[i]))
                {
                    param2 += DBManager.inst.DB_Local_Benefit.Get(benefitCalcInfo.param2[i]).total;
                }
            }
        }
        return param2;
    }

    public UnitFinalStruct GetUnitFinalData(string unitId, UnitCalcType calcType = ALL_CALC, CalcOption option = CalcOption.none)
    {
        // Each selected stat goes through GetFinalData with calc id calc_<class>_<tail>. The
        // defaults recalculate all eight stats with no options.
        Unit_StatisticsInfo unitStatistics = ConfigManager.inst.DB_Unit_Statistics.GetData(unitId);
        if (unitStatistics == null)
        {
            D.error("Can't find the {0}'s info", unitId);
            return _unitFinalStruct;
        }
        // Substring throws if Troop_Class_ID has fewer than six characters.
        string classType = unitStatistics.Troop_Class_ID.Substring(TROOP_CLASS_HEAD_INDEX);

        if ((calcType & UnitCalcType.upkeep) > 0)
        {
            _unitFinalStruct.upkeep = GetFinalData(unitStatistics.Upkeep, string.Format("{0}_{1}_{2}", UNIT_HEAD_CALC, classType, UNIT_TAIL_UPKEEP), option);
        }
        if ((calcType & UnitCalcType.trainingTime) > 0)
        {
            // Integer stats are truncated from the float result, while upkeep, load and speed stay
            // float.
            _unitFinalStruct.trainingTime = (int)GetFinalData(unitStatistics.Training_Time, string.Format("{0}_{1}_{2}", UNIT_HEAD_CALC, classType, UNIT_TAIL_TRAINING_TIME), option);
        }
        if ((calcType & UnitCalcType.healingTime) > 0)
        {
            _unitFinalStruct.healingTime = (int)GetFinalData(unitStatistics.Heal_Time, string.Format("{0}_{1}_{2}", UNIT_HEAD_CALC, classType, UNIT_TAIL_HEALING_TIME), option);
        }
        if ((calcType & UnitCalcType.health) > 0)
        {
            _unitFinalStruct.health = (int)GetFinalData(unitStatistics.Health, string.Format("{0}_{1}_{2}", UNIT_HEAD_CALC, classType, UNIT_TAIL_HEALTH), option);
        }
        if ((calcType & UnitCalcType.attack) > 0)
        {
            _unitFinalStruct.attack = (int)GetFinalData(unitStatistics.Attack, string.Format("{0}_{1}_{2}", UNIT_HEAD_CALC, classType, UNIT_TAIL_ATTACK), option);
        }
        if ((calcType & UnitCalcType.defense) > 0)
        {
            _unitFinalStruct.defense = (int)GetFinalData(unitStatistics.Defense, string.Format("{0}_{1}_{2}", UNIT_HEAD_CALC, classType, UNIT_TAIL_DEFENSE), option);
        }
        if ((calcType & UnitCalcType.load) > 0)
        {
            // The load calc is fed the unit's GatherCapacity.
            _unitFinalStruct.load =GetFinalData(unitStatistics.GatherCapacity, string.Format("{0}_{1}_{2}", UNIT_HEAD_CALC, classType, UNIT_TAIL_LOAD), option);
        }
        if ((calcType & UnitCalcType.speed) > 0)
        {
            _unitFinalStruct.speed = GetFinalData(unitStatistics.Speed, string.Format("{0}_{1}_{2}", UNIT_HEAD_CALC, classType, UNIT_TAIL_SPEED), option);
        }
        
        // Returns a copy of the shared struct, so the caller can't change the buffer, but
        // unselected fields still show earlier calls.
        return _unitFinalStruct;
    }
}
