/*
 * Loads casino jackpot symbols and produces reel strips for a five-reel slot animation. BuildDB
 * keeps one entry per distinct non-zero reward, pads the list with blank entries (rewardId -1)
 * until blanks make up about 5 percent, and sorts it by numeric id. GetJackpotFakeData fills the
 * shared jackpotData with random strips. GetJackpotData then picks the final symbol for each reel
 * according to the requested win type and appends it to that reel. Both methods return the same
 * jackpotData instance that the JackpotData property exposes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CasinoJackpotInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;

    [ConfigAttribute(Name = "type")]
    public int type;

    [ConfigAttribute(Name = "reward")]
    public long rewardId;

    [ConfigAttribute(Name = "weight")]
    public int weight;
}

public class ConfigCasinoJackpot
{
    private const int JACKPOT_SLOT_COUNT = 5;
    private const float JACKPOT_SYMBOL_PERCENTAGE = 0.05f;

    private Dictionary<string, CasinoJackpotInfo> datas;
    private Dictionary<long, CasinoJackpotInfo> dicByUniqueId;
    /// <summary>
    /// Drawn once per instance by NGUITools.RandomRange(20, 25). Reel i gets this many symbols plus
    /// i.
    /// </summary>
    private int itemEachSlotCount = NGUITools.RandomRange(20, 25);    // 虚拟机转部数据长度
    private List<KeyValuePair<int, List<long>>> jackpotData = new List<KeyValuePair<int, List<long>>>();    // 放置虚拟数据
    private List<CasinoJackpotInfo> jackpotInfoList = new List<CasinoJackpotInfo>();    // 虚拟机滚动使用数据


    public int JackpotSlotCount
    {
        get
        {
            return JACKPOT_SLOT_COUNT;
        }
    }

    public int ItemEachSlotCount
    {
        get
        {
            return itemEachSlotCount;
        }
    }

    public int CostCoins2Play
    {
        get
        {
            GameConfigInfo info = ConfigManager.inst.DB_GameConfig.GetData("jackpot_cost_gold");
            if (info != null)
            {
                return info.ValueInt;
            }
            return 0;
        }
    }

    public int CostProps2Play
    {
        get
        {
            return 1;
        }
    }

    public List<KeyValuePair<int, List<long>>> JackpotData
    {
        get
        {
            return jackpotData;
        }
    }

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<CasinoJackpotInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);
        foreach (CasinoJackpotInfo item in datas.Values)
        {
            if (item == null)
                continue;

            if (string.IsNullOrEmpty(item.id))
                continue;

            // Rows with reward 0 are dropped, as is any row whose reward is already in the list,
            // so each real reward appears once.
            if (item.rewardId == 0)
                continue;

            if (jackpotInfoList.Find(x => {return x.rewardId == item.rewardId;}) != null)
                continue;

            jackpotInfoList.Add(item);
        }

        // The blank count n is chosen so that n / (count + n) is about 0.05, that is n = ceil(0.05
        // / 0.95 × count). With 20 real rewards: 0.0526 × 20 = 1.05, rounded up to 2 blanks, which
        // is 2 of 22 entries. An empty list gets no blanks.
        int noItemsCount = Mathf.CeilToInt(JACKPOT_SYMBOL_PERCENTAGE / (1f - JACKPOT_SYMBOL_PERCENTAGE) * jackpotInfoList.Count);
        
        for (int i = 0; i < noItemsCount; ++i)
        {
            CasinoJackpotInfo info = new CasinoJackpotInfo();
            // Id "0" sets the value the blanks sort by in SortByID. The -1 reward is also what the
            // JACKPOT_WIN case shows when no reward id is given.
            info.id = "0";
            info.rewardId = -1;
            jackpotInfoList.Add(info);
        }


        jackpotInfoList.Sort(SortByID);
    }

    public List<CasinoJackpotInfo> GetCasinoJackpotInfoList()
    {
        return jackpotInfoList;
    }

    public int SortByID(CasinoJackpotInfo a, CasinoJackpotInfo b)
    {
        long a_Id = 0, b_Id = 0;
        DB.DatabaseTools.UpdateData(a.id, ref a_Id);
        DB.DatabaseTools.UpdateData(b.id, ref b_Id);

        return a_Id.CompareTo(b_Id);
    }

    /// <summary>
    /// 获取随机虚拟轮子数据
    /// </summary>
    public List<KeyValuePair<int, List<long>>> GetJackpotFakeData()
    {
        // Reuses the shared list, so any list returned earlier is overwritten.
        jackpotData.Clear();

        for (int i = 0; i < JACKPOT_SLOT_COUNT; ++i)
        {
            List<long> itemIds = new List<long>();
            // With itemEachSlotCount 22, the reels hold 22, 23, 24, 25 and 26 random rewardIds,
            // blanks included.
            for (int j = 0; j < itemEachSlotCount + i; ++j)
            {
                itemIds.Add(jackpotInfoList[NGUITools.RandomRange(0, jackpotInfoList.Count - 1)].rewardId);
            }
            jackpotData.Add(new KeyValuePair<int, List<long>>(i, itemIds));
        }

        return jackpotData;
    }

    /// <summary>
    /// 获取随机虚拟轮子数据
    /// </summary>
    public List<KeyValuePair<int, List<long>>> GetJackpotData(long type, long winRewardId = 0)
    {
        // winRewardIds holds the result symbol for each reel. rewardIndex lists the reels still
        // unassigned, so each pass below fills one randomly chosen free reel exactly once.
        List<long> winRewardIds = new List<long>() { 0, 0, 0, 0, 0 };//五条虚拟轮赢取物品配置
        List<int> rewardIndex = new List<int>() { 0, 1, 2, 3, 4 };//五条虚拟轮赢取物品INDEX
        List<KeyValuePair<int, List<long>>> fakeData = GetJackpotFakeData();
        // Works on a copy so removals here leave jackpotInfoList intact. Removing the winning
        // reward's entry keeps the filler picks from repeating it.
        List<CasinoJackpotInfo> jackpotInfos = new List<CasinoJackpotInfo>(jackpotInfoList.ToArray());

        if (winRewardId != 0)
        {
            CasinoJackpotInfo winInfo = jackpotInfos.Find(x =>
            {
                return x.rewardId == winRewardId;
            });
            if (winInfo != null)
                jackpotInfos.Remove(winInfo);
        }

        for (int i = 0; i < JACKPOT_SLOT_COUNT; ++i)
        {
            // This is a position in the remaining rewardIndex list, not a reel number.
            int rewardCount = NGUITools.RandomRange(0, rewardIndex.Count - 1);
            // Any type not matched by these cases leaves every reel's result at 0.
            switch (type)
            {
                case CasinoFunHelper.WinType.NO_WIN://虚拟机输
                    // A random candidate is used only if it already sits on fewer than two reels.
                    // Otherwise that candidate is dropped from the copy and the pass is repeated,
                    // so a losing result never shows the same reward three times.
                    int itemId = NGUITools.RandomRange(0, jackpotInfos.Count - 1);
                    long noWinRewardId = jackpotInfos[itemId].rewardId;
                    List<long> noWinRewardIdList = winRewardIds.FindAll(x => {
                        return x == noWinRewardId;
                    });
                    if ((noWinRewardIdList != null && noWinRewardIdList.Count < 2) ||
                        noWinRewardIdList == null)
                    {
                        winRewardIds[rewardIndex[rewardCount]] = noWinRewardId;
                        rewardIndex.RemoveAt(rewardCount);
                    }
                    else
                    {
                        jackpotInfos.RemoveAt(itemId);
                        i--;
                    }
                    break;
                case CasinoFunHelper.WinType.X1_WIN://一般拉王冠赢得虚拟机
                    // The first three passes put the winning reward on three random reels. The
                    // last two take random candidates, which exclude the winner's entry when it
                    // was found above.
                    if (i <= 2)
                    {
                        winRewardIds[rewardIndex[rewardCount]] = winRewardId;
                    }
                    else
                    {
                        winRewardIds[rewardIndex[rewardCount]] = jackpotInfos[NGUITools.RandomRange(0, jackpotInfos.Count - 1)].rewardId;
                    }
                    rewardIndex.RemoveAt(rewardCount);
                    break;
                case CasinoFunHelper.WinType.X5_WIN://虚拟机赢
                    // All five reels show the winning reward.
                    winRewardIds[rewardIndex[rewardCount]] = winRewardId;
                    rewardIndex.RemoveAt(rewardCount);
                    break;
                case CasinoFunHelper.WinType.JACKPOT_WIN://6w积分赢限时物品
                    // A winRewardId of 0 becomes -1, the blank padding's reward, and that value
                    // goes on all five reels.
                    winRewardId = winRewardId == 0 ? -1 : winRewardId;
                    winRewardIds[rewardIndex[rewardCount]] = winRewardId;
                    rewardIndex.RemoveAt(rewardCount);
                    break;
            }
        }

        for (int i = 0; i < JACKPOT_SLOT_COUNT; ++i)
        {
            KeyValuePair<int, List<long>> data = fakeData.Find(x =>
            {
                return x.Key == i;
            });

            // The list inside the pair is the same object held in jackpotData, so adding the
            // result makes it the last symbol of reel i. The pair is then removed and added back,
            // and the sort below restores reel order 0 to 4.
            List<long> tempList = data.Value;
            tempList.Add(winRewardIds[i]);
            fakeData.Remove(data);
            fakeData.Add(new KeyValuePair<int, List<long>>(i, tempList));
        }

        fakeData.Sort((a, b) =>
        {
            return a.Key.CompareTo(b.Key);
        });

        return fakeData;
    }
}
