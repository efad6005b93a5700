/*
 * Dialog for a recharge rebate event: it shows the amount recharged, a countdown to the event's
 * close, a progress bar with up to five chest nodes and a scrolling list of every reward tier, all
 * read from GloryCallbackActivityPayload's recharge data. OnOpen subscribes to a per-second tick
 * and to the data-change event and draws everything; OnClose unsubscribes and clears. Tier rows
 * are pooled, while chest nodes are created and destroyed on each redraw. A collect redraws only
 * the bar and chests, while a data change redraws the whole dialog.
 */
using System.Collections.Generic;
using Kingdoms;
using UI;
using UnityEngine;

public class CallbackRebateByRechargeDlg : Dialog
{
    /// <summary>
    /// Most chest nodes shown on the bar; the bar is split into sixths, so nodes sit at 1/6 through
    /// 5/6 of its width.
    /// </summary>
    private const int ProgressSliderCount = 5;

    public UIScrollView scrollView;
    public UITable table;
    public GameObject itemPrefab;
    public GameObject itemRoot;

    public UILabel timeDur;
    public UILabel rechargedAmount;
    public UILabel progressStartValue;
    public UILabel callbackLabel;
    public UITexture rebateNpcTexture;

    public GameObject progressSliderContainer;
    public UIProgressBar progressSlider;
    public CallbackRebateChestInfo chestPrefab;

    private List<CallbackRebateChestInfo> chests = new List<CallbackRebateChestInfo>();

    private Dictionary<int, CallbackRebateRewardsSlotItemRenderer> itemDict = new Dictionary<int, CallbackRebateRewardsSlotItemRenderer>();

    private GameObjectPool itemPool = new GameObjectPool();


    private void Start()
    {
        UIViewport vp = GetComponentInChildren<UIViewport>();
        if (null != vp)
        {
            vp.sourceCamera = UIManager.inst.ui2DCamera;
        }
    }

    public override void OnOpen(UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        itemPool.Initialize(itemPrefab, itemRoot);

        AddEventHandler();

        // Runs the tick once so the countdown shows at once instead of after the first second.
        OnSecondEventHandler(0);

        ShowNPC();

        UpdateUI();
    }

    public override void OnClose(UIParameter orgParam)
    {
        base.OnClose(orgParam);

        RemoveEventHandler();

        ClearData();
    }

    private void ShowNPC()
    {
        BuilderFactory.Instance.HandyBuild(rebateNpcTexture, "Texture/GUI_Textures/npc_auction");
    }

    private void UpdateUI()
    {
        string rechargedAmountStr = Utils.FormatThousands(GloryCallbackActivityPayload.Instance.RechargeCallbackData.RechargedAmount.ToString());
        // The amount is wrapped in NGUI colour tags so it stands out inside the localized
        // sentence.
        rechargedAmount.text = string.Format(Utils.XLAT("event_topup_rewards_already_topup_num"), "[FFD700]" + rechargedAmountStr + "[-]");
        callbackLabel.text = Utils.XLAT("event_prestige_return_title");

        ClearData();

        ShowProgressSlider();

        ShowProgressNodeContent();

        ShowRebateRewardContent();
    }

    private long GetStartRebateTargetAmount()
    {
        List<RebateByRechargeRewards> rebateRewards = GloryCallbackActivityPayload.Instance.RechargeCallbackData.RebateRewardsList;
        int startIndex = GetRebateStartIndex();
        // Value at the left end of the bar: the target of the tier just before the first one
        // shown, or 0 when the display starts at the first tier.
        long startAmount = startIndex > 0 ? rebateRewards[startIndex - 1].TargetRechargeAmount : 0;

        return startAmount;
    }

