/*
 * Loads alliance research rows and tier rows from parsed hashtables, then builds indexes over the
 * research rows: by id, by internal id, by research type and level, by tier, and the lowest and
 * highest level row per type. BuildDB creates every type, tier and level index, so those lookups
 * need it to have run first. GetTierRequireLevel also needs BuildTierDB and the alliance level
 * table held by ConfigManager. GetProgressInTotal turns accumulated experience into a 0..1
 * fraction, using the per-row thresholds that BuildDB prepares. Clear empties and drops only the
 * two id-keyed research dictionaries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class ConfigAllianceTech
{
    /// <summary>
    /// Research rows keyed by their string "ID" column; the next field holds the same rows keyed by
    /// internal id.
    /// </summary>
    private Dictionary<string, AllianceTechInfo> allianceTechInfoDicByID;
    private Dictionary<long, AllianceTechInfo> allianceTechInfoDicByInternalId;

    private Dictionary<string, Dictionary<int, AllianceTechInfo>> type2AllianceTechInfo; //保存由type+level索引的AllianceTechInfo
    /// <summary>
    /// Holds one row per research type in each tier, whichever row of that type the BuildDB loop
    /// meets first, and is sorted by Index at the end of BuildDB.
    /// </summary>
    private Dictionary<int, List<AllianceTechInfo>> tier2type;//保存由tier索引的所有type
    /// <summary>
    /// Filled from whichever row of the type the BuildDB loop meets first.
    /// </summary>
    private Dictionary<string, int> typeIndex;//保存type的第一个index（同一type的index是分组的）

    private Dictionary<string, AllianceTechInfo> typeMinLevelInfo;//保存同一type最小等级的AllianceTechInfo
    private Dictionary<string, AllianceTechInfo> typeMaxLevelInfo;//保存同一type最大等级的AllianceTechInfo

    /// <summary>
    /// Highest TierIndex seen by BuildDB; it starts at 0, so it stays 0 on empty input.
    /// </summary>
    public int maxTier { get; private set; }

    private Dictionary<string, AllianceTechTier> allianceTechTierDicByID;
    private Dictionary<long, AllianceTechTier> allianceTechTierDicByInternalId;

    /// <summary>
    /// Research rows go through parse, which gets the "ParseBenfits" handler in BuildDB; tier rows
    /// use the separate parse1.
    /// </summary>
    ConfigParse parse = new ConfigParse();
    ConfigParse parse1 = new ConfigParse();

    /// <summary>
    /// Fills the tier dictionaries keyed by "ID" and by internal id; GetAllianceTechTier and
    /// GetTierRequireLevel read them.
    /// </summary>
    public void BuildTierDB(object res)
    {
        parse1.Parse<AllianceTechTier, string>(res as System.Collections.Hashtable, "ID",
            out allianceTechTierDicByID, out allianceTechTierDicByInternalId);
    }

    /// <summary>
    /// Needs BuildTierDB to have run; an unknown id gives null.
    /// </summary>
    public AllianceTechTier GetAllianceTechTier(long id)
    {
        if (allianceTechTierDicByInternalId.ContainsKey(id))
        {
            return allianceTechTierDicByInternalId[id];
        }
        return null;
    }

    /// <summary>
    /// Converts a hashtable into int keys and float values; a non-Hashtable input gives an empty
    /// dictionary, and an entry whose key is not an int or whose value is not a float is skipped.
    /// Example: {"3":"0.25","x":"1"} gives {3: 0.25f}. Two keys that parse to the same int make Add
    /// throw.
    /// </summary>
    public object ParseDict(object rs)
    {
        Hashtable ht = rs as Hashtable;
        Dictionary<int, float> dic = new Dictionary<int, float>();
        if (ht == null)
        {
            return dic;
        }
        IEnumerator ie = ht.Keys.GetEnumerator();
        while (ie.MoveNext())
        {
            var key = ie.Current.ToString();
            int k = -1;
            bool success = Int32.TryParse(key, out k);
            if (success)
            {
                // The key variable is reused to hold the value's string form.
                key = ht[ie.Current].ToString();
                float v = -1;
                success = float.TryParse(key, out v);
                if (success)
                {
                    dic.Add(k, v);
                }
            }
        }
        return dic;
    }
    public void BuildDB(object res)
    {
        // Registered under "ParseBenfits" before Parse runs, so the parser can call ParseDict
        // while it reads rows.
        parse.AddParseFunc("ParseBenfits", ParseDict);
        parse.Parse<AllianceTechInfo, string>(res as System.Collections.Hashtable, "ID", out allianceTechInfoDicByID, out allianceTechInfoDicByInternalId);
        // All derived indexes are rebuilt from scratch, so calling BuildDB again replaces them
        // rather than merging.
        type2AllianceTechInfo = new Dictionary<string, Dictionary<int, AllianceTechInfo>>();
        tier2type = new Dictionary<int, List<AllianceTechInfo>>();
        typeIndex = new Dictionary<string, int>();
        typeMinLevelInfo = new Dictionary<string, AllianceTechInfo>();
        typeMaxLevelInfo = new Dictionary<string, AllianceTechInfo>();
        maxTier = 0;

        var itr = allianceTechInfoDicByInternalId.GetEnumerator();
        while (itr.MoveNext())
        {
            AllianceTechInfo allianceTechInfo = itr.Current.Value;
            // exps[0] is the zero baseline and slots 1..5 copy Exp1..Exp5; GetProgressInTotal
            // interpolates between neighbouring slots.
            allianceTechInfo.exps[0] = 0;
            allianceTechInfo.exps[1] = allianceTechInfo.Exp1;
            allianceTechInfo.exps[2] = allianceTechInfo.Exp2;
            allianceTechInfo.exps[3] = allianceTechInfo.Exp3;
            allianceTechInfo.exps[4] = allianceTechInfo.Exp4;
            allianceTechInfo.exps[5] = allianceTechInfo.Exp5;
            // Finds the first positive slot equal to the last slot. Example: exps
            // [0,100,300,600,600,600] gives TotalExp 600 and maxExpIndex 3. If a negative slot
            // comes first, TotalExp becomes -1 and maxExpIndex 5. If every slot is 0, both fields
            // stay unchanged.
            for (int j = 0; j < allianceTechInfo.exps.Length; j++)
            {
                if (allianceTechInfo.exps[j] > 0 && allianceTechInfo.exps[j] == allianceTechInfo.exps[5])
                {
                    allianceTechInfo.TotalExp = allianceTechInfo.exps[j];
                    allianceTechInfo.maxExpIndex = j;
                    break;
                }
                else if (allianceTechInfo.exps[j] < 0)
                {
                    allianceTechInfo.TotalExp = -1;
                    allianceTechInfo.maxExpIndex = allianceTechInfo.exps.Length - 1;
                    break;
                }
            }

            Dictionary<int, AllianceTechInfo> dic = null;
            if (type2AllianceTechInfo.ContainsKey(allianceTechInfo.ResearchType))
            {
                dic = type2AllianceTechInfo[allianceTechInfo.ResearchType];
            }
            else
            {
                dic = new Dictionary<int, AllianceTechInfo>();
                type2AllianceTechInfo.Add(allianceTechInfo.ResearchType, dic);
            }
            // Each (type, level) pair must be unique; a repeated level makes Add throw.
            dic.Add(allianceTechInfo.Level, allianceTechInfo);

            if (allianceTechInfo.TierIndex > maxTier)
            {
                maxTier = allianceTechInfo.TierIndex;
            }
            if (!tier2type.ContainsKey(allianceTechInfo.TierIndex))
            {
                tier2type.Add(allianceTechInfo.TierIndex, new List<AllianceTechInfo>());
            }
            // A linear scan over the tier's list, so only the first row of each type is added to
            // that tier.
            bool t = false;
            for (int i = 0; i < tier2type[allianceTechInfo.TierIndex].Count; i++)
            {
                if (tier2type[allianceTechInfo.TierIndex][i].ResearchType == allianceTechInfo.ResearchType)
                {
                    t = true;
                    break;
                }
            }
            if (!t)
            {
                tier2type[allianceTechInfo.TierIndex].Add(allianceTechInfo);
            }

            if (!typeIndex.ContainsKey(allianceTechInfo.ResearchType))
            {
                typeIndex.Add(allianceTechInfo.ResearchType, allianceTechInfo.Index);
            }

            // Keeps the row with the smallest Level per type; the block below keeps the largest.
            if (!typeMinLevelInfo.ContainsKey(allianceTechInfo.ResearchType))
            {
                typeMinLevelInfo.Add(allianceTechInfo.ResearchType, allianceTechInfo);
            }
            else
            {
                if (allianceTechInfo.Level < typeMinLevelInfo[allianceTechInfo.ResearchType].Level)
                {
                    typeMinLevelInfo[allianceTechInfo.ResearchType] = allianceTechInfo;
                }
            }
            if (!typeMaxLevelInfo.ContainsKey(allianceTechInfo.ResearchType))
            {
                typeMaxLevelInfo.Add(allianceTechInfo.ResearchType, allianceTechInfo);
            }
            else
            {
                if (allianceTechInfo.Level > typeMaxLevelInfo[allianceTechInfo.ResearchType].Level)
                {
                    typeMaxLevelInfo[allianceTechInfo.ResearchType] = allianceTechInfo;
                }
            }
        }

        // After this sort, GetTechTypeByTier returns rows in ascending Index order, and
        // GetTierRequireLevel reads element 0, the lowest Index.
        var tierItr = tier2type.Values.GetEnumerator();
        while(tierItr.MoveNext())
        {
            tierItr.Current.Sort((a, b) =>
            {
                return a.Index.CompareTo(b.Index);
            });
        }
    }
    
    /// <summary>
    /// 通过科技ID（internalId） 获取下一等级的科技
    /// </summary>
    public AllianceTechInfo GetNextAllianceTechInfo(long currentId)
    {
        // Looks for Level+1 in the same type; a gap in levels gives null even when higher levels
        // exist.
        AllianceTechInfo item = GetItem(currentId);
        if(item!= null && type2AllianceTechInfo.ContainsKey(item.ResearchType))
        {
            Dictionary<int, AllianceTechInfo> dic = type2AllianceTechInfo[item.ResearchType];
            if (dic.ContainsKey(item.Level + 1))
            {
                return dic[item.Level + 1];
            }
        }
        return null;
    }

    /// <summary>
    /// 是否是联盟科技的最高等级
    /// </summary>
    public bool IsMaxLevel(long currentId)
    {
        // Also true for an unknown id, because GetNextAllianceTechInfo returns null when GetItem
        // finds nothing.
        return GetNextAllianceTechInfo(currentId) == null;
    }

    /// <summary>
    /// The type, tier and min/max indexes are kept; GetItem(long) checks for null and returns null
    /// after Clear.
    /// </summary>
    public void Clear()
    {
        if (allianceTechInfoDicByID != null)
        {
            allianceTechInfoDicByID.Clear();
            allianceTechInfoDicByID = null;
        }

        if (allianceTechInfoDicByInternalId != null)
        {
            allianceTechInfoDicByInternalId.Clear();
            allianceTechInfoDicByInternalId = null;
        }
    }

    /// <summary>
    /// The int is widened to the long key type.
    /// </summary>
    public bool Contains(int internalId)
    {
        return allianceTechInfoDicByInternalId.ContainsKey(internalId);
    }

    public bool Contains(string id)
    {
        return allianceTechInfoDicByID.ContainsKey(id);
    }

    public AllianceTechInfo GetItem(long internalId)
    {
        if (allianceTechInfoDicByInternalId != null)
            if (allianceTechInfoDicByInternalId.ContainsKey(internalId))
            {
                return allianceTechInfoDicByInternalId[internalId];
            }
        return null;
    }

    public AllianceTechInfo GetItem(string id)
    {
        if (allianceTechInfoDicByID.ContainsKey(id))
        {
            return allianceTechInfoDicByID[id];
        }
        return null;
    }

    /// <summary>
    /// Each stage from exps[i-1] to exps[i] is worth 1/maxExpIndex, and the value is interpolated
    /// inside the current stage. Example: exps [0,100,300,600] with maxExpIndex 3 and curValue 200
    /// gives 1/3 + (1/3)*(100/200) = 0.5.
    /// </summary>
    public float GetProgressInTotal(long researchId, long curValue)
    {
        AllianceTechInfo researchData = GetItem(researchId);
        if (researchData == null) return 0.0f;
        // Returns 1 when curValue is at or above TotalExp, which includes every curValue of -1 or
        // more when TotalExp is -1.
        if (researchData.TotalExp <= curValue) return 1.0f;

        for (int i = 1; i <= researchData.maxExpIndex; i++)
        {
            if (researchData.exps[i] > curValue)
            {
                float progress = (1.0f / researchData.maxExpIndex) * (i - 1);
                progress += ((1.0f / researchData.maxExpIndex) * (curValue - researchData.exps[i - 1])) / (researchData.exps[i] - researchData.exps[i - 1]);
                return progress;
            }
        }
        // Reached when no threshold in 1..maxExpIndex is above curValue, yet TotalExp is not at or
        // below it.
        return 0.0f;
    }

    /// <summary>
    /// 获取科技要求级别（根据联盟等级来获取）
    /// </summary>
    /// <param name="tier">科技的Tier等级</param>
    /// <returns>科技Tier要求条件</returns>
    public int GetTierRequireLevel(int tier)
    {
        // The tier's first row (lowest Index) gives a TierId. That id finds a tier row, and the
        // tier row's ReqAllianceLevel finds the alliance level row whose Alliance_Level is
        // returned.
        if (tier2type.ContainsKey(tier) && tier2type[tier] != null && tier2type[tier].Count > 0)
        {
            int techTierID = tier2type[tier][0].TierId;
            int allianceLevel = -1;
            if (allianceTechTierDicByInternalId.ContainsKey(techTierID))
            {
                if (ConfigManager.inst.DB_Alliance_Level != null 
                    && ConfigManager.inst.DB_Alliance_Level.GetData(allianceTechTierDicByInternalId[techTierID].ReqAllianceLevel) != null)
                {
                    allianceLevel = ConfigManager.inst.DB_Alliance_Level.
                        GetData(allianceTechTierDicByInternalId[techTierID].ReqAllianceLevel).Alliance_Level;
                    return allianceLevel;
                }
            }
        }
        // 10000 is returned when the tier, the tier row or the level row is missing, or when the
        // level table is not loaded.
        return 10000;
    }

    /// <summary>
    /// 根据科技Tier区间获取该区间的科技类型
    /// </summary>
    /// <param name="tier">科技Tier区间</param>
    /// <returns>科技类型List</returns>
    public List<AllianceTechInfo> GetTechTypeByTier(int tier)
    {
        if (tier2type.ContainsKey(tier))
        {
            // Returns the indexed list itself, so changes made by a caller change the index.
            return tier2type[tier];
        }
        return null;
    }

    /// <summary>
    /// 获取同一科技类型最低等级的科技
    /// </summary>
    /// <param name="type">科技类型</param>
    /// <returns>最低等级的科技</returns>
    public AllianceTechInfo GetMinTechInfoByType(string type)
    {
        if (typeMinLevelInfo.ContainsKey(type))
        {
            return typeMinLevelInfo[type];
        }
        return null;
    }

    /// <summary>
    /// 获取同一科技类型最高等级的科技
    /// </summary>
    /// <param name="type">科技类型</param>
    /// <returns>最高等级的科技</returns>
    public AllianceTechInfo GetMaxTechInfoByType(string type)
    {
        if (typeMaxLevelInfo.ContainsKey(type))
        {
            return typeMaxLevelInfo[type];
        }
        return null;
    }

    /// <summary>
    /// 获取指定类型指定等级的科技
    /// </summary>
    /// <param name="type">科技类型</param>
    /// <param name="level">科技类型等级</param>
    /// <returns>指定类型指定等级的科技</returns>
    public AllianceTechInfo GetTechInfoByTypeAndLevel(string type, int level)
    {
        // Null when either the type or the level is unknown.
        if (type2AllianceTechInfo.ContainsKey(type))
        {
            Dictionary<int, AllianceTechInfo> dic = type2AllianceTechInfo[type];
            if (dic != null)
            {
                if (dic.ContainsKey(level))
                {
                    return dic[level];
                }
            }
        }
        return null;
    }
}
