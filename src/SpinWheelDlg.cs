/*
 * Keeps the casino roulette's twelve reward slots in a single instance created on first access.
 * Initialize fills the list once: each slot starts as a chest tagged with its index and the city's
 * stronghold level, then config rows overwrite the slot their groupId points to when the row's
 * minimum level is met, the list may be shuffled, and every slot gets its angle range. Later calls
 * return at once while the list is non-empty, and the getters hand out the shared list or one slot
 * by position.
 */
using System;
using System.Collections.Generic;

public class RouletteRewardItem
{
    /// <summary>
    /// Position assigned before any shuffle; SortByID restores this order.
    /// </summary>
    public int index;

    /// <summary>
    /// Degrees, set by UpdateRewardItemAngleData: startAngle is one slot width above endAngle, and
    /// stopAngle is their midpoint.
    /// </summary>
    public float startAngle;
    public float endAngle;
    public float stopAngle;
    public string rewardItemName;
    public string rewardItemType;
    public int rewardItemCount;
    /// <summary>
    /// -1 until Initialize sets it to the slot index, then to the matching config row's groupId.
    /// </summary>
    public long groupId = -1;
    public long strongholdRank = -1;
}

public class RouletteRewardInfo
{
    private static RouletteRewardInfo _inst = null;
    /// <summary>
    /// Number of slots; 360 degrees divided by it gives each slot's width.
    /// </summary>
    private int rouletteSlotConut = 12;
    private List<RouletteRewardItem> rewardItemList = new List<RouletteRewardItem>();

    /// <summary>
    /// 取得轉一次的輪盤所需要的 Talus 數量
    /// </summary>
    public long NeedTalusToSpinOnce
    {
        get
        {
            // Falls back to 0 when the config entry is missing.
            GameConfigInfo _Data = ConfigManager.inst.DB_GameConfig.GetData("casino_roulette_cost");
            if (_Data != null)
            {
                return _Data.ValueInt;
            }

            return 0;
        }
    }

    public static RouletteRewardInfo Instance
    {
        get
        {
            if (_inst == null)
            {
                _inst = new RouletteRewardInfo();
            }
            return _inst;
        }
    }

    /// <summary>
    /// 初始化輪盤獎項資料，並更新角度資訊
    /// </summary>
    public void Initialize()
    {
        // Runs once; the list is never cleared here, so later calls keep the first result,
        // including the stronghold level read then.
        if (rewardItemList != null && rewardItemList.Count > 0)
        {
            return;
        }

        for (int i = 0; i < rouletteSlotConut; i++)
        {
            RouletteRewardItem item = new RouletteRewardItem();
            item.index = i;
            item.rewardItemName = string.Empty;
            item.rewardItemType = "chest";
            item.groupId = i;
            item.strongholdRank = PlayerData.inst.CityData.mStronghold.mLevel;
            rewardItemList.Add(item);
        }

        List<CasinoRouletteInfo> data = ConfigManager.inst.DB_CasinoRoulette.GetCasinoRouletteInfoList();

        // Config rows are applied only when there are more rows than slots; row groupId n maps to
        // slot n-1, and a later qualifying row for the same slot overwrites an earlier one.
        if (data != null && rouletteSlotConut < data.Count)
        {
            for (int i = 0; i < data.Count; i++)
            {
                int index = data[i].groupId - 1;
                if (rewardItemList != null && rewardItemList[index] != null
                    && data[i].minLevel <= rewardItemList[index].strongholdRank)
                {
                    rewardItemList[index].groupId = data[i].groupId;
                    rewardItemList[index].rewardItemName = data[i].reward;
                    rewardItemList[index].rewardItemType = data[i].type;
                    rewardItemList[index].rewardItemCount = data[i].value;
                }
            }
        }

        if (ConfigManager.inst.DB_CasinoRoulette.buildCasinoDataFlag)
        {
            // The list is shuffled at random only when the config flag is set. The
            // flag is cleared so the order changes once per rebuild of the config data.
            for (int i = rewardItemList.Count - 1; i > 0; i--)
            {
                // Fisher–Yates step: j is drawn from 0 to i inclusive, since the integer
                // Random.Range excludes its upper bound.
                int j = UnityEngine.Random.Range(0, i + 1);
                RouletteRewardItem tmp = rewardItemList[i];
                rewardItemList[i] = rewardItemList[j];
                rewardItemList[j] = tmp;
            }
            ConfigManager.inst.DB_CasinoRoulette.buildCasinoDataFlag = false;
        }

        // Angles follow list position, so after a shuffle each item's angles match its new place.
        UpdateRewardItemAngleData(rewardItemList);
    }

    /// <summary>
    /// 更新RouletteRewardItem的角度資料
    /// </summary>
    /// <param name="itemList"></param>
    public void UpdateRewardItemAngleData(List<RouletteRewardItem> itemList)
    {
        //每個獎項平均占 360/12 = 30度
        float maxAngle = 360f;
        float slotAngle = maxAngle / rouletteSlotConut;

        float margin = (slotAngle / 2f);
        // Starting half a slot back centres item 0 on 360. With 30-degree slots, item 0 spans 375
        // to 345 (stop 360), item 1 345 to 315 (stop 330), item 11 45 to 15 (stop 30).
        float tempAngle = margin * -1f;

        for (int i = 0; i < itemList.Count; i++)
        {
            itemList[i].startAngle = maxAngle - tempAngle;
            itemList[i].endAngle = itemList[i].startAngle - slotAngle;
            itemList[i].stopAngle = (itemList[i].startAngle + itemList[i].endAngle) / 2f;
            tempAngle = tempAngle + slotAngle;
        }
    }

    public List<RouletteRewardItem> GetRouletteRewardItemList()
    {
        // Returns the shared list itself, or null before Initialize has filled it.
        if (rewardItemList != null && rewardItemList.Count > 0)
        {
            return rewardItemList;
        }

        return null;
    }

    public RouletteRewardItem GetRewardRouletteItem(int index)
    {
        // Null for an index at or past the end of the list.
        if (rewardItemList != null && index < rewardItemList.Count)
        {
            return rewardItemList[index];
        }

        return null;
    }

    public int SortByID(RouletteRewardItem a, RouletteRewardItem b)
    {
        return a.index.CompareTo(b.index);
    }

    public int SortByRandom(RouletteRewardItem a, RouletteRewardItem b)
    {
        int[] rate = { -1, 0, 1 };
        int random = UnityEngine.Random.Range(0, rate.Length);
        return rate[random];
    }
}
