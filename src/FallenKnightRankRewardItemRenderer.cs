/*
 * Shows one rank bracket's rewards. The title depends on the rank type, and the subtitle shows
 * either a single rank or a range. It collects eight name/count pairs in a fixed order (alliance
 * fund, alliance honor, then six configured rewards) and packs the valid ones into the leading
 * icon slots. Icon click and press show an item tip only for rewards that carry an item ID, and
 * release stops the tip.
 */
using UnityEngine;
using System.Collections.Generic;

public class FallenKnightRankRewardItemRenderer : MonoBehaviour
{
    [System.Serializable]
    public class IconInfo
    {
        public Icon itemIcon;
        public UILabel itemName;
        public UILabel itemNumber;
    }

    // Rank Reward Pair
    public class RankRewardPair {
        public string rankRewardName;
        public long rankRewardCount;
    }

    // UI
    public UILabel title;
    public UILabel subtitle;
    public IconInfo[] itemIconInfos;

    private FallenKnightRankRewardInfo rankRewardInfo;
    /// <summary>
    /// Rebuilt on every UpdateUI with keys 0 to 7 in order, so the loop can read it by its counter.
    /// </summary>
    private Dictionary<int, RankRewardPair> dicRankReward = new Dictionary<int, RankRewardPair>();

    public void SetData(FallenKnightRankRewardInfo info)
    {
        this.rankRewardInfo = info;
        UpdateUI();
    }

    public void UpdateUI()
    {
        // 如果排名类型是 0 显示联盟排名
        if(rankRewardInfo.Type == (int)ConfigFallenKnightRankReward.RankType.AllianceRank)
        {
            title.text = Utils.XLAT("event_fallen_knight_alliance_points_ranking_subtitle");
        }
        else
        {
            title.text = Utils.XLAT("event_fallen_knight_individual_ranking_subtitle");
        }

        // 排名
        if (rankRewardInfo.RankMin == rankRewardInfo.RankMax)
        {
            // Equal min and max show a single rank; otherwise a range is shown.
            subtitle.text = string.Format(Utils.XLAT("event_rank_num"),rankRewardInfo.RankMin);
        }
        else
        {
            // The prefixed "{0}" takes the empty string, so the localized text gets RankMin as {1}
            // and RankMax as {2}.
            subtitle.text = string.Format("{0}" + Utils.XLAT("event_ranks_between_num"), string.Empty, rankRewardInfo.RankMin, rankRewardInfo.RankMax);
        }
        dicRankReward.Clear();
        dicRankReward.Add(0,new RankRewardPair() { rankRewardName = "alliance_fund", rankRewardCount = rankRewardInfo.Fund });
        dicRankReward.Add(1,new RankRewardPair() { rankRewardName = "alliance_honor", rankRewardCount = rankRewardInfo.Honor });
        dicRankReward.Add(2, new RankRewardPair() { rankRewardName = rankRewardInfo.RankReward_1, rankRewardCount = rankRewardInfo.RankRewardValue_1 });
        dicRankReward.Add(3, new RankRewardPair() { rankRewardName = rankRewardInfo.RankReward_2, rankRewardCount = rankRewardInfo.RankRewardValue_2 });
        dicRankReward.Add(4, new RankRewardPair() { rankRewardName = rankRewardInfo.RankReward_3, rankRewardCount = rankRewardInfo.RankRewardValue_3 });
        dicRankReward.Add(5, new RankRewardPair() { rankRewardName = rankRewardInfo.RankReward_4, rankRewardCount = rankRewardInfo.RankRewardValue_4 });
        dicRankReward.Add(6, new RankRewardPair() { rankRewardName = rankRewardInfo.RankReward_5, rankRewardCount = rankRewardInfo.RankRewardValue_5 });
        dicRankReward.Add(7, new RankRewardPair() { rankRewardName = rankRewardInfo.RankReward_6, rankRewardCount = rankRewardInfo.RankRewardValue_6 });
        int i = 0;
        int index = 0;
        for (; i < dicRankReward.Count; i++)
        {
            // A reward with no name or a count of 0 or less is skipped, and index moves only for
            // shown rewards. For example, fund 0, honor 50 and one item put honor in slot 0 and
            // the item in slot 1. itemIconInfos needs one slot per valid reward.
            if (string.IsNullOrEmpty(dicRankReward[i].rankRewardName) || dicRankReward[i].rankRewardCount <= 0)
            {
                continue;
            }
            IconData data = GetIconData(dicRankReward[i].rankRewardName, dicRankReward[i].rankRewardCount);
            itemIconInfos[index].itemIcon.FeedData(data);
            itemIconInfos[index].itemIcon.OnIconClickDelegate = OnIconClick;
            itemIconInfos[index].itemIcon.OnIconPressDelegate = OnIconPress;
            itemIconInfos[index].itemIcon.OnIconRelaseDelegate = OnIconRelease;
            itemIconInfos[index].itemName.text = data.contents[0];
            itemIconInfos[index].itemNumber.text = Utils.FormatThousands(dicRankReward[i].rankRewardCount.ToString());
            itemIconInfos[index].itemName.transform.parent.gameObject.SetActive(true);
            // Fund and honor icons have no Data, so they get the default background and ignore the
            // tip handlers.
            if (data.Data == null)
            {
                itemIconInfos[index].itemIcon.LoadDefaultBackgroud();
            }
            index++;
        }
    }

    void OnIconClick(Icon icon)
    {
        IconData data = icon.data as IconData;
        if (data != null && data.Data != null)
        {
            long internalId = (long) data.Data;
            Utils.ShowItemTip(internalId, icon.mBorder);
        }
    }

    void OnIconPress(Icon icon)
    {
        IconData data = icon.data as IconData;
        if (data != null && data.Data != null)
        {
            long internalId = (long) data.Data;
            // A press starts a delayed tip, and release cancels it through StopShowItemTip.
            Utils.DelayShowTip(internalId, icon.mBorder);
        }
    }

    void OnIconRelease(Icon icon)
    {
        Utils.StopShowItemTip();
    }

    private IconData GetIconData(string item_id, long count)
    {
        IconData data = new IconData();
        data.contents = new string[2];
        // The match is a substring check. Any name containing "alliance_fund" uses the texture
        // "Texture/Alliance/" plus the name and the localized "id_fund" text.
        if (item_id.Contains("alliance_fund") || item_id.Contains("alliance_honor"))
        {
            data.image = "Texture/Alliance/" + item_id;
            data.contents[0] = Utils.XLAT(item_id.Contains("alliance_fund") ? "id_fund" : "id_honor");
        }
        else
        {
            long id = 0;
            // Any other name is converted to a numeric ID and looked up in the item table, which
            // supplies the image, the display name and Data.
            DB.DatabaseTools.UpdateData(item_id, ref id);
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(id);
            data.image = itemInfo.ImagePath;
            data.contents[0] = itemInfo.LocName;
            data.Data = itemInfo.internalId;
        }
        data.contents[1] = count.ToString();
        return data;
    }
}
