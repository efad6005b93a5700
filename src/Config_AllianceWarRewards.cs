/*
 * Holds the alliance war reward tiers from config, indexed both by string id and by internal id.
 * BuildDB must run before any lookup. Clear sets both maps to null, so lookups need another
 * BuildDB after it. GetWithRank finds the tier whose inclusive rank range holds a rank, and
 * GetDatas returns all tiers sorted by rank_min.
 */
using System.Collections.Generic;
using System.Collections;
using System;
public class Config_AllianceWarRewards
{
    Dictionary<string, AllianceRewardsInfo> m_DataByID;
    Dictionary<long, AllianceRewardsInfo> m_DataByInternalID;

    public void BuildDB(object result)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<AllianceRewardsInfo, string>(result as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
    }

    /// <summary>
    /// An id that is not found returns null, and so does the internal-id overload below.
    /// </summary>
    public AllianceRewardsInfo Get(string id)
    {
        AllianceRewardsInfo info;
        m_DataByID.TryGetValue(id, out info);
        return info;
    }

    public AllianceRewardsInfo Get(long internalId)
    {
        AllianceRewardsInfo info;
        m_DataByInternalID.TryGetValue(internalId, out info);
        return info;
    }

    /// <summary>
    /// Returns the first tier, in dictionary enumeration order, whose range from rank_min to
    /// rank_max includes the rank; both bounds are inclusive. For example, rank 4 matches a tier of
    /// 4 to 10. If no tier matches, it returns null. When ranges overlap, which tier wins follows
    /// the enumeration order.
    /// </summary>
    public AllianceRewardsInfo GetWithRank(int rank)
    {
        AllianceRewardsInfo info = null;
        var itor = m_DataByID.GetEnumerator();
        while (itor.MoveNext())
        {
            int minRank = itor.Current.Value.rank_min;
            int maxRank = itor.Current.Value.rank_max;
            if (rank >= minRank && rank <= maxRank)
            {
                info = itor.Current.Value;
                break;
            }
        }

        return info;
    }

    /// <summary>
    /// Builds a new list on each call, sorted by rank_min ascending. Tiers with equal rank_min
    /// compare as 0, and List.Sort does not fix their relative order.
    /// </summary>
    public List<AllianceRewardsInfo> GetDatas()
    {
        List<AllianceRewardsInfo> datas = new List<AllianceRewardsInfo>();
        var itor = m_DataByID.GetEnumerator();
        while (itor.MoveNext())
        {
            datas.Add(itor.Current.Value);
        }
        //sort
        datas.Sort(Compare);
        return datas;
    }

    int Compare(AllianceRewardsInfo dataL, AllianceRewardsInfo dataR)
    {
        if (dataL.rank_min - dataR.rank_min < 0)
            return -1;
        else if (dataL.rank_min - dataR.rank_min > 0)
            return 1;
        else
            return 0;
    }

    public void Clear()
    {
        if (m_DataByID != null)
        {
            m_DataByID.Clear();
            m_DataByID = null;
        }
        
        if (m_DataByInternalID != null)
        {
            m_DataByInternalID.Clear();
            m_DataByInternalID = null;
        }
    }

}
