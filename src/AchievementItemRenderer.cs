/*
 * Renders one achievement row. SetData stores an id and builds the row from the config entry, its
 * group entry and the runtime record. While the reward is unclaimed, the row subscribes to a
 * per-second tick that refreshes the stars, the progress and the claim button; once claimed, it
 * switches to a finished look. OnClaimHandler queues the reward icons and sends the collect
 * request. On success it plays the collection animation and calls OnResortHandler so the owning
 * list can re-sort.
 */
using System;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

/// <summary>
/// 成就item界面
/// </summary>
public class AchievementItemRenderer : MonoBehaviour
{
    public System.Action OnResortHandler;
    public QuestIconRenderer icon;
    /// <summary>
    /// Working id set by SetData; the public AchievementId is only updated from it inside UpdateUI.
    /// </summary>
    private long achievementid;
    public long AchievementId { get; private set; }
    public long GroupId { get; private set; }
    public UILabel achievementName;
    public UILabel desc;
    public UIButton claim;
    public UIProgressBar progressValue;
    public UILabel progressContent;
    public UILabel rewardCount;
    public GameObject finishGo;
    public GameObject rewards;
    public StarGroup stars;
    public Icon rewardItemIcon;
    public UILabel lordTitleTip;


    public void SetData(long id)
    {
        achievementid = id;
        UpdateUI();
    }

    /// <summary>
    /// change elements and make the Ui ready
    /// </summary>
    void UpdateUI()
    {
        AchievementInfo achievementData = ConfigManager.inst.DB_Achievement.GetData(achievementid);
        AchievementMainInfo mainInfo = ConfigManager.inst.DB_AchievementMain.GetData(achievementData.GroupID);

        AchievementId = achievementid;
        GroupId = achievementData.GroupID;
        BasePresent present = Utils.GetBasePresentByID(achievementid);
        present.Refresh();
        // The progress text is split on '/' and the part after it is taken as the target, so
        // "3/10" gives "10". Text without '/' leaves the target empty.
        string value = present.GetProgressContent();
        string[] values = value.Split('/');
        string showValue = string.Empty;
        if (values.Length > 1)
            showValue = values[1];

        // A target of "1" is replaced by the configured Value when that is larger, so "0/1" with
        // Value 500 shows "500".
        if (showValue == "1" && achievementData.Value>1)
        {
            // Special case
            showValue = achievementData.Value.ToString();
        }

        icon.SetData(achievementid);
        achievementName.text = ScriptLocalization.Get(mainInfo.LocName, true);
        var paras = new System.Collections.Generic.Dictionary<string, string>();
        paras.Add("1", showValue);
        if (mainInfo.Category == "equip")
        {
            // Everything after the first '=' in the formula picks a localized equip color, passed
            // as parameter "2"; for "x=4" the key is "equip_color_4". Without '=', the parameter
            // is left out.
            int idx = achievementData.Formula.IndexOf('=');
            if (idx > -1)
            {
                string vv = achievementData.Formula.Substring(idx+1, achievementData.Formula.Length - (idx + 1));
                string key = "equip_color_" + vv;
                vv = ScriptLocalization.Get(key, true);
                paras.Add("2", vv);
            }
        }

        desc.text = ScriptLocalization.GetWithPara(mainInfo.LocDesc, paras, true);

        rewardCount.text = achievementData.ItemCount.ToString();

        AchievementInfo itemData = ConfigManager.inst.DB_Achievement.GetLordItemAchievementInfo(achievementData);
        // The lord item reward shows only if a lord item info exists, names a positive item, and
        // its Star is at least this achievement's Star.
        if (itemData != null && itemData.Lord_Item > 0 && itemData.Star >= achievementData.Star)
        {
            var itemInfo = ConfigManager.inst.DB_Items.GetItem(itemData.Lord_Item);
            var data = new IconData(itemInfo.ImagePath,new string[] { itemData.LordItemCount.ToString() });
            data.Data = itemData.Lord_Item;
            rewardItemIcon.gameObject.SetActive(true);
            rewardItemIcon.StopAutoFillName();
            rewardItemIcon.StartAutoTip();
            rewardItemIcon.FeedData(data);

            var para = new Dictionary<string, string>();
            para.Add("0", itemData.Star.ToString());
            lordTitleTip.text = ScriptLocalization.GetWithPara("achievement_star_reward_subtitle", para, true);
        }
        else
        {
            rewardItemIcon.gameObject.SetActive(false);
        }


        var item = DB.DBManager.inst.DB_Achievements.Get(achievementid);
        if (!item.IsClaim)
        {
            NGUITools.SetActive(rewards, true);
            NGUITools.SetActive(finishGo, false);
            RefreshProgress();

            // Removing before adding keeps repeated SetData calls on one row from subscribing
            // Process twice to the per-second event.
            RemoveEventHandler();
            AddEventHandler();
        }
        else
        {
            RemoveEventHandler();
            FinishHandler();
        }
    }

