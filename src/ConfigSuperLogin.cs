/*
 * Describes a daily login-reward event using two tables. Groups hold start date parts, day count
 * and display. Daily entries hold a group key, a day number and a reward. Each BuildDB parses its
 * table and appends the entries with a non-empty id to a list, and the list of daily entries is
 * sorted by day. A daily entry finds its group through ConfigManager.inst.DB_SuperLoginGroup and
 * reads the player's live progress from SuperLoginPayload.Instance to work out its reward state.
 * For that reason the group table must be built before a daily entry's Group, RewardState or
 * group-filtered list is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SuperLoginGroupInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;//ID

    [ConfigAttribute(Name = "start_date")]
    public int startDate;//开始日期

    [ConfigAttribute(Name = "start_month")]
    public int startMonth;//开始月份

    [ConfigAttribute(Name = "start_year")]
    public int startYear;//开始年份

    [ConfigAttribute(Name = "max_day")]
    public int maxDay;//天数

    [ConfigAttribute(Name = "description")]
    public string description;//描述

    [ConfigAttribute(Name = "display")]
    public string display;//所属界面

    public string Description
    {
        get
        {
            // The stored description is passed through Utils.XLAT on every read.
            return Utils.XLAT(description);
        }
    }
}

public class ConfigSuperLoginGroup
{
    Dictionary<string, SuperLoginGroupInfo> datas;
    Dictionary<long, SuperLoginGroupInfo> dicByUniqueId;

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<SuperLoginGroupInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);
        // Entries that are null or have an empty id are skipped, so they never appear in
        // superLoginGroupInfoList.
        foreach (SuperLoginGroupInfo info in datas.Values)
        {
            if (info == null)
                continue;
            if (string.IsNullOrEmpty(info.id))
            {
                continue;
            }
            // The list is appended to and never reset, so calling BuildDB a second time adds every
            // entry again.
            superLoginGroupInfoList.Add(info);
        }
    }

    /// <summary>
    /// The order follows the enumeration of the datas map, with no sorting.
    /// </summary>
    List<SuperLoginGroupInfo> superLoginGroupInfoList = new List<SuperLoginGroupInfo>();

    public List<SuperLoginGroupInfo> GetSuperLoginGroupInfoList()
    {
        return superLoginGroupInfoList;
    }

    /// <summary>
    /// Returns null for an unknown key, and it needs BuildDB to have filled dicByUniqueId first.
    /// </summary>
    public SuperLoginGroupInfo Get(long interalId)
    {
        if (dicByUniqueId.ContainsKey(interalId))
        {
            return dicByUniqueId[interalId];
        }
        return null;
    }

    public SuperLoginGroupInfo Get(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }
};


public class SuperLoginMainInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;//ID

    /// <summary>
    /// Holds the group's long key, which is compared against SuperLoginGroupInfo.internalId when
    /// filtering by group.
    /// </summary>
    [ConfigAttribute(Name = "group")]
    public long group;//属于的天界面ID

    [ConfigAttribute(Name = "day")]
    public int day;//属于哪一天

    [ConfigAttribute(Name = "reward_icon")]
    public string rewardIcon;//奖励图标

    [ConfigAttribute(Name = "description")]
    public string description;//描述

    [ConfigAttribute(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward Rewards;//奖励

    public string Description
    {
        get { return Utils.XLAT(description); }
    }

    public string RewardIconPath
    {
        // Prefixes the icon name with the item-icon texture folder. For example, "gem" gives
        // "Texture/ItemIcons/gem".
        get { return "Texture/ItemIcons/" + rewardIcon; }
    }

    /// <summary>
    /// Returns the first reward, in dictionary order, whose key parses to a positive item id. For
    /// example, keys "abc", "0", "2001" give itemid 2001 and that key's count. When no key
    /// qualifies, or Rewards is null, a fresh default Data is returned.
    /// </summary>
    public Item2RewardInfo.Data FirstRewardData
    {
        get
        {
            Item2RewardInfo.Data data = new Item2RewardInfo.Data();
            if (Rewards != null)
            {
                foreach (var item in Rewards.rewards)
                {
                    long itemId = 0;
                    long.TryParse(item.Key, out itemId);
                    if (itemId > 0)
                    {
                        data.itemid = itemId;
                        data.count = item.Value;
                        break;
                    }
                }
            }
            return data;
        }
    }

    /// <summary>
    /// Turns the numeric group key back into the group's string id, which is the key used by
    /// SuperLoginPayload. Returns an empty string when the group is not found.
    /// </summary>
    public string Group
    {
        get
        {
            SuperLoginGroupInfo info = ConfigManager.inst.DB_SuperLoginGroup.Get(group);
            if (info == null) return string.Empty;
            return info.id;
        }
    }

    /// <summary>
    /// A state recorded for this day in the group's progress always wins. Without one, the day
    /// counts as EXPIRED once server time reaches the end of its window, and otherwise it is
    /// CANT_GET. CANT_GET is also the result when the group has no progress data.
    /// </summary>
    public SuperLoginPayload.DailyRewardState RewardState
    {
        get
        {
            if (SuperLoginPayload.Instance.SuperLoginDataDict.ContainsKey(this.Group))
            {
                SuperLoginBaseData item = SuperLoginPayload.Instance.SuperLoginDataDict[this.Group];
                if (item != null)
                {
                    if (item.RewardStateDict.ContainsKey(day))
                    {
                        return (SuperLoginPayload.DailyRewardState)item.RewardStateDict[day];
                    }
                    else
                    {
                        // The window for day N ends N whole days after StartTime. For example,
                        // with StartTime 1000 and day 2, endTime is 1000 + 172800 = 173800.
                        long endTime = item.StartTime + day * 24 * 3600;
                        if (NetServerTime.inst.ServerTimestamp >= endTime)
                        {
                            return SuperLoginPayload.DailyRewardState.EXPIRED;
                        }
                    }
                }
            }
            return SuperLoginPayload.DailyRewardState.CANT_GET;
        }
    }
};

public class ConfigSuperLoginMain
{
    Dictionary<string, SuperLoginMainInfo> datas;
    Dictionary<long, SuperLoginMainInfo> dicByUniqueId;

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<SuperLoginMainInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);
        foreach (SuperLoginMainInfo info in datas.Values)
        {
            if (info == null)
                continue;
            if (string.IsNullOrEmpty(info.id))
            {
                continue;
            }
            superLoginMainInfoList.Add(info);
        }

        // The list is sorted by day once, after it is fully built.
        superLoginMainInfoList.Sort((SuperLoginMainInfo a, SuperLoginMainInfo b) =>
        {
            return a.day.CompareTo(b.day);
        });
    }

    /// <summary>
    /// Returns null when the group string id is unknown. Otherwise it returns a new list, possibly
    /// empty, of that group's days in ascending order.
    /// </summary>
    public List<SuperLoginMainInfo> GetSuperLoginMainInfoListByGroup(string group)
    {
        SuperLoginGroupInfo groupInfo = ConfigManager.inst.DB_SuperLoginGroup.Get(group);
        if (groupInfo == null)
        {
            return null;
        }
        // A daily entry matches when its group field equals the group's internalId, not its string
        // id.
        List<SuperLoginMainInfo> data = superLoginMainInfoList.FindAll(x => x.group == groupInfo.internalId);

        if (data != null)
        {
            data.Sort((SuperLoginMainInfo a, SuperLoginMainInfo b) =>
            {
                return a.day.CompareTo(b.day);
            });
        }


        return data;
    }

    /// <summary>
    /// This list is filled by BuildDB, holds only entries with a non-empty id, and is kept sorted
    /// by day.
    /// </summary>
    List<SuperLoginMainInfo> superLoginMainInfoList = new List<SuperLoginMainInfo>();

    public SuperLoginMainInfo Get(long interalId)
    {
        if (dicByUniqueId.ContainsKey(interalId))
        {
            return dicByUniqueId[interalId];
        }
        return null;
    }

    public SuperLoginMainInfo Get(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }
};
