/*
 * Loads the personal activity reward table and picks which rewards to show for the player's
 * stronghold level. BuildDB must run first: it fills the ID-keyed and numeric-keyed maps through
 * ConfigParse and rebuilds list, the open rewards sorted by internalId, which every level and
 * window lookup indexes into. GetCurrentRewardByStrongholderLevel chooses an anchor in that list
 * from PlayerData's stronghold level, and GetCurrentRewards starts a window of rewards from it or
 * from a given reward.
 */
using System.Collections.Generic;

public class PersonalActivityReward
{
    public long internalId;

    [Config(Name = "id")]  public string ID;
    [Config(Name = "stronghold_level")]  public int StrongholdLevel;
    [Config(Name = "is_open")]  public bool IsOpen;
    [Config(Name = "score")]  public int Score;
    [Config(Name = "reward_id_1")]  public long ItemRewardID_1;
    [Config(Name = "reward_value_1")]  public int ItemRewardValue_1;
    [Config(Name = "reward_id_2")]  public long ItemRewardID_2;
    [Config(Name = "reward_value_2")]  public int ItemRewardValue_2;
    [Config(Name = "reward_id_3")]  public long ItemRewardID_3;
    [Config(Name = "reward_value_3")]  public int ItemRewardValue_3;
    [Config(Name = "reward_id_4")]  public long ItemRewardID_4;
    [Config(Name = "reward_value_4")]  public int ItemRewardValue_4;
    [Config(Name = "reward_id_5")]  public long ItemRewardID_5;
    [Config(Name = "reward_value_5")]  public int ItemRewardValue_5;
    [Config(Name = "reward_id_6")]  public long ItemRewardID_6;
    [Config(Name = "reward_value_6")]  public int ItemRewardValue_6;

    /// <summary>
    /// Fills the localized description's two placeholders: 0 with the required stronghold level and
    /// 1 with the score.
    /// </summary>
    public string Description
    {
        get
        {
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("0", StrongholdLevel.ToString());
            para.Add("1", Score.ToString());
            return I2.Loc.ScriptLocalization.GetWithPara("event_solo_event_description", para, true);
        }
    }
}

public class ConfigPersonalActivity
{
    private Dictionary<string, PersonalActivityReward> datas;
    private Dictionary<long, PersonalActivityReward> dicByUniqueId;
    private Dictionary<long, PersonalActivityReward> dicByMainInternalID;
    private Dictionary<string, PersonalActivityReward> rewardInfoMap;
    
    ConfigParse parse = new ConfigParse();
    private List<PersonalActivityReward> list = new List<PersonalActivityReward>();
    
    public void BuildDB(object res)
    {
        // datas is keyed by the ID column and dicByUniqueId by the numeric key, and both are
        // reassigned on each call, while list is reused and cleared below; only rows with is_open
        // set reach list.
        parse.Parse<PersonalActivityReward, string>(res as System.Collections.Hashtable, "ID", out datas, out dicByUniqueId);
        list.Clear();
        var keyEnumerator = dicByUniqueId.Keys.GetEnumerator();
        while (keyEnumerator.MoveNext())
        {
            if (dicByUniqueId[keyEnumerator.Current].IsOpen)
            {
                list.Add(dicByUniqueId[keyEnumerator.Current]);
            }
        }
        list.Sort(Compare);
    }
    public List<PersonalActivityReward> GetToatalRewards() 
    {
        return list;
    }

    private int Compare(PersonalActivityReward a, PersonalActivityReward b)
    {
        return a.internalId.CompareTo(b.internalId);
    }

