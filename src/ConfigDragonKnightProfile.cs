/*
 * Loads the knight's profile entries and turns each into a display string for its stat. BuildDB
 * parses the rows and groups them by category, so a screen can fetch one category's list at a
 * time. Each entry's DisplayContent takes one of two paths. When calcId is positive, it runs a
 * single base value through the benefit calculator; otherwise it sums up to four local benefit
 * totals. It then applies the sign rule in preStringNagtive and formats the number with the
 * property definition.
 */
using System.Collections;
using System.Collections.Generic;

using DB;

public class ConfigDragonKnightProfileInfo
{
	public long internalId;

    [Config(Name = "id")]
	public string ID;
    [Config(Name = "is_benefit")]
    public bool isBenefit;
    [Config(Name = "category")]
    public string category;
    [Config(Name = "is_private")]
    public bool isPrivate;
    [Config(Name = "order")]
    public int oder;
    [Config(Name = "loc")]
    public string loc;
    [Config(Name = "calc_id")]
    public int calcId;
    [Config(Name = "benefit_id_1")]
    public int benefitID1;
    [Config(Name = "benefit_id_2")]
    public int benefitID2;
    [Config(Name = "benefit_id_3")]
    public int benefitID3;
    [Config(Name = "benefit_id_4")]
    public int benefitID4;
    [Config(Name = "base_id")]
    public string baseID;
    [Config(Name = "base_source_type")]
    public int baseSourceType;
    [Config(Name = "nagative_type")]
    public int preStringNagtive;
    [Config(Name = "attribute")]
    public string attribute;

    public string Name
    {
        get
        {
            return Utils.XLAT(loc);
        }
    }

    public string DisplayContent
    {
        get
        {
            // A positive calcId selects the calculated path; zero or negative falls through to
            // summing benefit ids.
            if (calcId > 0)
            {
                //only need caculate one benefit
                float baseValue = 0;
                PropertyDefinition pd = ConfigManager.inst.DB_Properties[baseID];
                // baseSourceType 0 reads the local benefit total for baseID. Any other value reads
                // a game-config value, and a missing config entry leaves the base at 0.
                if (baseSourceType == 0)
                {
                    baseValue = DB.DBManager.inst.DB_Local_Benefit.Get(baseID).total;
                }
                else
                {
                    GameConfigInfo information = ConfigManager.inst.DB_GameConfig.GetData(baseID);
                    if (information != null)
                    {
                        baseValue = (float)information.Value;
                    }
                }
                float value = ConfigManager.inst.DB_BenefitCalc.GetFinalData(baseValue, calcId);

                string prestring = string.Empty;
                // A value of -1 flips the sign before the check, and any nonzero value prefixes a
                // positive result with "+". Under 1, a value of 5 gets "+"; under -1 it becomes -5
                // and gets no prefix.
                if (preStringNagtive != 0)
                {
                    if (preStringNagtive == -1)
                    {
                        //反转正负，文件里面写的是正数，但是在游戏里面要显示负数
                        value = -value;
                    }
                    if (value > 0)
                    {
                        prestring = "+";
                    }
                }

                return prestring + pd.ConvertToDisplayStringValue(value);
            }
            else
            {
                // The property definition comes from benefitID1 alone, so it decides how the sum
                // of all four is formatted.
                PropertyDefinition pd = ConfigManager.inst.DB_Properties[benefitID1];
                float value = 0;
                // Ids of zero or less are skipped; for ids 10 and 20 with totals 3 and 4, the
                // value is 7.
                if (benefitID1 > 0)
                {
                    value += DB.DBManager.inst.DB_Local_Benefit.Get(benefitID1).total;
                }
                if (benefitID2 > 0)
                {
                    value += DB.DBManager.inst.DB_Local_Benefit.Get(benefitID2).total;
                }
                if (benefitID3 > 0)
                {
                    value += DB.DBManager.inst.DB_Local_Benefit.Get(benefitID3).total;
                }
                if (benefitID4 > 0)
                {
                    value += DB.DBManager.inst.DB_Local_Benefit.Get(benefitID4).total;
                }

                string prestring = string.Empty;
                if (preStringNagtive != 0)
                {
                    if (preStringNagtive == -1)
                    {
                        //反转正负，文件里面写的是正数，但是在游戏里面要显示负数
                        value = -value;
                    }
                    if (value > 0)
                    {
                        prestring = "+";
                    }
                }

                // When no definition exists for benefitID1, the getter falls through and returns
                // an empty string.
                if (pd != null)
                {
                    return prestring + pd.ConvertToDisplayStringValue(value);
                }
            }
            return string.Empty;
        }
    }
}

public class ConfigDragonKnightProfile
{
	private Dictionary<string, ConfigDragonKnightProfileInfo> datas;
    private Dictionary<long, ConfigDragonKnightProfileInfo> dicByUniqueId;
    private Dictionary<string, List<ConfigDragonKnightProfileInfo>> categoryMap;
    private ConfigParse parse = new ConfigParse();


	public void BuildDB (object res)
    {
        parse.Parse<ConfigDragonKnightProfileInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);

        // The map is rebuilt from scratch on each BuildDB, so rows from an earlier load do not
        // linger in it.
        categoryMap = new Dictionary<string, List<ConfigDragonKnightProfileInfo>>();
        if (dicByUniqueId != null)
        {
            foreach (ConfigDragonKnightProfileInfo info in dicByUniqueId.Values)
            {
                if (!categoryMap.ContainsKey(info.category))
                {
                    categoryMap.Add(info.category, new List<ConfigDragonKnightProfileInfo>());
                }
                categoryMap[info.category].Add(info);
            }
        }
	}

    /// <summary>
    /// Returns the stored list itself for a known category; an unknown category gets a new empty
    /// list, so the result is never null.
    /// </summary>
    public List<ConfigDragonKnightProfileInfo> GetDragonKnightProfileInfoByCategory(string category)
    {
        if (categoryMap.ContainsKey(category))
        {
            return categoryMap[category];
        }
        return new List<ConfigDragonKnightProfileInfo>();
    }

    /// <summary>
    /// Empties the collections but keeps them allocated; it throws if BuildDB never ran, since the
    /// fields are then null.
    /// </summary>
    public void Clear()
    {
        datas.Clear();
        dicByUniqueId.Clear();
        categoryMap.Clear();
    }
}
