/*
 * Holds the community reward config. BuildDB parses the table keyed by "id" into two lookups, one
 * by string id and one by internal id. GetAnnCommunityRewardList returns every entry ordered by
 * internalId for the community event page.
 */
using System;
using System.Collections.Generic;
using System.Collections;

public class AnniversaryCommunityRewardInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;

    /// <summary>
    /// Parsed by Reward's custom parser; the renderer reads the entries through GetRewards.
    /// </summary>
    [Config(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward Rewards;
}

public class ConfigAnniversaryCommunityeReward
{
    /// <summary>
    /// ConfigParse fills both dictionaries in BuildDB and Clear sets them to null, so BuildDB must
    /// run again before any Get.
    /// </summary>
    private Dictionary<string, AnniversaryCommunityRewardInfo> m_DataByID;
    private Dictionary<long, AnniversaryCommunityRewardInfo> m_DataByInternalID;

    public void BuildDB(object result) {
        ConfigParse parse = new ConfigParse();
        parse.Parse<AnniversaryCommunityRewardInfo, string>(result as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
    }

    public AnniversaryCommunityRewardInfo Get(string id) {
        AnniversaryCommunityRewardInfo info = null;
        m_DataByID.TryGetValue(id, out info);
        return info;
    }

    public AnniversaryCommunityRewardInfo Get(long internalId) {
        AnniversaryCommunityRewardInfo info = null;
        m_DataByInternalID.TryGetValue(internalId, out info);
        return info;
    }

    public List<AnniversaryCommunityRewardInfo> GetAnnCommunityRewardList()
    {
        var infoList = new List<AnniversaryCommunityRewardInfo>();
        // Returns an empty list before BuildDB or after Clear.
        if(m_DataByID != null && m_DataByID.Count > 0)
        {
            var itr = m_DataByID.GetEnumerator();
            while(itr.MoveNext())
            {
                infoList.Add(itr.Current.Value);
            }
        }

        infoList.Sort(Compare);
        return infoList;
    }

    private int Compare(AnniversaryCommunityRewardInfo x, AnniversaryCommunityRewardInfo y)
    {
        // Sorts by ascending internalId: for internalIds 5 and 2, Sign(3) = 1, so 2 comes first.
        return Math.Sign(x.internalId - y.internalId);
    }

    public void Clear() {
        if (m_DataByID != null) {
            m_DataByID.Clear();
            m_DataByID = null;
        }

        if (m_DataByInternalID != null) {
            m_DataByInternalID.Clear();
            m_DataByInternalID = null;
        }
    }
}
