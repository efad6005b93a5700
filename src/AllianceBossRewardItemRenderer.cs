/*
 * Fills one rank-reward row: a title, a subtitle with the rank, and icons. `UpdateUI` builds an
 * ordered table with alliance fund at key 0, honor at key 1 and item rewards from key 2. Each
 * amount is the boss reward scaled by this rank's ratio and truncated to long. Entries that come
 * out empty or non-positive are skipped and the rest are packed into `itemIconInfos` in order.
 * Item icons show tips on click, press and release; fund and honor icons do not.
 */
using System.Collections.Generic;
using UnityEngine;

public class AllianceBossRewardItemRenderer : MonoBehaviour
{
    public class RankRewardPair
    {
        public string rankRewardName;
        public long rankRewardCount;
    }

    [System.Serializable]
    public class IconInfo
    {
        public Icon itemIcon;
        public UILabel itemName;
        public UILabel itemNumber;
    }

    public UILabel title;
    public UILabel subtitle;
    public IconInfo[] itemIconInfos;

    private AllianceBossInfo rankRewardInfo;
    private AllianceBossRankRewardInfo rankRewardRatioInfo;

    /// <summary>
    /// Keys are consecutive from 0, which lets the display loop index it by position.
    /// </summary>
    private Dictionary<int, RankRewardPair> dicRankReward = new Dictionary<int, RankRewardPair>();

    public void SetData(AllianceBossInfo info, AllianceBossRankRewardInfo rankRewardRatioInfo)
    {
        // Null input leaves whatever the row showed before.
        if (info == null || rankRewardRatioInfo == null)
            return;

        this.rankRewardInfo = info;
        this.rankRewardRatioInfo = rankRewardRatioInfo;

        UpdateUI();
    }

    //update ui have to sequence
    //fund -> honor -> rewards
    public void UpdateUI()
    {
        this.title.text = Utils.XLAT("event_ranking_rewards_name");
        this.subtitle.text = string.Format(Utils.XLAT("event_rank_num"), rankRewardRatioInfo.rank);

        // Clearing first keeps repeated calls from hitting duplicate keys in Add; fund 1000 with
        // fundRatio 0.5 gives 500, while a product of 0.9 truncates to 0 and is later skipped.
        dicRankReward.Clear();
        //fund
        dicRankReward.Add(0, new RankRewardPair { rankRewardName = "alliance_fund", rankRewardCount=(long)(rankRewardInfo.fund*rankRewardRatioInfo.fundRatio) });
        //honor
        dicRankReward.Add(1, new RankRewardPair { rankRewardName = "alliance_honor", rankRewardCount=(long)(rankRewardInfo.honor*rankRewardRatioInfo.honorRatio) });
        //rewards
        var rewardInfos = rankRewardInfo.AllRewards;
        // Ratios are looked up by the reward's list position i, so they must line up with
        // `AllRewards`.
        var rewardRatios = rankRewardRatioInfo.GetRewardRatioDic();
        // index starts at 2 because keys 0 and 1 hold fund and honor.
        for (int i = 0, index = 2; i < rewardInfos.Count; i++, index++)
        {
            var reward = rewardInfos[i];
            dicRankReward.Add(index, new RankRewardPair { rankRewardName = $"{reward.internalID}", rankRewardCount=(long)(reward.value*rewardRatios[i])});
        }
        //update item info
        int length = 0;
        // length counts filled slots, so skipped entries leave no gap; `itemIconInfos` needs at
        // least as many slots as shown entries.
        for (int i = 0, lengthMax = dicRankReward.Count; i < lengthMax; i++)
        {
            if (!string.IsNullOrEmpty(dicRankReward[i].rankRewardName) && dicRankReward[i].rankRewardCount > 0)
            {
                IconData iconData = GetIconData(dicRankReward[i].rankRewardName, dicRankReward[i].rankRewardCount);
                itemIconInfos[length].itemIcon.OnIconClickDelegate = OnIconClick;
                itemIconInfos[length].itemIcon.OnIconPressDelegate = OnIconPress;
                itemIconInfos[length].itemIcon.OnIconRelaseDelegate = OnIconRelease;
                itemIconInfos[length].itemIcon.FeedData(iconData);
                itemIconInfos[length].itemName.text = iconData.contents[0];
                // The count is shown with thousands separators.
                itemIconInfos[length].itemNumber.text = Utils.FormatThousands(dicRankReward[i].rankRewardCount.ToString());
                itemIconInfos[length].itemName.transform.parent.gameObject.SetActive(true);
                length++;
            }
        }
    }

    private void OnIconClick(Icon icon)
    {
        IconData itemIconData = icon.data as IconData;
        if (itemIconData != null && itemIconData.Data != null)
        {
            // Only item icons set Data, so clicks on fund or honor icons do nothing.
            long itemId = (long)itemIconData.Data;
            Utils.ShowItemTip(itemId, icon.mBorder.transform);
        }
    }

    private void OnIconPress(Icon icon)
    {
        IconData itemIconData = icon.data as IconData;
        if (itemIconData != null && itemIconData.Data != null)
        {
            long item_id = (long)itemIconData.Data;
            // Press starts a delayed tip and release stops it.
            Utils.DelayShowTip(item_id, icon.mBorder.transform);
        }
    }

    private void OnIconRelease(Icon icon)
    {
        Utils.StopShowItemTip();
    }

    private IconData GetIconData(string item_id, long count)
    {
        IconData iconData = new IconData();
        iconData.contents = new string[2];
        // Fund and honor use a texture path built from their name; any other name is parsed as a
        // numeric item id and looked up in the item config.
        if (item_id.Contains("alliance_fund") || item_id.Contains("alliance_honor"))
        {
            iconData.image = $"Texture/Alliance/{item_id}";
            iconData.contents[0] = Utils.XLAT(item_id.Contains("alliance_fund") ? "id_fund" : "id_honor");
        }
        else
        {
            long itemId = 0;
            DB.DatabaseTools.UpdateData(item_id, ref itemId);
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
            iconData.Data = itemInfo.internalId;
            iconData.image = itemInfo.ImagePath;
            iconData.contents[0] = itemInfo.LocName;
        }
        iconData.contents[1] = count.ToString();
        return iconData;
    }
}
