/*
 * Each sign-in row holds four reward group ids and a Times value. GetRewardList expands those ids,
 * in slot order, into drop entries through ConfigManager.inst.DB_DropMain. ConfigSignIn parses the
 * rows into string-keyed and long-keyed maps, then builds a third map keyed by Times. Its three
 * getters return null for missing keys, and they need BuildDB to have run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SignInData
{
    public long internalId;
    [ConfigAttribute(Name = "id")]
    public string ID;

    [ConfigAttribute(Name = "times")]
    public int Times;

    [ConfigAttribute(Name = "reward_id_1")]
    public long RewardID1;

    [ConfigAttribute(Name = "reward_id_2")]
    public long RewardID2;

    [ConfigAttribute(Name = "reward_id_3")]
    public long RewardID3;

    [ConfigAttribute(Name = "reward_id_4")]
    public long RewardID4;

    [ConfigAttribute(Name = "image")]
    public string ImageIcon;

    /// <summary>
    /// Slots 0 to 3 map to RewardID1 to RewardID4. Any other index returns 0.
    /// </summary>
    private long GetRewarId(int index)
    {
        switch(index)
        {
            case 0:
                return RewardID1;
            case 1:
                return RewardID2;
            case 2:
                return RewardID3;
            case 3:
                return RewardID4;
            default:
                return 0;
        }
    }

    /// <summary>
    /// This count matches the four reward fields, so GetRewardList asks for slots 0 to 3.
    /// </summary>
    private int GetRewardCount()
    {
        return 4;
    }

    /// <summary>
    /// Concatenates the drop lists of slots 0 to 3 in order. For example, the drops of RewardID1
    /// come before those of RewardID2 in the result.
    /// </summary>
    public List<DropMainData> GetRewardList()
    {
        List<DropMainData> rewardList = new List<DropMainData>();
        for(int i = 0; i < GetRewardCount(); i++)
        {
            List<DropMainData> r = ConfigManager.inst.DB_DropMain.GetDropMainDataListByDropGroupId(GetRewarId(i));
            rewardList.AddRange(r);
        }
        return rewardList;
    }
}

public class ConfigSignIn
{
    private Dictionary<long, SignInData> m_SignInDataDictByInternalId;
    private Dictionary<string, SignInData> m_SignInDataDictByUniqueId;
    private Dictionary<long, SignInData> m_SignInDataDictByTimes;

    public void BuildDB(object result)
    {
        var parse = new ConfigParse();
        parse.Parse<SignInData, string>(result as Hashtable, "ID", out m_SignInDataDictByUniqueId, out m_SignInDataDictByInternalId);

        // This map is rebuilt on each BuildDB. If two rows share a Times value, the one enumerated
        // later replaces the earlier one, so only one row per Times can be found.
        m_SignInDataDictByTimes = new Dictionary<long, SignInData>();
        var dit = m_SignInDataDictByInternalId.GetEnumerator();
        while (dit.MoveNext())
        {
            m_SignInDataDictByTimes[dit.Current.Value.Times] = dit.Current.Value;
        }
    }

    public SignInData GetByInternalId(long internalId)
    {
        SignInData data = null;
        m_SignInDataDictByInternalId.TryGetValue(internalId, out data);
        return data;
    }

    public SignInData GetByUniqueId(string uniqueId)
    {
        SignInData data = null;
        m_SignInDataDictByUniqueId.TryGetValue(uniqueId, out data);
        return data;
    }

    /// <summary>
    /// The int argument is widened to long to match the keys of the Times map.
    /// </summary>
    public SignInData GetByTimes(int times)
    {
        SignInData data = null;
        m_SignInDataDictByTimes.TryGetValue(times, out data);
        return data;
    }
}