    /// <summary>
    /// 在没有领取前，显示的进度节点起始index.
    /// </summary>
    /// <returns></returns>
    private int GetRebateStartIndex()
    {
        List<RebateByRechargeRewards> rebateRewards = GloryCallbackActivityPayload.Instance.RechargeCallbackData.RebateRewardsList;
        int count = GetProgressNodeCount();
        // Five or fewer tiers are all shown from 0. Otherwise the window starts at the block of
        // five holding the first uncollected tier, but is pinned to the last five once that block
        // is the final one; e.g. with 12 tiers, first uncollected 6 gives 5, first uncollected 11
        // gives 7, and all collected also gives 7.
        if (rebateRewards.Count <= count)
        {
            return 0;
        }

        for (int i = 0; i < rebateRewards.Count; i++)
        {
            RebateByRechargeRewards callbackRebate = rebateRewards[i];

            if (!callbackRebate.Rebated)
            {
                int alignStartIndex = i / count;
                if (alignStartIndex == 0 || i / 5 < (rebateRewards.Count - 1) / 5)
                {
                    return alignStartIndex * 5;
                }
                else
                {
                    return rebateRewards.Count - 5;
                }
            }
        }

        return rebateRewards.Count - 5;
    }

    private int GetProgressNodeCount()
    {
        return Mathf.Min(GloryCallbackActivityPayload.Instance.RechargeCallbackData.RebateRewardsList.Count, ProgressSliderCount);
    }

    private void ShowProgressNodeContent()
    {
        ClearChestData();

        progressStartValue.text = Utils.FormatThousands(GetStartRebateTargetAmount().ToString());

        List<RebateByRechargeRewards> rebateRewards = GloryCallbackActivityPayload.Instance.RechargeCallbackData.RebateRewardsList;
        int sliderWidth = progressSlider.foregroundWidget.width;
        Vector3 sliderProgressBarStartPos = progressSlider.foregroundWidget.transform.localPosition;
        int count = GetProgressNodeCount();
        int startIndex = GetRebateStartIndex();
        for (int i = 0; i < count; i++)
        {
            GameObject chestObj = NGUITools.AddChild(progressSliderContainer, chestPrefab.gameObject);
            NGUITools.SetActive(chestObj, true);
            // Nodes sit at (i+1)/6 of the bar width from its start, e.g. a 600-wide bar puts them
            // at 100, 200, 300, 400 and 500.
            float x = sliderProgressBarStartPos.x + (i + 1) * sliderWidth / 6f;
            chestObj.transform.localPosition = new Vector3(x, chestPrefab.transform.localPosition.y);
            CallbackRebateChestInfo chestInfo = chestObj.GetComponent<CallbackRebateChestInfo>();
            chestInfo.SetData(rebateRewards[startIndex]);
            chests.Add(chestInfo);

            startIndex++;
        }
    }

    private void ShowProgressSlider()
    {
        List<RebateByRechargeRewards> rebateRewards = GloryCallbackActivityPayload.Instance.RechargeCallbackData.RebateRewardsList;
        float progressValue = 0f;

        int displayCount = GetProgressNodeCount();

        long rechargedAmount = GloryCallbackActivityPayload.Instance.RechargeCallbackData.RechargedAmount;

        // Each reached tier in the window fills one sixth; the first unreached tier adds its
        // partial share and stops. E.g. targets 100 and 300 from index 0 with 200 recharged: the
        // first gives 1/6, the second is (200-100)/(300-100) = 0.5, so the value is (0.5+1)/6 =
        // 0.25.
        for (int i = GetRebateStartIndex(), count =0; count < displayCount && i >= 0; i++, count++)
        {
            if (i < rebateRewards.Count)
            {
                RebateByRechargeRewards rebateRewardData = rebateRewards[i];
                if (rechargedAmount < rebateRewardData.TargetRechargeAmount)
                {
                    long targetDur = i > 0 ? rebateRewardData.TargetRechargeAmount - rebateRewards[i - 1].TargetRechargeAmount : rebateRewardData.TargetRechargeAmount;
                    long complete = i > 0 ? rechargedAmount - rebateRewards[i - 1].TargetRechargeAmount : rechargedAmount;

                    // Two equal consecutive targets would divide by zero, so the bar keeps its
                    // last value.
                    if (targetDur == 0)
                    {
                        break;
                    }

                    progressValue = complete / (float)targetDur;

                    progressValue = (1.0f / 6f) * (progressValue + count);

                    progressSlider.value = progressValue;
                    break;
                }
                else
                {
                    progressValue = (count + 1) / 6f;
                }

                progressSlider.value = progressValue;
            }
        }
    }

