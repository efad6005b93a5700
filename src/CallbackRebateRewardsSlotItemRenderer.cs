/*
 * Renders one tier of a recharge-rebate reward list. SetData stores a RebateByRechargeRewards, and
 * UpdateUI then shows exactly one of the recharge, collect or collected buttons, fills the fixed
 * reward slots and writes the tier description. Pressing collect posts the tier's step to the
 * server. On success the shared GloryCallbackActivityPayload recharge data is decoded from the
 * reply, the owner's OnCollectHandler runs, a fly-out collection animation plays and the view is
 * redrawn. Reward slots also open tooltips, either after a press-and-hold or at once on a click.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class CallbackRebateRewardsSlotItemRenderer : MonoBehaviour
{
    /// <summary>
    /// Inspector wiring for one reward slot. The parent of itemTexture is treated as the slot root,
    /// which is shown or hidden as a whole.
    /// </summary>
    [Serializable]
    public class ItemInfo
    {
        public UITexture backgroud;
        public Transform border;
        public UITexture itemTexture;
        public UILabel itemCount;
        public GameObject itemEffect;
    }

    /// <summary>
    /// Reference aspect ratio of a 1280x720 layout, about 1.778. Slot effects are shrunk in
    /// UpdateParticleScale on screens narrower than this.
    /// </summary>
    private const float DEFAULT_DESIGN_RATIO = 1280f / 720f;
    /// <summary>
    /// Horizontal distance, in local units, from a slot root to the tooltip panel that ShowItemTips
    /// places.
    /// </summary>
    private const float tipPositionOffset = 282f;

    public UILabel slotItemDesc;
    public UIButton rechargeBtn;
    public UIButton collectBtn;
    public UIButton collectedBtn;
    public UILabel tipName;
    public UILabel tipDetails;
    /// <summary>
    /// Fixed slot array. A tier with fewer rewards leaves the extra slots hidden, and rewards past
    /// the array length are not shown.
    /// </summary>
    public ItemInfo[] rewardsInfo;
    /// <summary>
    /// Called after a successful collect reply, once the shared data is decoded and before the
    /// effect and the redraw.
    /// </summary>
    public Action OnCollectHandler;
    /// <summary>
    /// Called on every reward click, before the tooltip lookup, even when no tooltip ends up shown.
    /// </summary>
    public Action OnItemClickHandler;

    private RebateByRechargeRewards rebateRewards;

    /// <summary>
    /// Replaces the tier and redraws at once. Passing null leaves the previous UI untouched,
    /// because UpdateUI returns early.
    /// </summary>
    public void SetData(RebateByRechargeRewards rebateRewards)
    {
        this.rebateRewards = rebateRewards;
        UpdateUI();
    }

    private void UpdateUI()
    {
        if (rebateRewards == null)
            return;
        // Buttons are chosen in priority order. Already rebated shows collected; otherwise a
        // recharged total at or above the target shows collect; otherwise recharge shows. E.g.
        // with a target of 500, a total of 500 shows collect and 499 shows recharge.
        if (rebateRewards.Rebated)
        {
            NGUITools.SetActive(rechargeBtn.gameObject, false);
            NGUITools.SetActive(collectBtn.gameObject, false);
            NGUITools.SetActive(collectedBtn.gameObject, true);
        }
        else if (GloryCallbackActivityPayload.Instance.RechargeCallbackData.RechargedAmount >= rebateRewards.TargetRechargeAmount)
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
        // Each slot is hidden first and re-shown only if this tier has a non-null reward at that
        // index, so rewards from an earlier SetData do not stay on screen.
        for (int i = 0; i < rewardsInfo.Length; ++i)
        {
            NGUITools.SetActive(rewardsInfo[i].itemTexture.transform.parent.gameObject, false);
            if (i < rebateRewards.rewardItemInfoList.Count)
            {
                var itemInfo = rebateRewards.rewardItemInfoList[i];
                if(itemInfo != null)
                {
                    rewardsInfo[i].itemCount.text = itemInfo.rewardItemCount.ToString();
                    var item = ConfigManager.inst.DB_Items.GetItem(itemInfo.rewardItemId);
                    // An item id missing from the item table still shows its count, but with the
                    // plain background and no image loaded.
                    if (item != null)
                    {
                        BuilderFactory.Instance.HandyBuild(rewardsInfo[i].itemTexture, item.ImagePath, null);
                        Utils.SetItemBackground(rewardsInfo[i].backgroud, item.internalId);
                    }
                    else
                    {
                        Utils.SetItemNormalBackground(rewardsInfo[i].backgroud);
                    }
                    NGUITools.SetActive(rewardsInfo[i].itemTexture.transform.parent.gameObject, true);
                    // The effect is scaled to the current screen right after it is switched on.
                    if(itemInfo.hasSpecialEffect)
                    {
                        NGUITools.SetActive(rewardsInfo[i].itemEffect, true);
                        UpdateParticleScale(rewardsInfo[i].itemEffect, rewardsInfo[i].itemTexture);
                    }
                }
            }
        }
        // The localized template receives the step as argument 0 and the target amount as argument
        // 1.
        slotItemDesc.text = string.Format(Utils.XLAT("event_topup_rewards_reward_description"), rebateRewards.Step, rebateRewards.TargetRechargeAmount);
    }

    public void OnCollectBtnPressed()
    {
        // With no tier set, the step key is left out and the request is still sent with an empty
        // table.
        Hashtable postData = new Hashtable();
        if(rebateRewards != null)
            postData.Add("step", rebateRewards.Step);
        // Only a successful reply is handled; on failure the buttons and slots stay as they were.
        MessageHub.inst.GetPortByAction("CB:gainPaymentReturnRewards").SendRequest(postData, (ret, orgData) =>
        {
            if (ret)
            {
                // The shared recharge data is decoded first, so the handler and the redraw both
                // see the new rebated state.
                GloryCallbackActivityPayload.Instance.RechargeCallbackData.Decode(orgData as Hashtable);
                if(OnCollectHandler != null)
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
        // Logs the click under this GameObject's name, then opens the store with no parameter.
        OperationTrace.TraceClickGetMoreButton(name);
        Utils.ShowIAPStore(null);
    }

    /// <summary>
    /// Press-down starts a delayed tooltip anchored at the slot border, and OnRewardItemRelese
    /// stops it. clickedIndex must be valid for both rewardItemInfoList and rewardsInfo.
    /// </summary>
    public void OnRewardItemPressDown(int clickedIndex)
    {
        if(rebateRewards != null && rebateRewards.rewardItemInfoList != null)
        {
            var itemInfo = rebateRewards.rewardItemInfoList[clickedIndex];
            if (itemInfo != null)
            {
                var item = ConfigManager.inst.DB_Items.GetItem(itemInfo.rewardItemId);
                if (item != null)
                {
                    Utils.DelayShowTip(item.internalId, rewardsInfo[clickedIndex].border);
                }
            }
        }
    }

    public void OnRewardItemRelese()
    {
        Utils.StopShowItemTip();
    }

    /// <summary>
    /// Shows the tooltip at once, unlike the delayed press-down path. The same index rule applies.
    /// </summary>
    public void OnRewardItemPressed(int clickedIndex)
    {
        if(OnItemClickHandler != null)
        {
            OnItemClickHandler();
        }
        if (rebateRewards != null && rebateRewards.rewardItemInfoList != null)
        {
            var itemInfo = rebateRewards.rewardItemInfoList[clickedIndex];
            if(itemInfo != null)
            {
                var item = ConfigManager.inst.DB_Items.GetItem(itemInfo.rewardItemId);
                if(item != null)
                {
                    Utils.ShowItemTip(item.internalId, rewardsInfo[clickedIndex].border);
                }
            }
        }
    }

    /// <summary>
    /// Places the tip panel tipPositionOffset units to the right of the slot root at the same
    /// height and shows it. Stopping and restarting HideItemTips by name resets its three-second
    /// timer on repeated calls.
    /// </summary>
    private void ShowItemTips(int index)
    {
        Vector3 initialPosition = rewardsInfo[index].itemTexture.transform.parent.localPosition;
        tipName.transform.parent.localPosition = new Vector3(initialPosition.x + tipPositionOffset, initialPosition.y, initialPosition.z);
        NGUITools.SetActive(tipName.transform.parent.gameObject, true);
        StopCoroutine("HideItemTips");
        StartCoroutine("HideItemTips");

    }

    private IEnumerator HideItemTips()
    {
        yield return new WaitForSeconds(3f);
        NGUITools.SetActive(tipName.transform.parent.gameObject, false);
    }

    /// <summary>
    /// Returns the factor by which effects shrink on narrower screens, capped at 1. E.g. a 1024x768
    /// screen gives 1.333 / 1.778 = 0.75, and any 16:9 or wider screen gives 1.
    /// </summary>
    float AdjustResolution()
    {
        float currentScreenRatio = Screen.width * 1f / Screen.height;
        float finalRatio = currentScreenRatio / DEFAULT_DESIGN_RATIO;
        if (currentScreenRatio >= DEFAULT_DESIGN_RATIO)
            finalRatio = 1f;
        return finalRatio;
    }

    void UpdateParticleScale(GameObject obj, UIWidget refer)
    {
        float ratio = AdjustResolution();
        // Shifts the effect by width * (ratio - 1) / 1.778 and keeps y and z. E.g. a 128-wide slot
        // at ratio 0.75 gives 128 * -0.25 / 1.778, about -18 units.
        obj.transform.localPosition = new Vector3(refer.width * (ratio - 1) / DEFAULT_DESIGN_RATIO, obj.transform.localPosition.y, obj.transform.localPosition.z);
        obj.transform.localRotation = Quaternion.identity;
        obj.transform.localScale = Vector3.one * ratio;

        // When a ParticleScaler is present it gets the same ratio, so particle sizes match the
        // scaled transform.
        ParticleScaler p_scale = obj.GetComponent<ParticleScaler>();
        if(p_scale != null)
        {
            p_scale.particleScale = ratio;
            p_scale.alsoScaleGameobject = true;
        }
    }

    void ShowCollectEffect()
    {
        if (rebateRewards == null)
            return;
        // Clears the shared animator's queue before filling it, so only this tier's rewards
        // animate. Every non-null reward in the list is queued, including ones beyond the slot
        // count.
        RewardsCollectionAnimator.Instance.Clear();
        for (int i = 0; i < rebateRewards.rewardItemInfoList.Count; ++i)
        {
            var itemInfo = rebateRewards.rewardItemInfoList[i];
            if(itemInfo != null)
            {
                var item = ConfigManager.inst.DB_Items.GetItem(itemInfo.rewardItemId);
                ItemRewardInfo.Data itemData = new ItemRewardInfo.Data();
                itemData.count = itemInfo.rewardItemCount;
                itemData.icon = item.ImagePath;
                RewardsCollectionAnimator.Instance.items.Add(itemData);
            }
        }
        RewardsCollectionAnimator.Instance.CollectItems(true);
    }
}
