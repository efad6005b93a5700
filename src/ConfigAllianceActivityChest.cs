/*
 * Holds alliance activity chest rows, each for an alliance level, with six score thresholds and
 * the chest amount reached at each. GetAllChestCanGet walks the thresholds in order to find the
 * amount earned for a score. ConfigAllianceActivityChest loads rows through ConfigParse and finds
 * a row by internalId or by alliance level. Clear empties both tables but keeps them, so lookups
 * after Clear return null instead of throwing.
 */
using System.Collections;
using System.Collections.Generic;

public class AllianceActivityChestInfo   
{
    public long internalId;

    [Config(Name = "id")]
    public string ID;

    [Config(Name = "alliance_level")]
    public int  AllianceLevel;

    [Config(Name = "chest_id")]
    public int  ChestId;

    [Config(Name = "req_score_1")]
    public int  ReqScore1;

    [Config(Name = "chest_value_1")]
    public int  ChestValue1;

    [Config(Name = "req_score_2")]
    public int  ReqScore2;

    [Config(Name = "chest_value_2")]
    public int  ChestValue2;

    [Config(Name = "req_score_3")]
    public int  ReqScore3;

    [Config(Name = "chest_value_3")]
    public int  ChestValue3;

    [Config(Name = "req_score_4")]
    public int  ReqScore4;

    [Config(Name = "chest_value_4")]
    public int  ChestValue4;

    [Config(Name = "req_score_5")]
    public int  ReqScore5;

    [Config(Name = "chest_value_5")]
    public int  ChestValue5;

    [Config(Name = "req_score_6")]
    public int  ReqScore6;

    [Config(Name = "chest_value_6")]
    public int  ChestValue6;

    /// <summary>
    /// Built from the six score fields on the first read and then cached, so later changes to those
    /// fields are not reflected.
    /// </summary>
    private int[] _allRequireScore;
    public int[] AllRequireScore
    {
        get
        {
            if (_allRequireScore == null)
            {
                _allRequireScore = new int[] 
                {
                    ReqScore1,
                    ReqScore2,
                    ReqScore3,
                    ReqScore4,
                    ReqScore5,
                    ReqScore6
                };
            }
            return _allRequireScore;
        }
    }

    private int[] _allChestValue;
    public int[] AllChestValue
    {
        get
        {
            if (_allChestValue == null)
            {
                _allChestValue = new int[] 
                {
                    ChestValue1,
                    ChestValue2,
                    ChestValue3,
                    ChestValue4,
                    ChestValue5,
                    ChestValue6
                };
            }
            return _allChestValue;
        }
    }

    /// <summary>
    /// Takes the sixth threshold, which is the largest only when the thresholds ascend.
    /// </summary>
    public int MaxRequireScore
    {
        get
        {
            return AllRequireScore[AllRequireScore.Length - 1];
        }
    }

    /// <summary>
    /// Returns the chest amount of the last threshold reached and stops at the first threshold
    /// above score. Example: thresholds 10, 20, 30 and score 25 give ChestValue2; any score below
    /// 10 gives 0.
    /// </summary>
    public int GetAllChestCanGet(int score)
    {
        int ret = 0;
        for (int i = 0; i < AllRequireScore.Length; ++i)
        {
            if (score >= AllRequireScore[i])
            {
                ret = AllChestValue[i];
            }
            else
            {
                break;
            }
        }
        return ret;
    }
}

public class ConfigAllianceActivityChest
{
    private Dictionary<string, AllianceActivityChestInfo> m_DataByUniqueID;
    private Dictionary<long, AllianceActivityChestInfo> m_DataByInternalID;

    public void BuildDB(object res)
    {
        // Uses a new parser on each call, and both tables are replaced by the out arguments.
        ConfigParse parse = new ConfigParse();
        parse.Parse<AllianceActivityChestInfo, string>(res as Hashtable, "ID", out m_DataByUniqueID, out m_DataByInternalID);
    }

    public void Clear()
    {
        if (m_DataByUniqueID != null)
        {
            m_DataByUniqueID.Clear();
        }
        if (m_DataByInternalID != null)
        {
            m_DataByInternalID.Clear();
        }
    }

    public AllianceActivityChestInfo GetData(long internalId)
    {
        if (m_DataByInternalID.ContainsKey(internalId))
        {
            return m_DataByInternalID[internalId];
        }
        return null;
    }

    /// <summary>
    /// Returns the first row, in enumeration order, with this alliance level, or null; the int
    /// field is widened to long for the comparison.
    /// </summary>
    public AllianceActivityChestInfo GetDataByAllianceLevel(long allianceLevel)
    {
        foreach (AllianceActivityChestInfo info in m_DataByUniqueID.Values)
        {
            if (info.AllianceLevel == allianceLevel)
            {
                return info;
            }
        }
        return null;
    }
}
