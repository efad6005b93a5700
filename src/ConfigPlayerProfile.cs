/*
 * Loads player profile stat rows and groups them by category for display. Each row's
 * DisplayContent turns either a computed value or a sum of local benefit totals into a formatted
 * string through the matching PropertyDefinition. BuildDB must run before
 * GetPlayerProfileInfoByCategory.
 */
using System.Collections.Generic;
using I2.Loc;

public class ConfigPlayerProfileInfo
{
    public long internalId;

    [Config(Name = "id")]  public string ID;
    [Config(Name = "is_benefit")]  public bool isBenefit;
    [Config(Name = "category")]  public string category;
    [Config(Name = "is_private")]  public bool isPrivate;
    [Config(Name = "order")]  public int oder;
    [Config(Name = "loc")]  public string loc;
    [Config(Name = "calc_id")]  public int calcId;
    [Config(Name = "benefit_id_1")]  public long benefitID1;
    [Config(Name = "benefit_id_2")]  public long benefitID2;
    [Config(Name = "benefit_id_3")]  public long benefitID3;
    [Config(Name = "benefit_id_4")]  public long benefitID4;
    [Config(Name = "base_id")]  public string baseID;
    [Config(Name = "base_source_type")]  public int baseSourceType;
    [Config(Name = "nagative_type")]  public int preStringNagtive;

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
            // A positive calcId takes one base value and feeds it to DB_BenefitCalc with calcId.
            // That value is the local benefit total for baseID when baseSourceType is 0, and the
            // game config value otherwise, or 0 when that config row is missing.
            if (calcId > 0)
            {
                float tmp_value = 0f;
                PropertyDefinition basePer = ConfigManager.inst.DB_Properties[baseID];
                if (baseSourceType == 0)
                {
                    tmp_value = DB.DBManager.inst.DB_Local_Benefit.Get(baseID).total;
                }
                else
                {
                    GameConfigInfo gameconfig = ConfigManager.inst.DB_GameConfig.GetData(baseID);
                    if (gameconfig != null)
                    {
                        tmp_value = (float)gameconfig.Value;
                    }
                }

                float ff = ConfigManager.inst.DB_BenefitCalc.GetFinalData(tmp_value, calcId);
                string str = string.Empty;
                // A nonzero preStringNagtive turns on an explicit sign. A value of -1 flips the
                // value first, and a plus is added only when the result is above 0, so zero shows
                // no sign and negatives keep the formatter's minus. Example: -1 with 0.15 gives
                // -0.15 and no plus.
                if (preStringNagtive != 0)
                {
                    if (preStringNagtive == -1)
                    {
                        ff = -ff;
                    }


                    if (ff > 0)
                    {
                        str = "+";
                    }
                }
                
                // Formatted by the property looked up from baseID, without thousands separators.
                return str + basePer.ConvertToDisplayStringValue(ff, false);
            }
            else
            {
                // Sums the totals of benefitID1 to benefitID4, skipping IDs of 0 or less, and
                // formats the sum with benefitID1's property; returns an empty string when that
                // property is null.
                PropertyDefinition pro = ConfigManager.inst.DB_Properties[benefitID1];
                float base_value = 0f;
                if (benefitID1 > 0)
                {
                    base_value += DB.DBManager.inst.DB_Local_Benefit.Get(benefitID1).total;
                }
                if (benefitID2 > 0)
                {
                    base_value += DB.DBManager.inst.DB_Local_Benefit.Get(benefitID2).total;
                }
                if (benefitID3 > 0)
                {
                    base_value += DB.DBManager.inst.DB_Local_Benefit.Get(benefitID3).total;
                }
                if (benefitID4 > 0)
                {
                    base_value += DB.DBManager.inst.DB_Local_Benefit.Get(benefitID4).total;
                }

                string str = string.Empty;
                if (preStringNagtive != 0)
                {
                    if (preStringNagtive == -1)
                    {
                        base_value = -base_value;
                    }


                    if (base_value > 0)
                    {
                        str = "+";
                    }
                }

                if (pro != null)
                {
                    return str + pro.ConvertToDisplayStringValue(base_value, false);
                }
                return string.Empty;
            }
        }
    }
    
}

public class ConfigPlayerProfile
{
    private Dictionary<string, ConfigPlayerProfileInfo> datas;
    private Dictionary<long, ConfigPlayerProfileInfo> dicByUniqueId;
    private Dictionary<string, List<ConfigPlayerProfileInfo>> categoryMap;

    ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
        parse.Parse<ConfigPlayerProfileInfo, string>(res as System.Collections.Hashtable
            , "ID", out datas, out dicByUniqueId);
        // Rebuilt on every call; rows join their category's list in dictionary enumeration order,
        // not by the order column.
        categoryMap = new Dictionary<string, List<ConfigPlayerProfileInfo>>();
        if (dicByUniqueId != null)
        {
            var keyEnumerator = dicByUniqueId.Values.GetEnumerator();
            while (keyEnumerator.MoveNext())
            {
                if (!categoryMap.ContainsKey(keyEnumerator.Current.category))
                {
                    categoryMap.Add(keyEnumerator.Current.category, new List<ConfigPlayerProfileInfo>());
                }
                categoryMap[keyEnumerator.Current.category].Add(keyEnumerator.Current);
            }
        }
    }
    /// <summary>
    /// Throws KeyNotFoundException for a category with no rows.
    /// </summary>
    public List<ConfigPlayerProfileInfo> GetPlayerProfileInfoByCategory(string category)
    {
        return categoryMap[category];
    }
    /// <summary>
    /// Keeps the dictionaries allocated, so a category lookup afterwards throws
    /// KeyNotFoundException rather than hitting null.
    /// </summary>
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

        if (categoryMap != null)
        {
            categoryMap.Clear();
        }
    }
}