    public void OnClaimHandler()
    {
        // Stops the per-second refresh and hides the rewards before the request is sent.
        RemoveEventHandler();
        NGUITools.SetActive(rewards, false);
        // The animator's list is emptied, then gets one entry for the main item and one for the
        // lord item, each only when its id is positive.
        RewardsCollectionAnimator.Instance.Clear();
        AchievementInfo info = ConfigManager.inst.DB_Achievement.GetData(achievementid);
        if (info.Item_ID > 0)
        {
            long itemId = info.Item_ID;
            int itemCount = info.ItemCount;
            ItemStaticInfo staticInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
            ItemRewardInfo.Data item = new ItemRewardInfo.Data();
            item.count = itemCount;
            item.icon = staticInfo.ImagePath;
            RewardsCollectionAnimator.Instance.items.Add(item);
        }

        if ( info.Lord_Item > 0)
        {
            long itemId = info.Lord_Item;
            int itemCount = info.LordItemCount;
            ItemStaticInfo staticInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
            ItemRewardInfo.Data item = new ItemRewardInfo.Data();
            item.count = itemCount;
            item.icon = staticInfo.ImagePath;
            RewardsCollectionAnimator.Instance.items.Add(item);
        }

        RequestManager.inst.SendRequest("Achievement:collectReward", Utils.Hash(
            "city_id", PlayerData.inst.cityId, "achievement_id", achievementid),
            (ret, data) =>
            {
                if (ret)
                {
                    AudioManager.Instance.PlaySound("sfx_claim", false);
                    RewardsCollectionAnimator.Instance.CollectItems(false);

                    // Lets the owning list re-sort now that this row's state has changed.
                    if (OnResortHandler != null)
                        OnResortHandler();
                }
            }, true);
    }

    /// <summary>
    /// A disabled row stops ticking. Nothing in this class subscribes again on enable, so the next
    /// SetData restarts the refresh.
    /// </summary>
    private void OnDisable()
    {
        RemoveEventHandler();
    }

    public void Clear()
    {
        RemoveEventHandler();
    }

    void AddEventHandler()
    {
        // Subscribes only once the engine reports ready; otherwise the row keeps its current
        // snapshot until the next SetData.
        if (GameEngine.IsReady())
        {
            Oscillator.Instance.secondEvent += Process;
        }
    }


    void Process(int tiem)
    {
        RefreshProgress();
    }

    void RemoveEventHandler()
    {
        // Skips removal when no oscillator instance is available, so teardown does not need one to
        // exist.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= Process;
        }
    }

    /// <summary>
    /// finish
    /// </summary>
    void FinishHandler()
    {
        AchievementData item = DBManager.inst.DB_Achievements.Get(achievementid);
        // A claimed achievement shows all stars lit.
        stars.SetCount(item.MaxStarCount, item.MaxStarCount);
        NGUITools.SetActive(claim.gameObject, false);
        NGUITools.SetActive(rewards, false);   
        NGUITools.SetActive(finishGo, true);
        BasePresent present = item.Present;
        if (present != null)
        {
            progressValue.value = present.GetProgressBarValue();
            progressContent.text = present.GetProgressContent();
        }
    }

    /// <summary>
    /// update progress
    /// </summary>
    void RefreshProgress()
    {
        AchievementData item = DBManager.inst.DB_Achievements.Get(achievementid);
        // A claim seen during ticking switches the row to the finished look and stops further
        // ticks.
        if (item.IsClaim)
        {
            RemoveEventHandler();
            FinishHandler();
        }
        else
        {
            AchievementInfo data = ConfigManager.inst.DB_Achievement.GetData(achievementid);
            stars.SetCount(item.CurrentStarCount, item.MaxStarCount);
            if (item != null)
            {
                rewardCount.text = data.ItemCount.ToString();
                BasePresent present = item.Present;
                if (present != null)
                {
                    progressValue.value = present.GetProgressBarValue();
                    progressContent.text = present.GetProgressContent();

                    // The claim button is visible exactly while the present reports finished.
                    NGUITools.SetActive(claim.gameObject, present.IsFinish);
                    if (present.IsFinish)
                    {
                        present.Refresh();
                       // Repositions the parent grid so the row moves to its new sort place; the
                       // row's parent must carry a UIGrid.
                       transform.parent.gameObject.GetComponent<UIGrid>().Reposition();
                        
                    }
                }
            }
        }
    }
}
