/*
 * Popup showing one reward tier: a description, a grid of reward icons, and either the real or the
 * fake claim button, all driven by the Paramter passed to OnShow. Claiming sends a request to
 * ActivityManager; when OnKingdomTaskClaimReward fires, the popup closes and plays the collect
 * animation for the items it queued. OnHide drops the event subscription and the button handlers
 * that OnShow set.
 */
using UI;
using UnityEngine;

public class KingdomTaskRewardPopup : Popup
{
    /// <summary>
    /// The caller computes the claim flags; they are not re-queried, so the popup reflects the
    /// state at the moment it opened.
    /// </summary>
    public class Paramter : PopupParameter
    {
        public bool HasClaimed;
        public bool CanClaim;
        public int Phase;
        public KingdomTaskRewardInfo RewardInfo;
    }

    public UILabel LabelDesc;                       // 描述
    public ItemIcon IconRewardTemplate;             // 奖励图标
    public UIGrid GridRewards;                      // 奖励
    public UIButton ButtonClaim;                    // 按钮：领取
    public UISprite ButtonClaimFake;                // 按钮：领取，Fake
    public UIButton ButtonClose;                    // 按钮：关闭

    // 是否已经领取
    private bool hasClaimed;
    // 是否可以领取
    private bool canClaim;

    private KingdomTaskRewardInfo rewardInfo;

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);

        // OnShow requires a Paramter; the "as" cast yields null for any other type.
        Paramter paramter = orgParam as Paramter;
        rewardInfo = paramter.RewardInfo;
        hasClaimed = paramter.HasClaimed;
        canClaim = paramter.CanClaim;

        // 更新描述
        {
            string progress = rewardInfo.kingdomScoreReq.ToString();
            string phase = paramter.Phase.ToString();
            // Placeholder 0 receives the score requirement and placeholder 1 the phase.
            string word = Utils.XLAT("event_kingdom_task_seal_rewards_description", "0", progress, "1", phase);
            LabelDesc.text = word;
        }

        // 更新按钮状态
        {
            // 领取按钮Fake
            {
                ButtonClaimFake.GetComponentInChildren<UILabel>().text = Utils.XLAT(hasClaimed ? "id_uppercase_collected" : "id_uppercase_claim");
            }

            // 领取按钮
            ButtonClaim.gameObject.SetActive(canClaim);
            
            // 领取按钮Fake
            ButtonClaimFake.gameObject.SetActive(!canClaim);
        }

        // 更新奖励Icon
        {
            // 重置掉落动画
            RewardsCollectionAnimator.Instance.Clear();

            // The id and value arrays are read in parallel; ids of 0 or less are skipped. Icons
            // are plain clones parented under the grid, and the template is hidden afterwards.
            for (int i = 0; i < paramter.RewardInfo.rewardIDList.Length; i++)
            {
                int id = paramter.RewardInfo.rewardIDList[i];
                int value = paramter.RewardInfo.rewardValueList[i];

                if (id > 0)
                {
                    // 实例化
                    GameObject go = GameObject.Instantiate(IconRewardTemplate.gameObject);
                    // Assigning transform.parent keeps the world transform, so the local position
                    // and scale are reset next.
                    go.transform.parent = GridRewards.transform;
                    go.transform.localPosition = UnityEngine.Vector3.zero;
                    go.transform.localScale = UnityEngine.Vector3.one;

                    // 初始化
                    ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(id);
                    ItemIcon itemIconRenderer = go.GetComponent<ItemIcon>();
                    itemIconRenderer.SetItemData(itemInfo, value, ItemIcon.Style.XCount);

                    // 插入掉落动画数据
                    ItemRewardInfo.Data irid = RewardsCollectionAnimator.Instance.GetIRID(itemInfo.ImagePath, value);
                    // Queued for CollectItems in OnRewardClaimed; the Clear call above dropped any
                    // earlier queue.
                    RewardsCollectionAnimator.Instance.items.Add(irid);
                }
            }

            GridRewards.Reposition();
            IconRewardTemplate.gameObject.SetActive(false);
        }

        // 领取按钮
        UIEventListener.Get(ButtonClaim.gameObject).onClick = OnClaim;

        // 关闭按钮
        UIEventListener.Get(ButtonClose.gameObject).onClick = OnClose;

        // 不能领取按钮
        UIEventListener.Get(ButtonClaimFake.gameObject).onClick = OnCantClaim;

        // 注册领奖成功
        ActivityManager.Intance.OnKingdomTaskClaimReward += OnRewardClaimed;
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);

        // 关闭领取奖励成功
        ActivityManager.Intance.OnKingdomTaskClaimReward -= OnRewardClaimed;

        UIEventListener.Get(ButtonClaim.gameObject).onClick = null;
        UIEventListener.Get(ButtonClose.gameObject).onClick = null;
        UIEventListener.Get(ButtonClaimFake.gameObject).onClick = null;
    }

    private void OnClose(GameObject go)
    {
        UIManager.inst.ClosePopup(ID);
    }

    private void OnClaim(GameObject go)
    {
        long userID = PlayerData.inst.uid;
        int id = rewardInfo.internalId;
        ActivityManager.Intance.RequestClaimKingdomTaskReward(userID, id);
    }

    private void OnCantClaim(GameObject go)
    {
        // Uses the hasClaimed value passed in, so a tier claimed before opening shows no toast.
        if (!hasClaimed)
        {
            //进度不足
            UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_task_meet_goal_get_rewards"));
        }
    }

    /// <summary>
    /// Closes first, then plays the collect animation for the items queued in OnShow.
    /// </summary>
    private void OnRewardClaimed()
    {
        UIManager.inst.ClosePopup(ID);

        RewardsCollectionAnimator.Instance.CollectItems(false);
    }
}
