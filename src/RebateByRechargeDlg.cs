/*
 * Builds the recharge-rebate dialog from the shared payload singleton. It shows a scrolling list
 * with one pooled row per reward step, and a five-node progress bar of chest markers covering a
 * window of those steps. OnShow initializes the pool, subscribes to the per-second oscillator and
 * to the payload's data-changed event, then rebuilds everything through UpdateUI. OnHide
 * unsubscribes and returns the rows to the pool. A data push rebuilds the whole dialog, while a
 * collect in one row only redraws the bar and chests. The countdown closes the dialog once the
 * event end time has passed.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;

public class RebateByRechargeDlg : Dialog
{
    /// <summary>
    /// Size of the bar's window of reward steps. The bar is filled in sixths, so five reached nodes
    /// fill it to 5/6.
    /// </summary>
    private const int ProgressSliderCount = 5;

    public UIScrollView scrollView;
    public UITable table;
    public GameObject itemPrefab;
    public GameObject itemRoot;
    public UILabel timeDur;
    public UILabel rechargedAmount;
    public UILabel progressStartValue;
    public UITexture rebateNpcTexture;
    public GameObject progressSliderContainer;
    public UIProgressBar progressSlider;
    public RebateChestInfo chestPrefab;

    /// <summary>
    /// Chest markers are instantiated on each rebuild and destroyed in ClearChestData; they are not
    /// pooled.
    /// </summary>
    private List<RebateChestInfo> chests = new List<RebateChestInfo>();
    /// <summary>
    /// Keyed by position in the sorted reward list. Add throws on a repeated key, so ClearData must
    /// empty it before each rebuild.
    /// </summary>
    private Dictionary<int, RebateRewardsSlotItemRenderer> itemDict = new Dictionary<int, RebateRewardsSlotItemRenderer>();
    private GameObjectPool itemPool = new GameObjectPool();

    void Start()
    {
        // Points the child viewport at the shared 2D UI camera; if no viewport is found, nothing
        // changes.
        var viewport = base.GetComponentInChildren<UIViewport>();
        if (null != viewport)
        {
            viewport.sourceCamera = UIManager.inst.ui2DCamera;
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // The pool must be initialized before UpdateUI, because CreateItemRenderer draws every row
        // from it.
        itemPool.Initialize(itemPrefab, itemRoot);

        AddEventHandler();

        // Fills the countdown label at once instead of waiting for the first oscillator tick.
        OnSecondEventHandler(0);
        ShowNPC();
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        // Unsubscribing stops the payload singleton from calling into a hidden dialog; ClearData
        // then releases the rows and destroys the chests.
        RemoveEventHandler();

        ClearData();
    }

    private void ShowNPC()
    {
        BuilderFactory.Instance.HandyBuild(rebateNpcTexture, "Texture/GUI_Textures/Recharge_NPC", null);
    }

    private void UpdateUI()
    {
        string amount = Utils.FormatThousands(RebateByRechargePayload.Instance.RechargedAmount.ToString());
        rechargedAmount.text = string.Format(Utils.XLAT("event_topup_rewards_already_topup_num"), "[FFD700]" + amount + "[-]");

        // Clearing first makes repeated calls from data pushes safe to run. Without it,
        // itemDict.Add would throw on the reused keys and chests would pile up.
        ClearData();
        ShowProgressSlider();
        ShowProgressNodeContent();
        ShowRebateRewardContent();
    }

    /// <summary>
    /// Returns the target of the step just before the bar's window, or 0 when the window starts at
    /// the first step. The bar's left label uses it to show where the window's progress begins.
    /// Example: a window starting at index 5 returns the target of index 4.
    /// </summary>
    private long GetStartRebateTargetAmount()
    {
        var rebateRewards = RebateByRechargePayload.Instance.RebateRewardsList;

        int startIndex = GetRebateStartIndex();
        long startValue = startIndex > 0 ? rebateRewards[startIndex - 1].TargetRechargeAmount : 0;

        return startValue;
    }

    /// <summary>
    /// Picks the first reward index shown on the bar. With five or fewer rewards it is 0. Otherwise
    /// it pages by fives to the page that holds the first uncollected step, and shifts the last
    /// page back so the window still holds five entries. Example with 12 rewards: first uncollected
    /// at 7 gives 5, a window of 5..9. First uncollected at 11 gives 12 − 5 = 7, because 11/5 is
    /// not below (12−1)/5. All collected also gives 7.
    /// </summary>
    private int GetRebateStartIndex()
    {
        var rebateRewards = RebateByRechargePayload.Instance.RebateRewardsList;
        int nodeCount = GetProgressNodeCount();
        if (rebateRewards.Count <= nodeCount)
        {
            return 0;
        }
        else
        {
            for (int i = 0; i < rebateRewards.Count; i++)
            {
                var rwd = rebateRewards[i];

                if (!rwd.Rebated)
                {
                    int idx = i / nodeCount;
                    if (idx == 0)
                    {
                        // The first uncollected step lies on the first page, so the window starts
                        // at 0.
                        return idx * ProgressSliderCount;
                    }
                    else
                    {
                        if (i / ProgressSliderCount < (rebateRewards.Count - 1) / ProgressSliderCount)
                        {
                            return idx * ProgressSliderCount;
                        }
                        else
                        {
                            return rebateRewards.Count - ProgressSliderCount;
                        }
                    }
                }
            }

            return rebateRewards.Count - ProgressSliderCount;
        }
    }

    private int GetProgressNodeCount()
    {
        return Mathf.Min(RebateByRechargePayload.Instance.RebateRewardsList.Count, ProgressSliderCount);
    }

    private void ShowProgressNodeContent()
    {
        // Old chests are destroyed before new ones are added, so a refresh after a collect leaves
        // no duplicates.
        ClearChestData();

        progressStartValue.text = Utils.FormatThousands(GetStartRebateTargetAmount().ToString());

        var rebateRewards = RebateByRechargePayload.Instance.RebateRewardsList;

        int borderWidth = progressSlider.foregroundWidget.width;
        Vector3 borderPosition = progressSlider.foregroundWidget.transform.localPosition;
        int nodeCount = GetProgressNodeCount();

        int k = 0;
        int j = GetRebateStartIndex();
        while (k < nodeCount)
        {
            var chest = NGUITools.AddChild(progressSliderContainer, chestPrefab.gameObject);
            NGUITools.SetActive(chest, true);

            // Each node is offset by k sixths of the foreground width from its local position. k *
            // borderWidth is integer math before the division by 6f. Example: a width of 600
            // places the nodes at +0, +100, …, +400.
            float xDis = borderPosition.x + k * borderWidth / 6f;
            chest.transform.localPosition = new Vector3(xDis, chestPrefab.transform.localPosition.y);

            RebateChestInfo chestInfo = chest.GetComponent<RebateChestInfo>();
            // j runs from the start index for nodeCount steps, and GetRebateStartIndex keeps that
            // range inside the list.
            chestInfo.SetData(rebateRewards[j]);
            chests.Add(chestInfo);

            k++;
            j++;
        }
    }

    /// <summary>
    /// Fills the bar in sixths. Each reached step in the window adds a full sixth; the first
    /// unreached step adds its fraction of the gap from the previous target, then the loop stops.
    /// Example: previous target 1000, this target 3000, 2000 recharged, slot j = 2 gives (2 + 0.5)
    /// / 6 ≈ 0.417. All five reached gives 5/6.
    /// </summary>
    private void ShowProgressSlider()
    {
        var rebateRewards = RebateByRechargePayload.Instance.RebateRewardsList;

        float value = 0f;
        int numNode = GetProgressNodeCount();
        long rebateAmount = RebateByRechargePayload.Instance.RechargedAmount;

        int i = GetRebateStartIndex();
        int j = 0;
        while (j < numNode && i >= 0)
        {
            if (i < rebateRewards.Count)
            {
                var reward = rebateRewards[i];

                if (rebateAmount < reward.TargetRechargeAmount)
                {
                    long targetValue = i > 0 ? reward.TargetRechargeAmount - rebateRewards[i - 1].TargetRechargeAmount : reward.TargetRechargeAmount;
                    long rechargeValue = i > 0 ? rebateAmount - rebateRewards[i - 1].TargetRechargeAmount : rebateAmount;
                    // A zero gap between consecutive targets would divide by zero; in that case
                    // the bar keeps whatever value it already had.
                    if (targetValue == 0)
                        break;
                    value = rechargeValue / (float)targetValue;
                    value = 1f / 6f * (value + j);

                    progressSlider.value = value;

                    break;
                }
                else
                {
                    value = (j + 1) / 6f;

                    progressSlider.value = value;
                }
            }

            i++;
            j++;
        }
    }

    /// <summary>
    /// Every reward gets a row, not just the steps in the bar's window.
    /// </summary>
    private void ShowRebateRewardContent()
    {
        var rebateRewards = RebateByRechargePayload.Instance.RebateRewardsList;

        for (int i = 0; i < rebateRewards.Count; i++)
        {
            var item = CreateItemRenderer(rebateRewards[i]);
            itemDict.Add(i, item);
        }

        Reposition();
    }

    private void OnRebateRewardsDataChanged()
    {
        UpdateUI();
    }

    /// <summary>
    /// Rows come from the pool, so each handler is removed before it is added. Otherwise a reused
    /// row would call the dialog twice per event.
    /// </summary>
    RebateRewardsSlotItemRenderer CreateItemRenderer(RebateByRechargeRewards rebateRewards)
    {
        GameObject itemObj = itemPool.AddChild(table.gameObject);
        itemObj.SetActive(true);

        RebateRewardsSlotItemRenderer item = itemObj.GetComponent<RebateRewardsSlotItemRenderer>();
        item.SetData(rebateRewards);
        item.OnCollectHandler -= OnCollectHandler;
        item.OnCollectHandler += OnCollectHandler;
        item.OnItemClickHandler -= OnRewardItemClickHandler;
        item.OnItemClickHandler += OnRewardItemClickHandler;

        return item;
    }

    /// <summary>
    /// By this point the row has already decoded the server reply into the payload. So only the bar
    /// and chests are redrawn here; the row refreshes itself.
    /// </summary>
    private void OnCollectHandler()
    {
        ShowProgressSlider();
        ShowProgressNodeContent();
    }

    /// <summary>
    /// Hides the tip panel (the parent of tipName) in every row before the pressed row shows its
    /// item tooltip.
    /// </summary>
    private void OnRewardItemClickHandler()
    {
        foreach (KeyValuePair<int, RebateRewardsSlotItemRenderer> pair in itemDict)
        {
            NGUITools.SetActive(pair.Value.tipName.transform.parent.gameObject, false);
        }
    }

    private void ClearData()
    {
        foreach (KeyValuePair<int, RebateRewardsSlotItemRenderer> pair in itemDict)
        {
            GameObject obj = pair.Value.gameObject;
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
            // Detaching before Destroy removes the chest from the container at once, since Destroy
            // only takes effect at the end of the frame.
            chests[i].transform.parent = null;
            GameObject.Destroy(chests[i].gameObject);
        }
        chests.Clear();
    }

    private void Reposition()
    {
        // Lays the rows out now, then moves the scroll view back to its start position.
        table.repositionNow = true;
        table.Reposition();

        scrollView.ResetPosition();

        // Turning the scroll view's object off and on reruns its disable and enable callbacks
        // after the layout change.
        scrollView.gameObject.SetActive(false);
        scrollView.gameObject.SetActive(true);
    }

    private void AddEventHandler()
    {
        // The payload handler is removed before it is added, so showing the dialog again cannot
        // subscribe it twice.
        Oscillator.Instance.secondEvent += OnSecondEventHandler;
        RebateByRechargePayload.Instance.OnRebateDataChanged -= OnRebateRewardsDataChanged;
        RebateByRechargePayload.Instance.OnRebateDataChanged += OnRebateRewardsDataChanged;
    }

    private void RemoveEventHandler()
    {
        // The oscillator is touched only when IsAvailable reports it. The payload's Instance
        // creates itself on demand, so the line after this needs no check.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondEventHandler;
        }
        RebateByRechargePayload.Instance.OnRebateDataChanged -= OnRebateRewardsDataChanged;
    }

    void OnSecondEventHandler(int time)
    {
        // Remaining time is EndTime minus the server clock. Decode sets EndTime to -1 for an empty
        // reply, so the dialog then closes on the next tick.
        long remainTime = RebateByRechargePayload.Instance.EndTime - NetServerTime.inst.ServerTimestamp;
        // The {0} slot is filled with an empty string, leaving only the translated text and the
        // formatted time.
        string strDesc = string.Format("{0}" + Utils.XLAT("event_finishes_num"), string.Empty, Utils.FormatTime(remainTime, true, false, true));
        timeDur.text = strDesc;
        if (remainTime <= 0)
        {
            UIManager.inst.CloseDlg();
        }
    }
}
