/*
 * Shows a daily activity chest. It lists the chest's rewards scaled by the current reward factor,
 * shows a blessing tip, and enables the claim button only when the player has enough points and
 * has not opened the chest. Building the rows also fills the shared RewardsCollectionAnimator with
 * the same resources and items, and keeps the scaled lord XP in a field. The claim handler then
 * plays the collection animation, sends the open request and closes. Rows are spawned from a
 * prefab under a table and destroyed on hide; the opener's close callback runs after closing.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class DailyActiveRewardListPopup : UI.Popup
{
    /// <summary>
    /// Passed by the opener: the chest id, plus an optional callback that runs after closing.
    /// </summary>
    public class Parameter : UI.Popup.PopupParameter
    {
        public long reward_id;
        public System.Action onCloseHandler;
    }

    public UILabel title;
    public UIButton claimBt;
    public UITable table;
    public DailyActivyRewardItem rewardItemPrefab;
    public UIScrollView scrollView;
    /// <summary>
    /// Localization keys for the tip and button texts.
    /// </summary>
    private const string NOT_ENOUGH = "tavern_daily_activity_not_enough_points_description";
    private const string QUEST_CLAIM = "quest_claim_reward";
    private const string CLAIMED = "id_claimed";
    private const string SOLDIER_GET = "sanctum_blessing_value_description";
    private long reward_id;
    /// <summary>
    /// Scaled lord XP from CreateRewardItem; OnClaimClickHandler plays the XP animation when it is
    /// nonzero.
    /// </summary>
    private int XPRewrds;
    
    /// <summary>
    /// Rows spawned by GetItem; Clear destroys them.
    /// </summary>
    private List<DailyActivyRewardItem> items = new List<DailyActivyRewardItem>();

    public System.Action onCloseHandler;
    public UILabel normalTip;
    public UILabel buttonTip;

    //------------------------------------------------------------------------------
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter param = orgParam as Parameter;

        // Nothing is built when the parameter is not this type.
        if (param != null)
        {
            reward_id = param.reward_id;
            onCloseHandler = param.onCloseHandler;
            UpdateUI();
            AddEventHandler();
        }
    }

    //------------------------------------------------------------------------------
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Clear();
        RemoveEventHandler();
    }

    //------------------------------------------------------------------------------
    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID);
        // The callback runs after ClosePopup, whether the popup closes through the close button or
        // a claim.
        if (onCloseHandler != null)
        {
            onCloseHandler();
        }
    }

    //------------------------------------------------------------------------------
    private void Clear()
    {
        foreach (DailyActivyRewardItem item in items)
        {
            // Each row is cleared and destroyed rather than kept for reuse, so every show builds
            // new rows.
            item.Clear();
            NGUITools.SetActive(item.gameObject, false);
            Destroy(item.gameObject);
        }

        items.Clear();
    }


    //------------------------------------------------------------------------------
    private void AddEventHandler()
    {

    }

    //------------------------------------------------------------------------------
    private void RemoveEventHandler()
    {

    }

    //------------------------------------------------------------------------------
    private void UpdateUI()
    {
        title.text = ScriptLocalization.Get("tavern_daily_activity_rewards_title", true);
        DailyActiveRewardInfo info = ConfigManager.inst.DB_DailyActivies.GetDailyActiveRewardInfo(reward_id);
        DailyRewardFactor df = ConfigManager.inst.DB_DailyActivies.GetCurrentRewardFactor();
        // The unit statistics row is looked up by the factor's unit level. With no factor or no
        // such row, the blessing tip is hidden.
        Unit_StatisticsInfo unitInfo = df != null ? ConfigManager.inst.DB_Unit_Statistics.GetData(df.unitLevel) : null;
        if (unitInfo != null)
        {
            // The product is floored. The tip appears only when the chest grants blessing, the
            // chapel is not empty and it is below its soft limit. The tip shows the blessing
            // capped at the room left. E.g. blessing 2 times unit blessing 150 gives 300; with a
            // soft limit of 1000 and 800 already held, the tip shows 200.
            long tempBlessing = Mathf.FloorToInt(info.blessing * unitInfo.Blessing);
            long currentChapelBlessing = Utils.FloorToLong(ChapelPayload.Instance.CurrentBlessing);
            if (tempBlessing > 0 && info.blessing > 0 && !ChapelPayload.Instance.IsChapelEmpty && currentChapelBlessing < ChapelPayload.Instance.BlessingSoftLimit)
            {
                normalTip.gameObject.SetActive(true);
                long value = System.Math.Min(tempBlessing,ChapelPayload.Instance.BlessingSoftLimit - currentChapelBlessing);
                Dictionary<string, string> para = new Dictionary<string, string>();
                para.Add("0", value.ToString());
                normalTip.text = ScriptLocalization.GetWithPara(SOLDIER_GET, para, true);
            }
            else
            {
                normalTip.gameObject.SetActive(false);
            }
        }
        else
        {
            normalTip.gameObject.SetActive(false);
        }
        
        // The chest is claimable only when current points reach its required score and it has not
        // been opened. Otherwise the button is disabled and its text says either claimed or how
        // many points are needed.
        if (info.RequrieScore <= DBManager.inst.DB_DailyActives.CurrentPoint)
        {
            claimBt.isEnabled = !DBManager.inst.DB_DailyActives.IsHadOpen(reward_id);
            if (claimBt.isEnabled)
            {
                buttonTip.text = Utils.XLAT(QUEST_CLAIM);
            }
            else
            {
                buttonTip.text = Utils.XLAT(CLAIMED);
            }
        }
        else
        {
            claimBt.isEnabled = false;
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("num", info.RequrieScore.ToString());
            buttonTip.text = ScriptLocalization.GetWithPara(NOT_ENOUGH, para, true);
        }
        
        // Rows must exist before the table repositions and the scroll view resets to its start.
        CreateRewardItem();
        table.repositionNow = true;
        table.Reposition();
        scrollView.ResetPosition();
    }

    //------------------------------------------------------------------------------
    private void CreateRewardItem()
    {
        DailyActiveRewardInfo info = ConfigManager.inst.DB_DailyActivies.GetDailyActiveRewardInfo(reward_id);
        DailyRewardFactor df = ConfigManager.inst.DB_DailyActivies.GetCurrentRewardFactor();
        // Clears the shared animator queue first. Each resource and item shown below is added to
        // it, so a later claim animates exactly what was listed.
        RewardsCollectionAnimator.Instance.Clear();
        if (info.RewardFood > 0)
        {
            int cellfood = info.RewardFood;
            if (df != null)
            {
                // Each amount is the base times its factor, rounded up. E.g. food 100 with factor
                // 1.25 gives 125, and with factor 0.333 gives 34. A zero factor gives 0 and skips
                // the row.
                cellfood = Mathf.CeilToInt(cellfood * df.RewardFoodFactor);
            }
            
            
            if (cellfood > 0)
            {
                DailyActivyRewardItem fq = GetItem();
                fq.SetResource("food", cellfood);
                ResRewardsInfo.Data data = new ResRewardsInfo.Data();
                data.count = cellfood;
                data.rt = ResRewardsInfo.ResType.Food;
                RewardsCollectionAnimator.Instance.Ress.Add(data);
            }
        }
        if (info.RewardWood > 0)
        {
            int celWood = info.RewardWood;
            if (df != null)
            {
                celWood = Mathf.CeilToInt(celWood * df.RewardWoodFactor);
            }
            if (celWood > 0)
            {
                DailyActivyRewardItem wq = GetItem();
                wq.SetResource("wood", celWood);
                ResRewardsInfo.Data data = new ResRewardsInfo.Data();
                data.count = celWood;
                data.rt = ResRewardsInfo.ResType.Wood;
                RewardsCollectionAnimator.Instance.Ress.Add(data);
            }
        }
        if (info.RewardOre > 0)
        {
            int celTire = info.RewardOre;
            if (df != null)
            {
                celTire = Mathf.CeilToInt(celTire * df.RewardOreFactor);
            }
            
            if (celTire > 0)
            {
                DailyActivyRewardItem oq = GetItem();
                oq.SetResource("ore", celTire);
                ResRewardsInfo.Data data = new ResRewardsInfo.Data();
                data.count = celTire;
                data.rt = ResRewardsInfo.ResType.Ore;
                RewardsCollectionAnimator.Instance.Ress.Add(data);
            }
        }
        if (info.RewardSilver > 0)
        {
            int celsil = info.RewardSilver;
            if (df != null)
            {
                celsil = Mathf.CeilToInt(celsil * df.RewardSilverFactor);
            }
            if (celsil > 0)
            {
                DailyActivyRewardItem sq = GetItem();
                sq.SetResource("silver", celsil);
                ResRewardsInfo.Data data = new ResRewardsInfo.Data();
                data.count = celsil;
                data.rt = ResRewardsInfo.ResType.Silver;
                RewardsCollectionAnimator.Instance.Ress.Add(data);
            }
        }
        if (info.RewardLordExp > 0)
        {
            // Lord XP goes into the field rather than the animator lists; the claim handler plays
            // it with CollectXP.
            XPRewrds = info.RewardLordExp;
            if (df != null)
            {
                XPRewrds = Mathf.CeilToInt(XPRewrds * df.RewardLordEXPFactor);
            }
            
            if (XPRewrds > 0)
            {
                DailyActivyRewardItem lxp = GetItem();
                lxp.SetLordEXP(XPRewrds);
            }
        }
        if (info.RewardDragonExp > 0)
        {
            // Dragon XP gets a row, but nothing is queued for the animator.
            int celldx = info.RewardDragonExp;
            if (df != null)
            {
                celldx = Mathf.CeilToInt(celldx * df.RewardDragonEXPFactor);
            }
            
            if (celldx > 0)
            {
                DailyActivyRewardItem dxp = GetItem();
                dxp.SetDragonEXP(celldx);
            }
        }

        if (info.LuckArcherCoin > 0)
        {
            // The archer coin amount is not multiplied by any factor. Its item id comes from the
            // marksman data, and no row is made when that id is zero or less. The row shows the
            // amount rounded up, while the animator gets the raw float.
            float luks = info.LuckArcherCoin;
            int totalArcherCoinIconID = MarksmanPayload.Instance.TempMarksmanData.PropsId;
            if (totalArcherCoinIconID > 0)
            {
                DailyActivyRewardItem mq = GetItem();
                mq.SetItem(totalArcherCoinIconID, Mathf.CeilToInt(luks));
                ItemStaticInfo lst = ConfigManager.inst.DB_Items.GetItem(totalArcherCoinIconID);
                ItemRewardInfo.Data data06 = new ItemRewardInfo.Data();
                data06.count = luks;
                data06.icon = lst.ImagePath;
                RewardsCollectionAnimator.Instance.items.Add(data06);
            }
        }

        if (info.RewardItem1 != 0)
        {
            // Item slots 1 to 4 share one pattern: a nonzero item id, its value times the slot
            // factor rounded up, and a row plus an animator entry when the result is positive.
            float Item1 = info.RewardItemValue1;
            if (df != null)
            {
                Item1 = Mathf.Ceil((float)Item1 * df.RewardItemFactor1);
            }
            
            if (Item1 > 0)
            {
                DailyActivyRewardItem item1Quest = GetItem();
                item1Quest.SetItem(info.RewardItem1, Mathf.CeilToInt(Item1));
                ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(info.RewardItem1);
                ItemRewardInfo.Data data = new ItemRewardInfo.Data();
                data.count = Item1;
                data.icon = itemInfo.ImagePath;
                RewardsCollectionAnimator.Instance.items.Add(data);
            }
        }
        if (info.RewardItem2 != 0)
        {
            float Item2 = info.RewardItemValue2;
            if (df != null)
            {
                Item2 = Mathf.CeilToInt((float)Item2 * df.RewardItemFactor2);
            }
            
            if (Item2 > 0)
            {
                DailyActivyRewardItem item2Quest = GetItem();
                item2Quest.SetItem(info.RewardItem2, Mathf.CeilToInt(Item2));
                ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(info.RewardItem2);
                ItemRewardInfo.Data data = new ItemRewardInfo.Data();
                data.count = Item2;
                data.icon = itemInfo.ImagePath;
                RewardsCollectionAnimator.Instance.items.Add(data);
            }
        }
        if (info.RewardItem3 != 0)
        {
            float Item3 = info.RewardItemValue3;
            if (df != null)
            {
                Item3 = Mathf.CeilToInt((float)Item3 * df.RewardItemFactor3);
            }
            
            if (Item3 > 0)
            {
                DailyActivyRewardItem item3Quest = GetItem();
                item3Quest.SetItem(info.RewardItem3, Mathf.CeilToInt(Item3));
                ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(info.RewardItem3);
                ItemRewardInfo.Data data = new ItemRewardInfo.Data();
                data.count = Item3;
                data.icon = itemInfo.ImagePath;
                RewardsCollectionAnimator.Instance.items.Add(data);
            }
        }
        if (info.RewardItem4 != 0)
        {
            float Item4 = info.RewardItemValue4;
            if (df != null)
            {
                Item4 = Mathf.CeilToInt((float)Item4 * df.RewardItemFactor4);
            }
            
            if (Item4 > 0)
            {
                DailyActivyRewardItem item4Quest = GetItem();
                item4Quest.SetItem(info.RewardItem4, Mathf.CeilToInt(Item4));
                ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(info.RewardItem4);
                ItemRewardInfo.Data data = new ItemRewardInfo.Data();
                data.count = Item4;
                data.icon = itemInfo.ImagePath;
                RewardsCollectionAnimator.Instance.items.Add(data);
            }
        }
    }

    /// <summary>
    /// Spawns a row from the prefab under the table, records it for Clear, and activates it.
    /// </summary>
    private DailyActivyRewardItem GetItem()
    {
        GameObject ng = NGUITools.AddChild(table.gameObject, rewardItemPrefab.gameObject);
        DailyActivyRewardItem item = ng.GetComponent<DailyActivyRewardItem>();
        items.Add(item);
        NGUITools.SetActive(ng, true);
        return item;
    }

    public void OnClaimClickHandler()
    {
        // The animations play from the queues CreateRewardItem built, before the request is sent.
        // No callback is passed to SendRequest, so nothing here waits for the server's answer.
        RewardsCollectionAnimator.Instance.CollectItems(false);
        RewardsCollectionAnimator.Instance.CollectResource(false);
        if (XPRewrds != 0)
        {
            RewardsCollectionAnimator.Instance.CollectXP(XPRewrds);
        }
        
        Hashtable postData = new Hashtable();
        // The chest is identified to the server by reward_id, sent as chest_id.
        postData.Add("chest_id", reward_id);
        RequestManager.inst.SendRequest("Quest:openDailyChest", postData);
        AudioManager.Instance.PlaySound("sfx_city_daily_activity_reward", false);
        // Closing also runs the opener's callback.
        OnCloseHandler(); 
    }
}