    public PersonalActivityReward GetData(long id)
    {
        if (dicByUniqueId.ContainsKey(id))
        {
            return dicByUniqueId[id];
        }
        return null;
    }
    /// <summary>
    /// Finds the first entry whose level is above the player's stronghold level and rounds its
    /// index down to a multiple of stride, so entries are taken in groups of four. Example: a first
    /// higher entry at index 6 gives 6 / 4 = 1, so index 4. When no entry is higher, it returns the
    /// fourth entry from the end, which needs at least four open entries.
    /// </summary>
    public PersonalActivityReward GetCurrentRewardByStrongholderLevel()
    {
        int stride = 4;
        int index = -1;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].StrongholdLevel > PlayerData.inst.CityData.mStronghold.mLevel)
            {
                index = i;
                break;
            }
        }
        if (index == -1)
        {
            index = list.Count - stride;
            return list[index];
        }
        int factor = index / stride;
        index = factor * stride;
        if (index < list.Count)
            return list[index];
        return null;
    }
    /// <summary>
    /// Returns the entry just before the first one whose level equals level; gives null when no
    /// entry matches or when the match is at index 0.
    /// </summary>
    public PersonalActivityReward GetPreRewards(int level)
    {
        int index = -1;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].StrongholdLevel == level)
            {
                index = i - 1;
                break;
            }
        }
        if(index > -1 && index < list.Count)
            return list[index];
        return null;
    }

    /// <summary>
    /// Builds a window of up to offset entries. A known id starts the window just after that
    /// reward; otherwise the window starts at the level anchor, or at 0 when there is none. A known
    /// reward that is not in list gives IndexOf -1, which the increment turns into 0.
    /// </summary>
    public List<PersonalActivityReward> GetCurrentRewards(long interalId, int offset = 5)
    {
        PersonalActivityReward rewarddata = GetData(interalId);
        bool needIncrease = false;
        if (rewarddata != null)
        {
            needIncrease = true;
        }
        List<PersonalActivityReward> rewards = new List<PersonalActivityReward>();
        int startIndex = 0;
        if (rewarddata == null)
        {
            rewarddata = GetCurrentRewardByStrongholderLevel();
        }
        if (rewarddata != null)
        {
            startIndex = list.IndexOf(rewarddata);
        }
        startIndex = needIncrease ? startIndex + 1 : startIndex;
        int endIndex = startIndex + offset;

        // Too few entries remain for a full window, so the tail from startIndex is returned as it
        // is.
        if (endIndex > list.Count)
        {
            for (int i = startIndex; i < list.Count; i++)
            {
                rewards.Add(list[i]);
            }
            return rewards;
        }
        int tmpIndex = endIndex - 1;
        // While the player's level already reaches the window's last entry, the window slides so
        // that this entry starts the next window; an overrun clamps it to the final offset
        // entries. Example: 12 entries, offset 5, start 0, with list[4] and list[8] reached: the
        // window goes 0-4, then 4-8, then 8-12 overruns and becomes 7-11.
        while (list[tmpIndex].StrongholdLevel <= PlayerData.inst.CityData.mStronghold.mLevel)
        {
            startIndex = tmpIndex;
            endIndex = startIndex + offset;
            if (endIndex > list.Count)
            {
                endIndex = list.Count;
                startIndex = endIndex - offset;
                if (startIndex < 0)
                {
                    startIndex = 0;
                }
                break;
            }
            tmpIndex = endIndex - 1;
        }
        for (int i = startIndex; i < endIndex; i++)
        {
            rewards.Add(list[i]);
        }
        return rewards;
    }

    public PersonalActivityReward GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

    public PersonalActivityReward GetDataByMainInternalID(long internalID)
    {
        return null;
    }
    public PersonalActivityReward GetCurrentStepReward(long id, int lev)
    {
        return null;
    }

    /// <summary>
    /// rewardInfoMap is built from dicByUniqueId on the first call only, so a later BuildDB leaves
    /// it as it was; the indexer throws KeyNotFoundException for an unknown id, unlike
    /// GetData(string).
    /// </summary>
    public PersonalActivityReward GetDataByID(string id)
    {
        if (rewardInfoMap == null)
        {
            rewardInfoMap = new Dictionary<string, PersonalActivityReward>();
            foreach (var item in dicByUniqueId)
            {
                rewardInfoMap.Add(item.Value.ID, item.Value);
            }
        }
        return rewardInfoMap[id];
    }
}
