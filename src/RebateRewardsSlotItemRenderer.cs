/*
 * Renders one reward-step row in the rebate dialog. It picks which of the recharge, collect and
 * collected buttons shows, fills a fixed set of slots with the reward items, and writes the step
 * description. Collecting sends the step to the server and decodes the reply into the payload. It
 * then calls the dialog's OnCollectHandler, plays the collect animation and refreshes this row.
 * Item presses show tooltips, after OnItemClickHandler lets the dialog hide every row's tip panel.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class RebateRewardsSlotItemRenderer : MonoBehaviour
{
    /// <summary>
    /// A 16:9 design aspect ratio (16 / 9 ≈ 1.7777778).
    /// </summary>
    private const float DEFAULT_DESIGN_RATIO = 1.7777778f;
    /// <summary>
    /// Horizontal distance from a clicked item to the tip panel placed by ShowItemTips.
    /// </summary>
    private const float tipPositionOffset = 282;

    public UILabel slotItemDesc;
    public UIButton rechargeBtn;
    public UIButton collectBtn;
    public UIButton collectedBtn;

    public UILabel tipName;
    public UILabel tipDetails;

    public ItemInfo[] rewardsInfo;

    /// <summary>
    /// Public delegate fields that the dialog sets with -= then +=, so a pooled row never holds a
    /// handler twice.
    /// </summary>
    public Action OnCollectHandler;
    public Action OnItemClickHandler;

    private RebateByRechargeRewards rebateRewards;

    [Serializable]
    public class ItemInfo
    {
        public UITexture backgroud;
        public UITexture itemTexture;
        public UILabel itemCount;
        public Transform border;
        public GameObject itemEffect;
    }

    public void SetData(RebateByRechargeRewards rebateRewards)
    {
        this.rebateRewards = rebateRewards;
        UpdateUI();
    }

    void UpdateUI()
    {
        if (rebateRewards == null)
        {
            return;
        }

        // Exactly one button shows: collected if the step is collected, collect if the recharge
        // total reaches the target, and recharge otherwise.
        if (rebateRewards.Rebated)
        {
            NGUITools.SetActive(rechargeBtn.gameObject, false);
            NGUITools.SetActive(collectBtn.gameObject, false);
            NGUITools.SetActive(collectedBtn.gameObject, true);
        }
        else if (RebateByRechargePayload.Instance.RechargedAmount >= rebateRewards.TargetRechargeAmount)
        {
            NGUITools.SetActive(rechargeBtn.gameObject, false);
            NGUITools.SetActive(collectBtn.gameObject, true);
            NGUITools.SetActive(collectedBtn.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(rechargeBtn.gameObject, true);
            NGUITools.SetActive(collectBtn.gameObject, false);
            NGUITools.SetActive(collectedBtn.gameObject, false);
        }

        for (int i = 0; i < rewardsInfo.Length; i++)
        {
            // Every slot is hidden first and shown again only when a reward fills it, so slots
            // used by a previous step stay hidden. Rewards beyond the slot count are not shown.
            NGUITools.SetActive(rewardsInfo[i].itemTexture.transform.parent.gameObject, false);

            if (i < rebateRewards.rewardItemInfoList.Count)
            {
                RebateByRechargeRewards.RewardItemInfo rewardInfo = rebateRewards.rewardItemInfoList[i];
                if (rewardInfo != null)
                {
                    rewardsInfo[i].itemCount.text = rewardInfo.rewardItemCount.ToString();

                    ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(rewardInfo.rewardItemId);

                    if (itemInfo != null)
                    {
                        BuilderFactory.Instance.HandyBuild(rewardsInfo[i].itemTexture, itemInfo.ImagePath, null);
                        Utils.SetItemBackground(rewardsInfo[i].backgroud, itemInfo.internalId);
                    }
                    else
                    {
                        // An item id missing from the item table gets the normal background, and
                        // no icon is loaded.
                        Utils.SetItemNormalBackground(rewardsInfo[i].backgroud, 0);
                    }

                    NGUITools.SetActive(rewardsInfo[i].itemTexture.transform.parent.gameObject, true);

                    if (rewardInfo.hasSpecialEffect)
                    {
                        NGUITools.SetActive(rewardsInfo[i].itemEffect, true);
                        UpdateParticleScale(rewardsInfo[i].itemEffect, rewardsInfo[i].itemTexture);
                    }
                }
            }
        }

        // The description format receives the step number first, then the target amount.
        slotItemDesc.text = string.Format(Utils.XLAT("event_topup_rewards_reward_description"), rebateRewards.Step, rebateRewards.TargetRechargeAmount);
    }

    public void OnCollectBtnPressed()
    {
        Hashtable postData = new Hashtable();
        // Without reward data the request goes out with an empty table.
        if (rebateRewards != null)
        {
            postData.Add("step", rebateRewards.Step);
        }

        MessageHub.inst.GetPortByAction("PaymentReturn:gainPaymentReturnRewards").SendRequest(postData, (ret, orgData) =>
        {
            if (ret)
            {
                // Decoding before OnCollectHandler lets the dialog redraw the bar from the updated
                // collected flags. This path raises no OnRebateDataChanged, so other rows keep
                // their current state.
                RebateByRechargePayload.Instance.Decode(orgData as System.Collections.Hashtable);

                if (OnCollectHandler != null)
                {
                    OnCollectHandler();
                }
                ShowCollectEffect();
                UpdateUI();
            }
        }, true);
    }

    public void OnRechargeBtnPressed()
    {
        OperationTrace.TraceClickGetMoreButton(this.name);
        Utils.ShowIAPStore();
    }

    /// <summary>
    /// Shows a delayed tooltip anchored at the slot border. clickedIndex must be below both the
    /// reward count and the slot count, or an indexer throws.
    /// </summary>
    public void OnRewardItemPressDown(int clickedIndex)
    {
        if (rebateRewards != null && rebateRewards.rewardItemInfoList != null)
        {
            RebateByRechargeRewards.RewardItemInfo rewardInfo = rebateRewards.rewardItemInfoList[clickedIndex];
            if (rewardInfo != null)
            {
                ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(rewardInfo.rewardItemId);
                if (itemInfo != null)
                {
                    Utils.DelayShowTip(itemInfo.internalId, rewardsInfo[clickedIndex].border);
                }
            }
        }
    }
    /// <summary>
    /// Cancels a tooltip that a press-down showed or has pending.
    /// </summary>
    public void OnRewardItemRelese()
    {
        Utils.StopShowItemTip();
    }

    public void OnRewardItemPressed(int clickedIndex)
    {
        // Called first so the dialog hides every row's tip panel before this tooltip appears.
        if (OnItemClickHandler != null)
        {
            OnItemClickHandler();
        }

        if (rebateRewards != null && rebateRewards.rewardItemInfoList != null)
        {
            RebateByRechargeRewards.RewardItemInfo rewardInfo = rebateRewards.rewardItemInfoList[clickedIndex];
            if (rewardInfo != null)
            {
                ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(rewardInfo.rewardItemId);
                if (itemInfo != null)
                {
                    Utils.ShowItemTip(itemInfo.internalId, rewardsInfo[clickedIndex].border);
                }
            }
        }
    }

    /// <summary>
    /// Places the tip panel 282 units to the right of the clicked slot and restarts the hide
    /// coroutine, so each show gets a fresh three seconds. Stopping by name only stops a coroutine
    /// that was started by name, as this one is.
    /// </summary>
    void ShowItemTips(int index)
    {
        Vector3 clickedItemPosition = rewardsInfo[index].itemTexture.transform.parent.localPosition;
        tipName.transform.parent.localPosition = new Vector3(clickedItemPosition.x + tipPositionOffset, clickedItemPosition.y, clickedItemPosition.z);
        NGUITools.SetActive(tipName.transform.parent.gameObject, true);

        StopCoroutine("HideItemTips");
        StartCoroutine("HideItemTips");
    }

    IEnumerator HideItemTips()
    {
        yield return new WaitForSeconds(3f);
        NGUITools.SetActive(tipName.transform.parent.gameObject, false);
    }

    /// <summary>
    /// Returns the screen aspect relative to 16:9, capped at 1. Example: a 4:3 screen gives 1.3333
    /// / 1.7778 = 0.75; any screen as wide as 16:9 or wider gives 1.
    /// </summary>
    float AdjustResolution()
    {
        float ratio = (float)Screen.width / Screen.height;
        float adjustRatio = ratio / DEFAULT_DESIGN_RATIO;
        if (ratio >= DEFAULT_DESIGN_RATIO)
        {
            adjustRatio = 1f;
        }
        return adjustRatio;
    }

    void UpdateParticleScale(GameObject obj, UIWidget refer)
    {
        float adjustRatio = AdjustResolution();

        // Shifts the effect left by the slot width times (ratio − 1) over the design ratio, and
        // scales it by the ratio. Example: width 100 and ratio 0.75 give x = 100 × (−0.25) /
        // 1.7778 ≈ −14.06 and a scale of 0.75.
        obj.transform.localPosition = new Vector3(refer.width * (adjustRatio - 1) / DEFAULT_DESIGN_RATIO, obj.transform.localPosition.y, obj.transform.localPosition.z);
        obj.transform.localRotation = UnityEngine.Quaternion.identity;
        obj.transform.localScale = new Vector3(adjustRatio, adjustRatio, adjustRatio);
        ParticleScaler particleScaler = obj.GetComponent<ParticleScaler>();
        if (particleScaler != null)
        {
            particleScaler.particleScale = adjustRatio;
            particleScaler.alsoScaleGameobject = true;
        }
    }

    void ShowCollectEffect()
    {
        if (rebateRewards == null)
        {
            return;
        }

        // Clears the shared animator's item list first, so only this step's rewards are animated.
        RewardsCollectionAnimator.Instance.Clear();

        for (int i = 0; i < rebateRewards.rewardItemInfoList.Count; i++)
        {
            RebateByRechargeRewards.RewardItemInfo rewardInfo = rebateRewards.rewardItemInfoList[i];
            if (rewardInfo != null)
            {
                ItemStaticInfo itemConfigInfo = ConfigManager.inst.DB_Items.GetItem(rewardInfo.rewardItemId);

                ItemRewardInfo.Data itemReward = new ItemRewardInfo.Data();
                itemReward.count = rewardInfo.rewardItemCount;
                itemReward.icon = itemConfigInfo.ImagePath;

                RewardsCollectionAnimator.Instance.items.Add(itemReward);
            }
        }

        RewardsCollectionAnimator.Instance.CollectItems(true);
    }
}
