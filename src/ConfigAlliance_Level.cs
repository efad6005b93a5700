/*
 * Holds an alliance level row: level, experience, silver, minimum donation, parsed Benefits, and
 * five numbered slots each for benefit names, descriptions and value descriptions. The table
 * parses these rows and looks them up by internal id or, with a linear scan, by Alliance_Level.
 * MaxLevel is the row count. Clear empties the dictionaries but keeps them.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// <AllianceLevel>
/// <id>1020</id>
/// <level>LEVEL_20</level>
/// <experience>4400</experience>
/// <silver>4000000</silver>
/// <min_donate>50</min_donate>
/// <Benefits key="alliance_member_limit">6</Benefits>
/// <Benefits key="alliance_forbid_kick_1">5</Benefits>
/// <Benefits key="alliance_forbid_kick_2">8</Benefits>
/// <Benefits key="alliance_forbid_kick_3">12</Benefits>
/// <benefit_name_1>alliance_member_limit_plus</benefit_name_1>
/// <benefit_name_2>alliance_forbid_kick_1</benefit_name_2>
/// <benefit_name_3>alliance_forbid_kick_2</benefit_name_3>
/// <benefit_name_4>alliance_forbid_kick_3</benefit_name_4>
/// <benefit_name_5></benefit_name_5>
/// <benefit_des_1>alliance_member_limit_plus_des</benefit_des_1>
/// <benefit_des_2></benefit_des_2>
/// <benefit_des_3></benefit_des_3>
/// <benefit_des_4></benefit_des_4>
/// <benefit_des_5></benefit_des_5>
/// <benefit_1_value_des></benefit_1_value_des>
/// <benefit_2_value_des></benefit_2_value_des>
/// <benefit_3_value_des></benefit_3_value_des>
/// <benefit_4_value_des></benefit_4_value_des>
/// <benefit_5_value_des></benefit_5_value_des>
/// </AllianceLevel>
/// </summary>
public class Alliance_LevelInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string ID;
    [ConfigAttribute(Name = "level")]
    public int Alliance_Level;
    [ConfigAttribute(Name = "experience")]
    public int Experience;
    [ConfigAttribute(Name = "silver")]
    public int SilverRequired;
    
    [ConfigAttribute(Name = "min_donate")]
    public int MinDonate;

    /// <summary>
    /// Filled by the custom Benefits parser from the keyed Benefits elements.
    /// </summary>
    [ConfigAttribute(Name = "Benefits", CustomParse = true, CustomType = typeof(Benefits))]
    public Benefits benefit;
    [ConfigAttribute(Name = "benefit_name_1")]
    public string benefit_name_1;
    [ConfigAttribute(Name = "benefit_name_2")]
    public string benefit_name_2;
    [ConfigAttribute(Name = "benefit_name_3")]
    public string benefit_name_3;
    [ConfigAttribute(Name = "benefit_name_4")]
    public string benefit_name_4;
    [ConfigAttribute(Name = "benefit_name_5")]
    public string benefit_name_5;
    [ConfigAttribute(Name = "benefit_des_1")]
    public string benefit_des_1;
    [ConfigAttribute(Name = "benefit_des_2")]
    public string benefit_des_2;
    [ConfigAttribute(Name = "benefit_des_3")]
    public string benefit_des_3;
    [ConfigAttribute(Name = "benefit_des_4")]
    public string benefit_des_4;
    [ConfigAttribute(Name = "benefit_des_5")]
    public string benefit_des_5;
    [ConfigAttribute(Name = "benefit_1_value_des")]
    public string benefit_value_des_1;
    [ConfigAttribute(Name = "benefit_2_value_des")]
    public string benefit_value_des_2;
    [ConfigAttribute(Name = "benefit_3_value_des")]
    public string benefit_value_des_3;
    [ConfigAttribute(Name = "benefit_4_value_des")]
    public string benefit_value_des_4;
    [ConfigAttribute(Name = "benefit_5_value_des")]
    public string benefit_value_des_5;
}

public class ConfigAlliance_Level
{
    Dictionary<string, Alliance_LevelInfo> m_DataByUniqueID;
    Dictionary<long, Alliance_LevelInfo> m_DataByInternalID;

	public void BuildDB (object res)
	{
        ConfigParse parse = new ConfigParse();
        parse.Parse<Alliance_LevelInfo, string>(res as Hashtable, "ID",
            out m_DataByUniqueID, out m_DataByInternalID);
	}

    public void Clear()
    {
        if (m_DataByUniqueID != null)
        {
            m_DataByUniqueID.Clear();
        }
        if(m_DataByInternalID != null)
        {
            m_DataByInternalID.Clear();
        }
    }

    /// <summary>
    /// GetTierRequireLevel in ConfigAllianceTech resolves a tier's ReqAllianceLevel through this
    /// lookup.
    /// </summary>
    public Alliance_LevelInfo GetData(long internalId)
    {
        if(m_DataByInternalID.ContainsKey(internalId))
        {
            return m_DataByInternalID[internalId];
        }
        return null;
    }

    /// <summary>
    /// Returns the first row met with a matching Alliance_Level; dictionary enumeration order
    /// decides between duplicates.
    /// </summary>
    public Alliance_LevelInfo GetDataByLevel(long level)
    {
        var it = m_DataByUniqueID.GetEnumerator();
        while (it.MoveNext())
        {
            if(it.Current.Value.Alliance_Level == level)
            {
                return it.Current.Value;
            }
        }
        // A miss returns a new default instance, not null: Alliance_Level 0, strings null, benefit
        // null.
        return new Alliance_LevelInfo();
    }

    /// <summary>
    /// Counts rows, so it equals the highest level only when the levels run 1..N with one row each;
    /// for example, 20 rows gives 20.
    /// </summary>
    public int MaxLevel
    {
        get { return m_DataByUniqueID.Count; }
    }
}
