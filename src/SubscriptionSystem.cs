/*
 * A lazily created singleton holds the player's subscription state from the server and drives
 * buying, resuming and collecting the subscription. RequestSubscribeDataNonBlock asks the server
 * for the state. OnReceiveData copies the last-reward time, expiration time, started flag and
 * package name into fields, then fires SubscriptionEvents.updateEvent and
 * subscriptionSuccessEvent. IsActive, CanCollect, HasStarted and RemainDays are computed from
 * those fields against server time on each call. A purchase shows a blocker and listens for a
 * payment-success push. The push or a 60-second timer refreshes the state and clears both, and a
 * failed purchase only clears them.
 */
using System.Collections;
using System.Text;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;

public class SubscriptionSystem
{
    #region Circle menu Subscribe
    private const string subscribeCircleMenuIcon = "icon_subscribe";
    private const string subscribeCircleMenuTextKey = "id_subscription";

    public string CircleMenuIcon
    {
        get { return SubscriptionSystem.subscribeCircleMenuIcon; }
    }

    public string CircleMenuTextKey
    {
        get { return subscribeCircleMenuTextKey; }
    }

    /// <summary>
    /// True exactly when today's reward can be claimed; GetHighLevelQuickOpenIcon gives the collect
    /// icon in that case and an empty string otherwise.
    /// </summary>
    public bool HasHighLevelQuickOpen()
    {
        return CanCollect();
    }

    const string collectIcon = "VIP_plus/science";

    public string GetHighLevelQuickOpenIcon()
    {
        if (CanCollect())
        {
            return collectIcon;
        }
        else
        {
            return string.Empty;
        }
    }
    #endregion

    #region API Define
    const string LAST_REWARD_TIME = "last_award_time";
    const string EXPIRATION_TIME = "expiration_date";
    const string UID = "uid";
    const string PACKAGE = "package_name";
    const string IS_SUBSCRIBED = "is_subscribed";
    #endregion

    private bool openSubscrition;
    private bool isActive;
    /// <summary>
    /// Raw is_subscribed value from the server; HasStarted treats any non-zero value as started.
    /// </summary>
    private long hasStarted;
    private double last_award_time;
    private double expirte_time;
    private string curPackage = string.Empty;

    static SubscriptionSystem m_Inst = null;
    /// <summary>
    /// Created on first access, with Init run once right after construction.
    /// </summary>
    public static SubscriptionSystem Instance { get
        {
            if(m_Inst == null)
            {
                m_Inst = new SubscriptionSystem();
                m_Inst.Init();
            }
            return m_Inst;
        } }
    public event System.Action subscriptionSuccessEvent;

    public bool OpenSubscribe
    {
        get
        {
            return openSubscrition;
        }
        set
        {
            openSubscrition = value;
        }
    }

    void Init()
    {
    }

    /// <summary>
    /// On failure no field changes and no event fires. On success both events fire whether or not
    /// any field changed.
    /// </summary>
    void OnReceiveData(bool ret, object data)
    {
        if(ret)
        {
            Hashtable info = data as Hashtable;
            bool changed = false;
            changed |= DatabaseTools.UpdateData(info, LAST_REWARD_TIME, ref last_award_time);
            changed |= DatabaseTools.UpdateData(info, EXPIRATION_TIME, ref expirte_time);
            changed |= DatabaseTools.UpdateData(info, IS_SUBSCRIBED, ref hasStarted);
            changed |= DatabaseTools.UpdateData(info, PACKAGE, ref curPackage);

            bool active = IsActive();
            UnityEngine.Debug.Log(string.Format("{0} request data success,isactive {1}", UnityEngine.Time.time, active));
                SubscriptionEvents.updateEvent.Invoke();
            if( subscriptionSuccessEvent != null)
            {
                subscriptionSuccessEvent();
            }
           
        }
    }

    public  void RequestSubscribeDataNonBlock()
    {
        // The request does not block input; the reply arrives in OnReceiveData.
        MessageHub.inst.GetPortByAction("player:getSubscriptionState").SendLoader(null, OnReceiveData,true,false);
    }

    /// <summary>
    /// The popup opens first with the cached state and updates when the reply fires the update
    /// event.
    /// </summary>
    public void Start()
    {
        UIManager.inst.OpenPopup("SubscibePopup");
        RequestSubscribeDataNonBlock();
    }

    public bool IsActive()
    {
        bool active = NetServerTime.inst.UpdateTime < expirte_time;
        return active;
    }

    public bool CanCollect()
    {
        bool active = IsActive();
        // Counts as collected when the last reward time falls on the current server day.
        bool collected = NetServerTime.inst.IsToday(last_award_time);
        return active && !collected;
    }

    public bool HasStarted()
    {
        return hasStarted != 0;
    }

    public int RemainDays()
    {
        var day = expirte_time - NetServerTime.inst.UpdateTime;
        // The difference is cast to int before dividing, so the result is whole days floored:
        // 200000 seconds gives 2, and a past expiration gives a negative value that is clamped to
        // 0.
        int ret = (int)day / 86400;
        if (ret < 0)
            ret = 0;

        return ret;

    }

