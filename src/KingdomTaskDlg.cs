/*
 * Shows the kingdom task event dialog: a scrollable track of milestone markers, one per reward
 * tier, a progress slider, a countdown, and the rewards of one selected tier with claim buttons.
 * OnShow finds the matching festival record and task data in ActivityManager. It then builds the
 * markers in UpdateProgress, sets their red-dot and completed flags, and picks a default tier
 * whose rewards UpdateRewards fills from a pool of icons. Marker clicks and claim events rerun
 * UpdateRewards, which also queues drop-animation data in RewardsCollectionAnimator. A per-second
 * heartbeat refreshes the countdown, and OnHide undoes the subscriptions, handlers, pooled icons
 * and marker clones that OnShow set up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI;

public class KingdomTaskDlg : Dialog
{
    /// <summary>
    /// Pixel tolerance used by RefreshArrows: a clip offset within 10 units of either end of the
    /// track counts as being at that end, which greys that arrow.
    /// </summary>
    private const float Epsilon = 10.0f;

    public class Parameter : DialogParameter { }

    /// <summary>
    /// Phase of the event relative to server time, computed by GetState from festivalData's start
    /// and end times.
    /// </summary>
    public enum KingdomTaskState
    {
        Before,
        Opening,
        After
    }

    /// <summary>
    /// Groups the widgets wired up in the Unity inspector, so the dialog reaches all of them
    /// through the single serialized panel field.
    /// </summary>
    [Serializable]
    private class Panel
    {
        public const string TEX_NPC_PATH = "Texture/STATIC_TEXTURE/tutorial_npc_06";

        public UIButton ButtonClose;
        public UIButton ButtonBack;
        public UIButton ButtonHelp;
        public UIButton ButtonPlot;          // 按钮：过去经典
        public UILabel LabelTip;
        public UILabel LabelTime;

        public UILabel LabelProgress;
        public UISlider SliderProgress;
        public KingdomTaskTargetItem TargetItemTemplate;
        public UIWidget widgetThumbParent;
        public UIScrollView ScrollViewTarget;
        public UISprite SpriteLeftArrow;
        public UISprite SpriteRightArrow;

        public UILabel LabelPhaseTarget;
        public UIScrollView ScrollViewRewards;
        public UIGrid GridRewards;
        public ItemIconRenderer RewardTemplate;
        public Icon IconKingdomBuff;
        public UIButton ButtonClaim;
        public UISprite ButtonClaimFake;

        public float ProgressInflateRatio;

        public UITexture TexNPC;
    }

    // 活动数据
    private ActivityManager.FestivalActivityData festivalData;

    // 国家任务数据
    private KingdomTaskData kingdomTaskData;

    [SerializeField]
    private Panel panel;

    /// <summary>
    /// Marker clones in the same order as kingdomTaskData.RewardInfoList; UpdateProgressNotify and
    /// UpdateCurrentRewards index this list by tier index, so both lists must have the same length.
    /// </summary>
    List<KingdomTaskTargetItem> targetItemList = new List<KingdomTaskTargetItem>();

    /// <summary>
    /// Reward icons currently shown for the selected tier; each one came from rewardItemPool and is
    /// released back to it before the list is rebuilt or cleared.
    /// </summary>
    List<ItemIconRenderer> itemIconList = new List<ItemIconRenderer>();

    /// <summary>
    /// Pool of reward icon objects, initialised from RewardTemplate in OnShow; icons are released
    /// rather than destroyed when the selected tier changes.
    /// </summary>
    GameObjectPool rewardItemPool = new GameObjectPool();


    /// <summary>
    /// Runs once per component lifetime, unlike OnShow; if there is no UIViewport child, the camera
    /// assignment is skipped.
    /// </summary>
    private void Start()
    {
        // 指定小视口Camera
        UIViewport viewPort = GetComponentInChildren<UIViewport>();
        if (null != viewPort)
        {
            viewPort.sourceCamera = UIManager.inst.ui2DCamera;
        }
    }

    /// <summary>
    /// Step order matters: festival and task data must be loaded before UpdateProgress creates the
    /// markers that UpdateProgressNotify and UpdateCurrentRewards index, and the pool must be
    /// initialised before UpdateCurrentRewards takes icons from it.
    /// </summary>
    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);

        // 加载NPC图片
        {
            BuilderFactory.Instance.HandyBuild(panel.TexNPC, Panel.TEX_NPC_PATH, null, true, true);
        }

        // 获取活动数据
        {
            // The config entry of type "kingdom_task" supplies the internalId that identifies the
            // live activity record among ActivityManager's festivals.
            FestivalInfo activeInfo = ConfigManager.inst.DB_FestivalActives.GetDataByType("kingdom_task");
            List<ActivityManager.FestivalActivityData> festivalArray = ActivityManager.Intance.festivals;
            // If several festivals match, the last one wins; if none match, festivalData keeps
            // whatever value it held before.
            for (int i = 0; i < festivalArray.Count; i++)
            {
                ActivityManager.FestivalActivityData data = festivalArray[i];
                if (data.activityId == activeInfo.internalId)
                {
                    festivalData = data;
                }
            }

            kingdomTaskData = ActivityManager.Intance.kingdomTask;
        }

        // 更新描述
        {
            // Arguments after the key come as pairs of placeholder index and value; here
            // placeholder 0 gets the player's world id.
            string word = Utils.XLAT("event_kingdom_task_goal_description", ""+0, ""+PlayerData.inst.userData.world_id);
            panel.LabelTip.text = word;
        }

        // 更新进度
        {
            UpdateProgress();
            // Must come after UpdateProgress, because it reads targetItemList by index.
            UpdateProgressNotify();
        }

        // 更新奖励
        {
            rewardItemPool.Initialize(panel.RewardTemplate.gameObject, panel.GridRewards.gameObject);
            UpdateCurrentRewards();
        }

        // 注册按钮事件
        {
            // Only the plot button is wired here; the claim buttons are rewired on every
            // UpdateRewards call because their handlers capture the tier being shown.
            UIEventListener.Get(panel.ButtonPlot.gameObject).onClick = (go) =>
            {
                UIManager.inst.OpenPopup("KingdomTask/KingdomTaskPlotPopup", null);
            };
        }

        // 注册心跳
        Oscillator.Instance.secondEvent += OnHeartBeat;

        // 注册领取奖励事件
        ActivityManager.Intance.OnKingdomTaskClaimReward += HandleClaimReward;
    }

    /// <summary>
    /// Undoes OnShow: removes the claim listener, clears the handlers set in OnShow and
    /// UpdateRewards, stops the heartbeat, returns the reward icons to the pool and destroys the
    /// marker clones, so the next OnShow rebuilds the track from scratch.
    /// </summary>
    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);

        // 解除事件监听
        ActivityManager.Intance.OnKingdomTaskClaimReward -= HandleClaimReward;

        // 关闭按钮事件
        {
            UIEventListener.Get(panel.ButtonPlot.gameObject).onClick = null;
            UIEventListener.Get(panel.ButtonClaim.gameObject).onClick = null;
            UIEventListener.Get(panel.ButtonClaimFake.gameObject).onClick = null;
        }

        // 注销心跳
        Oscillator.Instance.secondEvent -= OnHeartBeat;

        // 释放子Item
        {
            for (int i = 0; i < itemIconList.Count; ++i)
            {
                ItemIconRenderer r = itemIconList[i];
                rewardItemPool.Release(r.gameObject);
            }
            rewardItemPool.Clear();
            itemIconList.Clear();
            
            // UpdateRewards sets these delegates only for a tier with a buff, which is also the
            // only case that leaves the icon active.
            if (panel.IconKingdomBuff.gameObject.activeSelf)
            {
                panel.IconKingdomBuff.OnIconClickDelegate = null;
                panel.IconKingdomBuff.OnIconPressDelegate = null;
                panel.IconKingdomBuff.OnIconRelaseDelegate = null;
            }

            // The milestone objects under the thumb parent are destroyed along with the list.
            for (int i = 0; i < targetItemList.Count; ++i)
            {
                // Destroying a marker runs its OnDestroy, which also destroys its selection
                // effect.
                GameObject.Destroy(targetItemList[i].gameObject);
            }
            targetItemList.Clear();
        }
    }

    /// <summary>
    /// While the user drags, the arrows are refreshed every frame; after release, the
    /// onMomentumMove callback set in UpdateProgress keeps them current while the view coasts.
    /// </summary>
    private void Update()
    {
        // 若是拖动scrollView，则刷新箭头方向
        if (panel.ScrollViewTarget.isDragging)
        {
            RefreshArrows();
        }
    }

    /// <summary>
    /// Runs once a second, so the time label is first filled on the first tick after OnShow. It
    /// shows time until start before the event, time until end while it is open, and nothing
    /// afterwards.
    /// </summary>
    private void OnHeartBeat(int second)
    {
        KingdomTaskState state = GetState();

        // 更新时间
        if (state == KingdomTaskState.Before)
        {
            // 更新倒计时时间
            {
                // Remaining seconds are startTime minus server time; for example, start 1000 and
                // now 400 passes 600 to FormatTime.
                string t = Utils.FormatTime(festivalData.startTime - NetServerTime.inst.ServerTimestamp, true, false, true);
                string word = Utils.XLAT("event_starts_num", ""+1, t);
                panel.LabelTime.text = word;
            }
        }
        else if (state == KingdomTaskState.Opening)
        {
            // 更新倒计时时间
            {
                string t = Utils.FormatTime(festivalData.endTime - NetServerTime.inst.ServerTimestamp, true, false, true);
                string word = Utils.XLAT("event_finishes_num", ""+1, t);
                panel.LabelTime.text = word;
            }
        }
        else
        {
            panel.LabelTime.text = string.Empty;
        }
    }

    private void OnScrollViewMoving()
    {
        RefreshArrows();
    }

    /// <summary>
    /// Runs when ActivityManager reports a claimed reward. It plays the collect animation, then
    /// refreshes the red dots and reselects a default tier; the markers themselves are not rebuilt.
    /// </summary>
    private void HandleClaimReward()
    {
        // Must run before UpdateCurrentRewards, because its UpdateRewards call clears the
        // animator's queued items.
        RewardsCollectionAnimator.Instance.CollectItems(false);

        UpdateProgressNotify();
        UpdateCurrentRewards();
    }

    /// <summary>
    /// Builds one marker per reward tier, spaced evenly along the thumb parent's width, and sets
    /// the slider; it runs once per OnShow.
    /// </summary>
    private void UpdateProgress()
    {
        // 更新进度
        {
            string word = Utils.XLAT("event_kingdom_task_schedule_status", ""+0, kingdomTaskData.progress);
            panel.LabelProgress.text = word;
        }

        // 实例化进度点
        {
            List<KingdomTaskRewardInfo> rewardInfoList = kingdomTaskData.RewardInfoList;
            for (int i = 0; i < rewardInfoList.Count; i++)
            {
                KingdomTaskRewardInfo rewardInfo = rewardInfoList[i];

                int phase = i + 1;
                // ratio = phase / count, so with 4 tiers the markers sit at 1/4, 2/4, 3/4 and 4/4
                // of the width: the last one lands at the right end and none sits at 0.
                float ratio = 1f * phase / rewardInfoList.Count;

                {
                    KingdomTaskTargetItem item = GameObject.Instantiate(panel.TargetItemTemplate.gameObject).GetComponent<KingdomTaskTargetItem>();
                    item.gameObject.SetActive(true);
                    // Assigning transform.parent keeps the world transform, so the local position
                    // and scale are set explicitly afterwards.
                    item.transform.parent = panel.widgetThumbParent.transform;
                    item.transform.localPosition = Vector3.right * panel.widgetThumbParent.width * ratio;
                    item.transform.localScale = Vector3.one;
                    item.SetData(rewardInfo, phase);
                    // The handler finds the marker through the clicked object's parent, which
                    // requires ButtonSprite to be a direct child of the marker root.
                    UIEventListener.Get(item.ButtonSprite.gameObject).onClick = (go) =>
                    {
                        KingdomTaskTargetItem targetItem = go.transform.parent.GetComponent<KingdomTaskTargetItem>();
                        UpdateRewards(targetItem.RewardInfo, targetItem.Phase);
                        targetItem.Select();
                    };
                    targetItemList.Add(item);
                }
            }
            // The template is hidden after cloning; clones are activated when created.
            panel.TargetItemTemplate.gameObject.SetActive(false);
        }

        // 刷新进度条长度
        {
            // GetProgress maps the score onto the same scale as the marker spacing, so the slider
            // fill lines up with the markers.
            float value = GetProgress(kingdomTaskData.progress, kingdomTaskData.RewardInfoList);
            panel.SliderProgress.value = value;
        }

        // 注册scrollView的移动消息回调
        panel.ScrollViewTarget.onMomentumMove = OnScrollViewMoving;
    }

    /// <summary>
    /// Sets each marker's red dot when its tier can be claimed and its lock/unlock look when its
    /// tier is completed, pairing tiers and markers by index.
    /// </summary>
    private void UpdateProgressNotify()
    {
        List<KingdomTaskRewardInfo> rewardInfoList = kingdomTaskData.RewardInfoList;
        for (int i = 0; i < rewardInfoList.Count; i++)
        {
            KingdomTaskRewardInfo rewardInfo = rewardInfoList[i];
            KingdomTaskTargetItem item = targetItemList[i];
            item.HasNotify = kingdomTaskData.CheckCanClaim(rewardInfo.internalId);
            item.HasCompleted = kingdomTaskData.CheckHasCompleted(rewardInfo.internalId);
        }
    }

    /// <summary>
    /// Chooses the default tier: the first claimable one, else the first whose requirement is not
    /// yet reached, else the last. Example: requirements 100, 200, 300, progress 250, tiers 1 and 2
    /// already claimed; the loop passes tiers 1 and 2 and stops at tier 3, because 250 &lt; 300,
    /// giving index 2.
    /// </summary>
    private void UpdateCurrentRewards()
    {
        KingdomTaskRewardInfo selectedRewardInfo = null;
        int selectedIndex = 0;

        List<KingdomTaskRewardInfo> rewardInfoList = kingdomTaskData.RewardInfoList;
        for (int i = 0; i < rewardInfoList.Count; i++)
        {
            KingdomTaskRewardInfo rewardInfo = rewardInfoList[i];
            selectedRewardInfo = rewardInfo;
            selectedIndex = i;

            if (kingdomTaskData.CheckCanClaim(rewardInfo.internalId))
            {
                break;
            }
            else
            {
                if (kingdomTaskData.progress < rewardInfo.kingdomScoreReq)
                {
                    break;
                }
            }
        }

        if (selectedRewardInfo == null)
        {
            selectedIndex = rewardInfoList.Count - 1;
            selectedRewardInfo = rewardInfoList[selectedIndex];
        }

        // 更新选中控件
        {
            // Select lights this marker's effect and switches off the previously selected one.
            targetItemList[selectedIndex].Select();
        }

        // Phases are 1-based while the list index is 0-based.
        UpdateRewards(selectedRewardInfo, selectedIndex + 1);
    }

    /// <summary>
    /// index is the 1-based phase. Fills the goal label, rebuilds the reward icons from the pool,
    /// shows the optional buff, shows either the real or the fake claim button, and rebinds both
    /// buttons to this tier; it is called from marker clicks and UpdateCurrentRewards.
    /// </summary>
    private void UpdateRewards(KingdomTaskRewardInfo rewardInfo, int index)
    {
        // 更新进度描述
        bool hasClaimed = kingdomTaskData.CheckHasClaimed(rewardInfo.internalId);
        bool hasCompleted = kingdomTaskData.CheckHasCompleted(rewardInfo.internalId);
        bool canClaim = kingdomTaskData.CheckCanClaim(rewardInfo.internalId);

        // 更新数量描述
        {
            string curStr = kingdomTaskData.progress.ToString();
            string targetStr = rewardInfo.kingdomScoreReq.ToString();
            string word = Utils.XLAT("event_kingdom_task_portion_goal_status", "" + 0, "" + index, "" + 1, curStr, "" + 2, targetStr);
            panel.LabelPhaseTarget.text = word;
        }

        // 更新奖励Item
        {
            // 重置掉落动画
            RewardsCollectionAnimator.Instance.Clear();

            // 释放Item
            for (int i = 0; i < itemIconList.Count; ++i)
            {
                ItemIconRenderer r = itemIconList[i];
                rewardItemPool.Release(r.gameObject);
            }
            itemIconList.Clear();

            // 实例化奖励Item
            for (int i = 0; i < rewardInfo.rewardIDList.Length; ++i)
            {
                // rewardIDList and rewardValueList are read as parallel arrays; ids of 0 or less
                // are skipped, so there can be fewer icons than array entries.
                int rewardID = rewardInfo.rewardIDList[i];
                int rewardValue = rewardInfo.rewardValueList[i];

                if (rewardID > 0)
                {
                    // 实例化Item
                    GameObject go = rewardItemPool.AddChild(panel.GridRewards.gameObject);
                    go.transform.localPosition = UnityEngine.Vector3.zero;
                    go.transform.localScale = UnityEngine.Vector3.one;
                    go.SetActive(true);

                    ItemIconRenderer itemIconRenderer = go.GetComponent<ItemIconRenderer>();
                    itemIconRenderer.SetData(rewardID, string.Empty, false, rewardValue);
                    itemIconList.Add(itemIconRenderer);

                    // 插入掉落动画数据
                    ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(rewardID);
                    // Each shown reward also queues an entry for the collect animation, which
                    // HandleClaimReward plays after a claim.
                    ItemRewardInfo.Data irid = RewardsCollectionAnimator.Instance.GetIRID(itemInfo.ImagePath, rewardValue);
                    RewardsCollectionAnimator.Instance.items.Add(irid);
                }
            }

            // Scrolls back to the start, because the number of icons may have changed.
            panel.ScrollViewRewards.ResetPosition();
            panel.RewardTemplate.gameObject.SetActive(false);
        }

        // 更新额外奖励
        {
            // A kingdomBuffID of 0 or less means the tier has no buff, and the buff icon is
            // hidden.
            bool showKingdomBuff = rewardInfo.kingdomBuffID > 0;
            panel.IconKingdomBuff.gameObject.SetActive(showKingdomBuff);
            if (showKingdomBuff)
            {
                KingdomBuffInfo buffInfo = ConfigManager.inst.DB_KingdomBuff.Get(rewardInfo.kingdomBuffID);

                IconData iconData = new IconData();
                iconData.image = buffInfo.ImagePath;
                iconData.contents = new string[0];          // 伤兵图标会多一个War Injury的数字，这个地方传空
                panel.IconKingdomBuff.FeedData(iconData);
                // Moved to the last sibling, so it follows the newly added reward icons in the
                // grid's child order.
                panel.IconKingdomBuff.transform.SetAsLastSibling();
                // Exactly one of the two labels is visible, chosen by whether the tier is
                // completed.
                panel.IconKingdomBuff.labels[0].gameObject.SetActive(hasCompleted);
                panel.IconKingdomBuff.labels[1].gameObject.SetActive(!hasCompleted);
                // A click shows the tip at once, a press shows it after a delay, and release hides
                // it; assignment replaces earlier delegates, so reselecting tiers does not stack
                // handlers.
                panel.IconKingdomBuff.OnIconClickDelegate = (icon) => { ShowKingdomBuffTip(buffInfo, false); };
                panel.IconKingdomBuff.OnIconPressDelegate = (icon) => { ShowKingdomBuffTip(buffInfo, true); };
                panel.IconKingdomBuff.OnIconRelaseDelegate = (icon) => { Utils.StopShowItemTip(); };
            } 
        }

        // 更新按钮状态
        {
            panel.GridRewards.Reposition();

            // 领取按钮
            {
                // Exactly one of the real and fake claim buttons is active.
                panel.ButtonClaim.gameObject.SetActive(canClaim);
            }

            // 领取按钮Fake
            {
                panel.ButtonClaimFake.gameObject.SetActive(!canClaim);

                if (panel.ButtonClaimFake.gameObject.activeSelf)
                {
                    panel.ButtonClaimFake.GetComponentInChildren<UILabel>().text = Utils.XLAT(hasClaimed ? "id_uppercase_collected" : "id_uppercase_claim");
                }
            }
        }

        // 更新按钮事件
        {
            // 可领取
            {
                // Replaced on every call and capturing this rewardInfo, so a claim always targets
                // the tier currently shown; the dialog refreshes in HandleClaimReward, not here.
                UIEventListener.Get(panel.ButtonClaim.gameObject).onClick = (go) =>
                {
                    long userID = PlayerData.inst.uid;
                    int id = rewardInfo.internalId;
                    ActivityManager.Intance.RequestClaimKingdomTaskReward(userID, id);
                };
            }

            // 不可领取
            {
                UIEventListener.Get(panel.ButtonClaimFake.gameObject).onClick = (go) =>
                {
                    // Claim state is re-checked at click time, so a tier that is already claimed
                    // shows no toast; the toast covers unmet progress.
                    if (!kingdomTaskData.CheckHasClaimed(rewardInfo.internalId))
                    {
                        // 进度不足
                        UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_task_meet_goal_get_rewards"));
                    }
                };
            }
        }
    }

    /// <summary>
    /// Builds text of the form property, sign, percentage, with benefitValue read as a fraction:
    /// 0.5 on a property named Attack gives "Attack+50%". With delay true the tip uses
    /// DelayShowCustomTip (the press path); otherwise it shows at once (the click path).
    /// </summary>
    private void ShowKingdomBuffTip(KingdomBuffInfo buffInfo, bool delay)
    {
        // 0. 提示属性+XX.XX%
        {
            // 加成属性
            string prop = ConfigManager.inst.DB_Properties[buffInfo.benefitId].Name;

            // 加成值
            string value = string.Format("{0}{1}{2}%", prop,
                (buffInfo.benefitValue >= 0 ? "+" : "-"), (buffInfo.benefitValue * 100f).ToString());
            
            ItemTipCustomInfo.ItemTipData kingdomBuffTipData = new ItemTipCustomInfo.ItemTipData(string.Empty, prop,
                value, buffInfo.ImagePath, string.Empty);

            if (delay)
            {
                Utils.DelayShowCustomTip(kingdomBuffTipData, panel.IconKingdomBuff.transform);
            }
            else
            {
                Utils.ShowCustomItemTip(kingdomBuffTipData, panel.IconKingdomBuff.transform);
            }
        }
    }

    /// <summary>
    /// Both bounds are inclusive: at exactly startTime or endTime the state is Opening.
    /// </summary>
    private KingdomTaskState GetState()
    {
        int time = NetServerTime.inst.ServerTimestamp;
        if (time < festivalData.startTime)
        {
            return KingdomTaskState.Before;
        }
        else if (festivalData.startTime <= time && time <= festivalData.endTime)
        {
            return KingdomTaskState.Opening;
        }
        else
        {
            return KingdomTaskState.After;
        }
    }

    /// <summary>
    /// 刷新箭头方向
    /// </summary>
    private void RefreshArrows()
    {
        // clipOffset.x is how far the track has scrolled from its start. The left arrow is lit
        // once that is at least Epsilon; the right arrow is lit while at least Epsilon remains.
        // Example: background 1200 and viewport 800 leave 400 to scroll, so offset 395 gives -5,
        // which is above -10, and the right arrow turns grey.
        bool movingLeft = panel.ScrollViewTarget.panel.clipOffset.x >= Epsilon;
        bool movingRight = (panel.ScrollViewTarget.panel.clipOffset.x - (panel.SliderProgress.backgroundWidget.width - 
                            panel.ScrollViewTarget.panel.width)) <= -Epsilon;

        panel.SpriteLeftArrow.color = movingLeft ? Color.white : Color.grey;
        panel.SpriteRightArrow.color = movingRight ? Color.white : Color.grey;
    }

    /// <summary>
    /// 计算进度条的值
    /// </summary>
    /// <param name="progress">进度</param>
    /// <param name="rewardInfoList">Reward信息表.根据此表确定值所处的区间</param>
    private float GetProgress(long progress, List<KingdomTaskRewardInfo> rewardInfoList)
    {
        // Defaults to the last tier, so progress that meets every requirement interpolates within
        // the final segment.
        int index = rewardInfoList.Count - 1;
        
        for (int i = 0; i < rewardInfoList.Count; i++)
        {
            KingdomTaskRewardInfo rewardInfo = rewardInfoList[i];
            if (progress < rewardInfo.kingdomScoreReq)
            {
                index = i;
                break;
            }
        }

        // The first tier interpolates from a score of 0.
        int min = 0;
        int max = rewardInfoList[index].kingdomScoreReq;

        if (index > 0)
        {
            min = rewardInfoList[index - 1].kingdomScoreReq;
        }

        // Example: requirements 100, 200, 300, 400 and progress 250 give index 2, min 200 and max
        // 300, so 0.5 + 0.5 × 0.25 = 0.625, between the markers at 0.5 and 0.75; progress above
        // the last requirement gives a value above 1.
        float i1 = 1f * index / rewardInfoList.Count;
        float i2 = 1f * (progress - min) / (max - min);

        return i1 + i2 * (1f / rewardInfoList.Count);
    }
}