    private void ShowRebateRewardContent()
    {
        List<RebateByRechargeRewards> rebateRewards = GloryCallbackActivityPayload.Instance.RechargeCallbackData.RebateRewardsList;
        // Unlike the bar, the list holds a row for every tier, keyed by its index.
        for (int i = 0; i < rebateRewards.Count; i++)
        {
            CallbackRebateRewardsSlotItemRenderer itemRenderer = CreateItemRenderer(rebateRewards[i]);
            itemDict.Add(i, itemRenderer);
        }

        Reposition();
    }

    private void OnRebateRewardsDataChanged()
    {
        UpdateUI();
    }

    private CallbackRebateRewardsSlotItemRenderer CreateItemRenderer(RebateByRechargeRewards rebateRewards)
    {
        GameObject slotObject = itemPool.AddChild(table.gameObject);
        slotObject.SetActive(true);

        CallbackRebateRewardsSlotItemRenderer renderer = slotObject.GetComponent<CallbackRebateRewardsSlotItemRenderer>();
        renderer.SetData(rebateRewards);
        // Removing before adding keeps a reused pooled renderer from calling this dialog twice per
        // event.
        renderer.OnCollectHandler -= OnCollectHandler;
        renderer.OnCollectHandler += OnCollectHandler;
        renderer.OnItemClickHandler -= OnRewardItemClickHandler;
        renderer.OnItemClickHandler += OnRewardItemClickHandler;

        return renderer;
    }

    private void OnCollectHandler()
    {
        // A collect changes only bar and chest state, so the reward list is not rebuilt.
        ShowProgressSlider();

        ShowProgressNodeContent();
    }

    private void OnRewardItemClickHandler()
    {
        foreach (KeyValuePair<int, CallbackRebateRewardsSlotItemRenderer> kvp in itemDict)
        {
            // Any reward click hides the tip of every row by switching off the tip label's parent.
            NGUITools.SetActive(kvp.Value.tipName.transform.parent.gameObject, false);
        }
    }

    private void ClearData()
    {
        foreach (KeyValuePair<int, CallbackRebateRewardsSlotItemRenderer> kvp in itemDict)
        {
            GameObject obj = kvp.Value.gameObject;
            obj.SetActive(false);

            itemPool.Release(obj);
        }
        itemDict.Clear();
        itemPool.Clear();

        ClearChestData();
    }

    private void ClearChestData()
    {
        for (int i = 0; i < chests.Count; i++)
        {
            chests[i].gameObject.SetActive(false);
            // Chests are detached before Destroy, which takes effect only at the end of the frame,
            // so the container is free of them at once.
            chests[i].transform.parent = null;
            GameObject.Destroy(chests[i].gameObject);
        }
        chests.Clear();
    }

    private void Reposition()
    {
        table.repositionNow = true;
        table.Reposition();
        scrollView.ResetPosition();
        // fix force refresh scrollview bug.
        scrollView.gameObject.SetActive(false);
        scrollView.gameObject.SetActive(true);
    }

    private void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += OnSecondEventHandler;

        GloryCallbackActivityPayload.Instance.OnRebateRechargeDataChanged += OnRebateRewardsDataChanged;
    }

    private void RemoveEventHandler()
    {
        // The tick source may already be gone when the dialog closes, so its availability is
        // checked first.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondEventHandler;
        }

        GloryCallbackActivityPayload.Instance.OnRebateRechargeDataChanged -= OnRebateRewardsDataChanged;
    }

    private void OnSecondEventHandler(int time)
    {
        // Time left is the close time minus server time; at zero or below the dialog closes
        // itself.
        long timeDur = GloryCallbackActivityPayload.Instance.RechargeCallbackData.CloseTime - NetServerTime.inst.ServerTimestamp;
        string timeStr = string.Format("{0}" + Utils.XLAT("event_finishes_num"), string.Empty, Utils.FormatTime(timeDur, true, false, true));
        this.timeDur.text = timeStr;

        if (timeDur <= 0)
        {
            UIManager.inst.CloseDlg();
        }
    }
}
