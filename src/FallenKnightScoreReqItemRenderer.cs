/*
 * Shows one score requirement tier. It labels the tier number and the required individual and
 * alliance points, colours each requirement green with a tick when the stored score meets it or
 * red with a cross otherwise, and shows the achieved result only when both requirements are met.
 * Rewards are collected and packed into icon slots the same way as in the rank reward renderer,
 * except that counts are kept as strings and parsed for filtering. Tip handlers work as there:
 * only rewards that carry an item ID respond.
 */
using UnityEngine;
using System.Collections.Generic;

public class FallenKnightScoreReqItemRenderer : MonoBehaviour
{
    [System.Serializable]
    public class IconInfo
    {
        public Icon itemIcon;
        public UILabel itemName;
        public UILabel itemNumber;
    }

    // Rank Reward Pair
    public class RankRewardPair
    {
        public string rankRewardName;
        /// <summary>
        /// Counts are text here. Fund and honor are converted to strings, and the six configured
        /// values are stored as they are.
        /// </summary>
        public string rankRewardCount;
    }

    // Data
    private FallenKnightScoreReqInfo scoreReqInfo;
    /// <summary>
    /// Both scores are stored by SetData and compared against the tier's requirements in UpdateUI.
    /// </summary>
    private long individualScore;
    private long allianceScore;
    private Dictionary<int, RankRewardPair> dicScoreReqInfo = new Dictionary<int, RankRewardPair>();

    // UI
    public UILabel rankRewardNum;
    public UILabel individualPointsReq;
    public UILabel alliancePointsReq;
    public UILabel resultAchieved;
    public UILabel resultUnachieved;
    public GameObject tickIcon1;
    public GameObject tickIcon2;
    public GameObject crossIcon1;
    public GameObject crossIcon2;
    public IconInfo[] itemIconInfos;


    public void SetData(FallenKnightScoreReqInfo info, long selfScore, long allianceScore)
    {
        this.scoreReqInfo = info;
        this.individualScore = selfScore;
        this.allianceScore = allianceScore;
        UpdateUI();
    }

    public void UpdateUI()
    {
        // The tier number shown comes from the score table's ID for this info.
        rankRewardNum.text = string.Format(Utils.XLAT("event_fallen_knight_points_reward"),ConfigManager.inst._DB_FallenKnightScoreReq.GetScoreInfoId(this.scoreReqInfo));
        individualPointsReq.text = string.Format(Utils.XLAT("event_fallen_knight_required_player_points"), scoreReqInfo.IndividualReqScore);
        alliancePointsReq.text = string.Format(Utils.XLAT("event_fallen_knight_required_alliance_points"), scoreReqInfo.AllianceReqScore);

        // Equality counts as met: a score of 1000 against a requirement of 1000 gets green and the
        // tick.
        if (individualScore >= scoreReqInfo.IndividualReqScore)
        {
            individualPointsReq.color = Color.green;
            tickIcon1.gameObject.SetActive(true);
        }
        else
        {
            individualPointsReq.color = Color.red;
            // This method only switches icons and result labels on and never turns the opposite
            // one off.
            crossIcon1.SetActive(true);
        }

        if (allianceScore >= scoreReqInfo.AllianceReqScore)
        {
            alliancePointsReq.color = Color.green;
            tickIcon2.SetActive(true);
        }
        else
        {
            alliancePointsReq.color = Color.red;
            crossIcon2.SetActive(true);
        }

        // Achieved needs both the individual and the alliance requirement; otherwise the
        // unachieved label is shown.
        if (individualScore >= scoreReqInfo.IndividualReqScore && allianceScore >= scoreReqInfo.AllianceReqScore)
        {
            resultAchieved.gameObject.SetActive(true);
        }
        else
        {
            resultUnachieved.gameObject.SetActive(true);
        }

        dicScoreReqInfo.Clear();
        dicScoreReqInfo.Add(0,new RankRewardPair() { rankRewardName = "alliance_fund", rankRewardCount = scoreReqInfo.RewardFund.ToString() });
        dicScoreReqInfo.Add(1,new RankRewardPair() { rankRewardName = "alliance_honor", rankRewardCount = scoreReqInfo.RewardHonor.ToString() });
        dicScoreReqInfo.Add(2, new RankRewardPair() { rankRewardName = scoreReqInfo.RankReward_1, rankRewardCount = scoreReqInfo.RankRewardValue_1 });
        dicScoreReqInfo.Add(3, new RankRewardPair() { rankRewardName = scoreReqInfo.RankReward_2, rankRewardCount = scoreReqInfo.RankRewardValue_2 });
        dicScoreReqInfo.Add(4, new RankRewardPair() { rankRewardName = scoreReqInfo.RankReward_3, rankRewardCount = scoreReqInfo.RankRewardValue_3 });
        dicScoreReqInfo.Add(5, new RankRewardPair() { rankRewardName = scoreReqInfo.RankReward_4, rankRewardCount = scoreReqInfo.RankRewardValue_4 });
        dicScoreReqInfo.Add(6, new RankRewardPair() { rankRewardName = scoreReqInfo.RankReward_5, rankRewardCount = scoreReqInfo.RankRewardValue_5 });
        dicScoreReqInfo.Add(7, new RankRewardPair() { rankRewardName = scoreReqInfo.RankReward_6, rankRewardCount = scoreReqInfo.RankRewardValue_6 });
        int i = 0;
        int index = 0;
        for (; i < dicScoreReqInfo.Count; i++)
        {
            long count = 0;
            // The count text is parsed only to decide whether to skip. "0" is skipped, while "250"
            // is shown.
            DB.DatabaseTools.UpdateData(dicScoreReqInfo[i].rankRewardCount, ref count);
            if (string.IsNullOrEmpty(dicScoreReqInfo[i].rankRewardName) ||count<=0)
            {
                continue;
            }
            // The unparsed text is passed on, so contents[1] and the number label show the count
            // string as configured.
            IconData data = GetIconData(dicScoreReqInfo[i].rankRewardName, dicScoreReqInfo[i].rankRewardCount);
            itemIconInfos[index].itemIcon.OnIconClickDelegate = OnIconClick;
            itemIconInfos[index].itemIcon.OnIconPressDelegate = OnIconPress;
            itemIconInfos[index].itemIcon.OnIconRelaseDelegate = OnIconRelease;
            itemIconInfos[index].itemIcon.FeedData(data);
            itemIconInfos[index].itemName.text = data.contents[0];
            itemIconInfos[index].itemNumber.text = Utils.FormatThousands(dicScoreReqInfo[i].rankRewardCount.ToString());
            itemIconInfos[index].itemName.transform.parent.gameObject.SetActive(true);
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
            Utils.DelayShowTip(internalId, icon.mBorder);
        }
    }

    void OnIconRelease(Icon icon)
    {
        Utils.StopShowItemTip();
    }

    private IconData GetIconData(string item_id ,string count)
    {
        IconData data = new IconData();
        data.contents = new string[2];
        if (item_id.Contains("alliance_fund") || item_id.Contains("alliance_honor"))
        {
            data.image = "Texture/Alliance/" + item_id;
            data.contents[0] = Utils.XLAT(item_id.Contains("alliance_fund") ? "id_fund" : "id_honor");
        }
        else
        {
            long id = 0;
            DB.DatabaseTools.UpdateData(item_id, ref id);
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(id);
            data.image = itemInfo.ImagePath;
            data.contents[0] = itemInfo.LocName;
            data.Data = itemInfo.internalId;
        }
        // The count string is stored as given, unlike the rank reward renderer, which converts a
        // long.
        data.contents[1] = count;
        return data;
    }

}
