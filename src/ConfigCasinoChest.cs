/*
 * Describes casino chest rows and keeps them in a list sorted by numeric id. Each row has a level
 * range, a group weight, nine numbered type/item/weight reward columns and a highlight column.
 * GetRewardItemInfo turns the nine flat column triples into a dictionary keyed 0 to 8.
 * ConfigCasinoChest.BuildDB parses the table, collects the rows that have an id and sorts them
 * with SortByID. GetItemByIndex then addresses rows by their position in id order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class CasinoChestInfo
{
    /// <summary>
    /// One reward slot, taken from the type, item and weight columns of a single numbered triple.
    /// </summary>
    public class RewardItemInfo
    {
        public string type;
        public string reward;
        public float weight;
    }

    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;

    [ConfigAttribute(Name = "lvl_min")]
    public int minLevel;

    [ConfigAttribute(Name = "lvl_max")]
    public int maxLevel;

    [ConfigAttribute(Name = "group_weight")]
    public float groupWeight;

    [ConfigAttribute(Name = "reward_type_1")]
    public string rewardType1;

    [ConfigAttribute(Name = "reward_item_1")]
    public string rewardItemId1;

    [ConfigAttribute(Name = "weight_1")]
    public float rewardWeight1;

    [ConfigAttribute(Name = "reward_type_2")]
    public string rewardType2;

    [ConfigAttribute(Name = "reward_item_2")]
    public string rewardItemId2;

    [ConfigAttribute(Name = "weight_2")]
    public float rewardWeight2;

    [ConfigAttribute(Name = "reward_type_3")]
    public string rewardType3;

    [ConfigAttribute(Name = "reward_item_3")]
    public string rewardItemId3;

    [ConfigAttribute(Name = "weight_3")]
    public float rewardWeight3;

    [ConfigAttribute(Name = "reward_type_4")]
    public string rewardType4;

    [ConfigAttribute(Name = "reward_item_4")]
    public string rewardItemId4;

    [ConfigAttribute(Name = "weight_4")]
    public float rewardWeight4;

    [ConfigAttribute(Name = "reward_type_5")]
    public string rewardType5;

    [ConfigAttribute(Name = "reward_item_5")]
    public string rewardItemId5;

    [ConfigAttribute(Name = "weight_5")]
    public float rewardWeight5;

    [ConfigAttribute(Name = "reward_type_6")]
    public string rewardType6;

    [ConfigAttribute(Name = "reward_item_6")]
    public string rewardItemId6;

    [ConfigAttribute(Name = "weight_6")]
    public float rewardWeight6;

    [ConfigAttribute(Name = "reward_type_7")]
    public string rewardType7;

    [ConfigAttribute(Name = "reward_item_7")]
    public string rewardItemId7;

    [ConfigAttribute(Name = "weight_7")]
    public float rewardWeight7;

    [ConfigAttribute(Name = "reward_type_8")]
    public string rewardType8;

    [ConfigAttribute(Name = "reward_item_8")]
    public string rewardItemId8;

    [ConfigAttribute(Name = "weight_8")]
    public float rewardWeight8;

    [ConfigAttribute(Name = "reward_type_9")]
    public string rewardType9;

    [ConfigAttribute(Name = "reward_item_9")]
    public string rewardItemId9;

    [ConfigAttribute(Name = "weight_9")]
    public float rewardWeight9;

    [ConfigAttribute(Name = "high_light")]
    public int highlightIndex;

    /// <summary>
    /// Shared result buffer that GetRewardItemInfo reuses on every call.
    /// </summary>
    public Dictionary<int, RewardItemInfo> dicRewardItemInfo = new Dictionary<int, RewardItemInfo>();

    public Dictionary<int, RewardItemInfo> GetRewardItemInfo()
    {
        // Clearing first is required because Add throws on an existing key. Callers holding a
        // dictionary from an earlier call see it refilled.
        dicRewardItemInfo.Clear();

        // Key 0 holds column set 1 and key 8 holds column set 9. All nine keys get an entry
        // whether or not their columns were filled.
        dicRewardItemInfo.Add(0, new RewardItemInfo() { type = rewardType1, reward = rewardItemId1, weight = rewardWeight1 });
        dicRewardItemInfo.Add(1, new RewardItemInfo() { type = rewardType2, reward = rewardItemId2, weight = rewardWeight2 });
        dicRewardItemInfo.Add(2, new RewardItemInfo() { type = rewardType3, reward = rewardItemId3, weight = rewardWeight3 });
        dicRewardItemInfo.Add(3, new RewardItemInfo() { type = rewardType4, reward = rewardItemId4, weight = rewardWeight4 });
        dicRewardItemInfo.Add(4, new RewardItemInfo() { type = rewardType5, reward = rewardItemId5, weight = rewardWeight5 });
        dicRewardItemInfo.Add(5, new RewardItemInfo() { type = rewardType6, reward = rewardItemId6, weight = rewardWeight6 });
        dicRewardItemInfo.Add(6, new RewardItemInfo() { type = rewardType7, reward = rewardItemId7, weight = rewardWeight7 });
        dicRewardItemInfo.Add(7, new RewardItemInfo() { type = rewardType8, reward = rewardItemId8, weight = rewardWeight8 });
        dicRewardItemInfo.Add(8, new RewardItemInfo() { type = rewardType9, reward = rewardItemId9, weight = rewardWeight9 });

        return dicRewardItemInfo;
    }
}

public class ConfigCasinoChest
{
    private Dictionary<string, CasinoChestInfo> datas;
    private Dictionary<long, CasinoChestInfo> dicByUniqueId;
    private List<CasinoChestInfo> chestInfoList = new List<CasinoChestInfo>();

    public ConfigCasinoChest()
    {
    }

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<CasinoChestInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);

        // Null rows and rows with an empty id stay in the dictionaries but are left out of the
        // list.
        foreach (CasinoChestInfo item in datas.Values)
        {
            if (item == null)
                continue;

            if (string.IsNullOrEmpty(item.id))
                continue;

            chestInfoList.Add(item);
        }

        // Dictionary enumeration has no set order, so the list is sorted here to make positions
        // follow the id.
        chestInfoList.Sort(SortByID);
    }

    public List<CasinoChestInfo> GetCasinoChestInfoList()
    {
        return chestInfoList;
    }

    public CasinoChestInfo GetItem(long internalId)
    {
        if (dicByUniqueId != null)
        {
            if (dicByUniqueId.ContainsKey(internalId))
                return dicByUniqueId[internalId];
        }

        return null;
    }

    /// <summary>
    /// index is a position in the id-sorted list and must be within 0 to Count-1, or the List
    /// indexer throws.
    /// </summary>
    public CasinoChestInfo GetItemByIndex(int index)
    {
        if (chestInfoList[index] != null)
        {
            return chestInfoList[index];
        }

        return null;
    }

    public int SortByID(CasinoChestInfo a, CasinoChestInfo b)
    {
        // Compares the long values that DB.DatabaseTools.UpdateData derives from each id string,
        // starting from 0. The order is therefore numeric: "9" comes before "10", which plain
        // string comparison would reverse.
        long a_Id = 0, b_Id = 0;
        DB.DatabaseTools.UpdateData(a.id, ref a_Id);
        DB.DatabaseTools.UpdateData(b.id, ref b_Id);

        return a_Id.CompareTo(b_Id);
    }
}