    /// <summary>
    /// Buys the first configured subscription, not the current package. StartBuy runs first so that
    /// the blocker and push listener are in place before any result arrives.
    /// </summary>
    public void activateSubscription()
    {
        var info = ConfigManager.inst.DB_Subscription.GetFirstInfo();
        StartBuy();
        PaymentManager.Instance.BlockBuyProduct(GetProductID(info.pay_id), string.Empty, string.Empty, (ret) =>
        {
            if (!ret)
            {
                ClearBuy();
            }
        });
    }

    public void cancelSubscription()
    {
        isActive = false;

        SubscriptionEvents.updateEvent.Invoke();
    }

    public void collectSubscription()
    {
        if (!CanCollect())
            return;

        UIManager.inst.ShowManualBlocker();

        MessageHub.inst.GetPortByAction("player:subscriptionRewards").SendRequest(null, (ret, data) =>
        {
            UIManager.inst.HideManualBlocker();
            if (ret)
            {
                // Setting the time locally makes CanCollect false at once, before the refreshed
                // state comes back from RequestSubscribeDataNonBlock.
                last_award_time = NetServerTime.inst.UpdateTime;

                SubscriptionEvents.updateEvent.Invoke();
                RequestSubscribeDataNonBlock();
                var info = GetSubInfo();
                List<IconData> datas = new List<IconData>();
                // Queues every reward of the current package for the collection animation.
                foreach(KeyValuePair<long,int> pair in info.rewards)
                {
                    int count = pair.Value;
                    ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(pair.Key);
                    ItemRewardInfo.Data rewardData = new ItemRewardInfo.Data();
                    rewardData.icon = item.ImagePath;
                    rewardData.count = count;
                    RewardsCollectionAnimator.Instance.items.Add(rewardData);
                }
                RewardsCollectionAnimator.Instance.CollectItems(false);
                UIManager.inst.CloseTopPopup(null);
            }
        }, false);
    }

    public void resumeSubscription()
    {

        activateSubscription();

    }

    /// <summary>
    /// Resolves the store product id from one of two config tables, chosen by IsOpenConfigMerge;
    /// when no entry is found, payId itself is returned.
    /// </summary>
    public string GetProductID(string payId)
    {
        if (PaymentManager.Instance.IsOpenConfigMerge)
        {
            string productID = payId;
            string temp = ConfigManager.inst.DB_IAPPlatform_New.GetProductID(payId);
            if(!string.IsNullOrEmpty(temp))
            {
                productID = temp;
            }
            return productID;
        }
        else
        {
            string productID = payId;
            IAPPlatformInfo iapPlatformInfo = ConfigManager.inst.DB_IAPPlatform.Get(UnityEngine.Application.platform, payId);
            if (iapPlatformInfo != null)
            {
                productID = iapPlatformInfo.product_id;
            }

            return productID;
        }

    }

    public SubscriptionInfo GetSubInfo()
    {
        SubscriptionInfo info = null;
        if (curPackage != null && curPackage != string.Empty)
        {
            info = ConfigManager.inst.DB_Subscription.GetByPayId(curPackage);
        }
        if (info == null)
        {
            info = ConfigManager.inst.DB_Subscription.GetFirstInfo();
        }
        return info;
    }

    void OnPushPaymentSuccess(object data)
    {
        RequestSubscribeDataNonBlock();
        ClearBuy();
    }

    UnityEngine.Coroutine _coroutine;
    /// <summary>
    /// Cancels the pending 60-second timeout, if any.
    /// </summary>
    void StopCoroutine()
    {
        if(_coroutine != null)
        {
            Utils.StopCoroutine(_coroutine);
            _coroutine = null;
        }
    }

    void OnTimeOut()
    {
        //assure after complete buy dialog
        RequestSubscribeDataNonBlock();
        ClearBuy();
    }

    /// <summary>
    /// The timeout covers the case where neither the push nor a failed result arrives, so the
    /// blocker is released after 60 seconds.
    /// </summary>
    void StartBuy()
    {
        StopCoroutine();
        //to client blocker
        _coroutine = Utils.ExecuteInSecs(60, OnTimeOut);

        UIManager.inst.ShowManualBlocker();
        MessageHub.inst.GetPortByAction("payment_success").AddEvent(OnPushPaymentSuccess);
    }

    void ClearBuy()
    {
        StopCoroutine();
        MessageHub.inst.GetPortByAction("payment_success").RemoveEvent(OnPushPaymentSuccess);
        UIManager.inst.HideManualBlocker();
    }

    /// <summary>
    /// Joins item names and counts with commas and no trailing comma: two rewards A with 3 and B
    /// with 1 give "A×3,B×1". The i++ comparison detects the last entry.
    /// </summary>
    public static string GetRewardsContent(SubscriptionInfo info)
    {
        StringBuilder sb = new StringBuilder();
        int i = 0;
        foreach (KeyValuePair<long, int> pair in info.rewards)
        {
            long id = pair.Key;
            int count = pair.Value;
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(id);
            sb.Append(item.LocName);
            sb.Append("×");
            sb.Append(count.ToString());
            if (i++ != info.rewards.Count - 1)
                sb.Append(",");
        }
        return sb.ToString();
    }
}
