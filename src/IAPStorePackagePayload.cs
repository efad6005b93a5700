/*
 * Lazily created singleton that keeps the store's purchasable package list in step with the server
 * and drives purchases. Initialize does a loader request and subscribes one handler to four push
 * actions, and Dispose unsubscribes the same four. Each refresh here goes through
 * RequestServerData, which decodes on success, calls PaymentManager.TriggerBuy and then runs the
 * caller's callback. Decode rebuilds m_Packages sorted by group priority and raises
 * OnPackageDataChanged. A purchase stores its finish callback in OnPurchaseFinished. That callback
 * fires once, from whichever comes first: a failed-purchase callback, the one-second timer, or a
 * payment push.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

public class IAPStorePackagePayload
{
    public event Action<object> OnPurchaseSucceed;
    public event Action OnPackageDataChanged;

    private static IAPStorePackagePayload m_Instance;

    /// <summary>
    /// The pending one-second timer of the last purchase; StopCoroutine cancels it and sets it to
    /// null.
    /// </summary>
    private Coroutine m_Coroutine ;
    /// <summary>
    /// Holds one caller callback at a time; a new purchase overwrites a pending one.
    /// </summary>
    private Action OnPurchaseFinished;

    private List<IAPStorePackage> m_Packages = new List<IAPStorePackage>();

    private long _policy = 0;

    /// <summary>
    /// Defaults to "1" and returns to "1" whenever a decoded payload lacks "show_btn".
    /// </summary>
    private string _showBtn = "1";

    /// <summary>
    /// Unlike _showBtn, keeps its previous value when a payload lacks "top7".
    /// </summary>
    private string _topSeven = string.Empty;

    private long _top7PaymentLevel = 0;

    /// <summary>
    /// Set only from outside; only Dispose clears it.
    /// </summary>
    private IAPStorePackage _recommendedPackage = null;

    public long Policy
    {
        get
        {
            return this._policy;
        }
    }

    public string TopSeven
    {
        get
        {
            return this._topSeven;
        }
    }

    public long Top7PaymentLevel
    {
        get
        {
            return this._top7PaymentLevel;
        }
    }

    public IAPStorePackage RecommendedPackage
    {
        get
        {
            return this._recommendedPackage;
        }
        set
        {
            this._recommendedPackage = value;
        }
    }

    public static IAPStorePackagePayload Instance
    {
        get
        {
            if (m_Instance == null)
                m_Instance = new IAPStorePackagePayload();
            return m_Instance;
        }
    }

    public void Initialize()
    {
        // The loader flag makes this first load use SendLoader instead of SendRequest.
        RequestServerData(null, true);
        // One handler serves all four actions, so any of them counts as a completed payment.
        MessageHub.inst.GetPortByAction("payment_success").AddEvent(OnPushPaymentSuccess);
        MessageHub.inst.GetPortByAction("anniversary_package").AddEvent(OnPushPaymentSuccess);
        MessageHub.inst.GetPortByAction("merlin_pay_success").AddEvent(OnPushPaymentSuccess);
        MessageHub.inst.GetPortByAction("dragon_phantom_pay_success").AddEvent(OnPushPaymentSuccess);
    }

    public void Dispose()
    {
        MessageHub.inst.GetPortByAction("payment_success").RemoveEvent(OnPushPaymentSuccess);
        MessageHub.inst.GetPortByAction("anniversary_package").RemoveEvent(OnPushPaymentSuccess);
        MessageHub.inst.GetPortByAction("merlin_pay_success").RemoveEvent(OnPushPaymentSuccess);
        MessageHub.inst.GetPortByAction("dragon_phantom_pay_success").RemoveEvent(OnPushPaymentSuccess);
        // Assigning null drops every subscriber.
        OnPurchaseSucceed = null;
        OnPackageDataChanged = null;
        _recommendedPackage = null;
    }

    /// <summary>
    /// Raises OnPurchaseSucceed before the refresh, so listeners still see the old package list.
    /// The refresh callback then finishes the purchase, hides the blocker and stops the timer,
    /// whether or not the refresh succeeded.
    /// </summary>
    private void OnPushPaymentSuccess(object result)
    {
        if (OnPurchaseSucceed != null)
        {
            OnPurchaseSucceed(result);
        }

        RequestServerData(delegate (bool a, object b)
        {
            PublishPurchaseFinished();
            UIManager.inst.HideManualBlocker();
            this.StopCoroutine();
        });
    }

    public void Decode(object orgData)
    {
        // Clearing first means a null or non-Hashtable payload leaves an empty list and returns
        // without raising OnPackageDataChanged.
        m_Packages.Clear();

        Hashtable hashData = orgData as Hashtable;
        if (hashData == null)
            return;

        if (hashData.Contains("show_btn"))
        {
            _showBtn = hashData["show_btn"].ToString();
        }
        else
        {
            _showBtn = "1";
        }

        DatabaseTools.UpdateData(hashData, "iap_policy", ref _policy);

        ArrayList list = null;
        if (hashData.Contains("content"))
            list = hashData["content"] as ArrayList;
        // Without "content" the list stays empty and the "lucky" and "top7" keys are skipped, but
        // _showBtn and _policy are already updated.
        if (list == null)
            return;

        for (int i = 0; i < list.Count; ++i)
        {
            Hashtable itemData = list[i] as Hashtable;
            IAPStorePackage package = new IAPStorePackage();
            package.Decode(itemData);

            // Entries whose Decode produced no priceInfo are dropped.
            if (package.priceInfo != null)
            {
                m_Packages.Add(package);
            }
        }

        // Orders by ascending group priority; List.Sort is not stable, so packages with equal
        // priority may swap.
        m_Packages.Sort(IAPPackageCompare);

        if (hashData.Contains("lucky"))
        {
            MarksmanPayload.Instance.Decode(hashData["lucky"] as Hashtable);
        }
        if (hashData.Contains("top7"))
        {
            _topSeven = hashData["top7"].ToString();
        }

        if (hashData.ContainsKey("top7_level"))
        {
            _top7PaymentLevel = Utils.TryParseLong(hashData, "top7_level");
        }

        // Raised only when the decode gets this far.
        if (OnPackageDataChanged != null)
        {
            OnPackageDataChanged();
        }
    }

    public void PushPackageDataChanged()
    {
        if (OnPackageDataChanged != null)
        {
            OnPackageDataChanged();
        }
    }

    /// <summary>
    /// Higher CalculatePriority comes first. On a tie, type 5 groups put the cheaper package first
    /// and other groups put the higher paymentLevel first. Example: priorities 3 for x and 1 for y
    /// give Sign(1 - 3) = -1, so x sorts first.
    /// </summary>
    private static int PackageRecommondCompare(IAPStorePackage x, IAPStorePackage y)
    {
        if (x.CalculatePriority(x.group.type) == y.CalculatePriority(y.group.type))
        {
            if (x.group.type == 5)
            {
                return Math.Sign(x.priceInfo.price - y.priceInfo.price);
            }
            else
            {
                return Math.Sign(y.paymentLevel - x.paymentLevel);
            }
        }
        return Math.Sign(y.CalculatePriority(y.group.type) - x.CalculatePriority(x.group.type));
    }

    /// <summary>
    /// Ascending group priority: priorities 2 and 5 give Sign(-3) = -1, so 2 sorts first.
    /// </summary>
    private static int IAPPackageCompare(IAPStorePackage x, IAPStorePackage y)
    {
        return Math.Sign(x.group.priority - y.group.priority);
    }

    public List<IAPStorePackage> GetRecommondedPackages()
    {
        List<IAPStorePackage> packages = new List<IAPStorePackage>();
        for (int i = 0; i < m_Packages.Count; i++)
        {
            if (m_Packages[i].CanPurchase)
            {
                packages.Add(m_Packages[i]);
            }
        }
        // Sorts a copy; m_Packages keeps its priority order.
        packages.Sort(PackageRecommondCompare);

        return packages;
    }

    public List<IAPStorePackage> GetAvailablePackages()
    {
        List<IAPStorePackage> packages = new List<IAPStorePackage>();
        for (int i = 0; i < m_Packages.Count; i++)
        {
            if (m_Packages[i].CanPurchase)
            {
                packages.Add(m_Packages[i]);
            }
        }
        return packages;
    }

    /// <summary>
    /// Returns the first purchasable match in group-priority order, or null.
    /// </summary>
    public IAPStorePackage GetAvailablePackage(string productId)
    {
        for (int i = 0; i < m_Packages.Count; i++)
        {
            if (m_Packages[i].CanPurchase && m_Packages[i].package.productId == productId)
            {
                return m_Packages[i];
            }
        }
        return null;
    }

    public IAPStorePackage GetFirstAvailablePackage()
    {
        for (int i = 0; i < m_Packages.Count; i++)
        {
            if (m_Packages[i].CanPurchase)
            {
                return m_Packages[i];
            }
        }
        return null;
    }

    public string GetShowBtnState()
    {
        return _showBtn;
    }

    /// <summary>
    /// The server validates and creates the order before the platform purchase starts. When ret is
    /// false no branch runs, so finish stays pending until a later publish.
    /// </summary>
    public void BuyProduct(string productId, string packageId, string groupId, Action finish = null)
    {
        OnPurchaseFinished = finish;

        Hashtable postData = new Hashtable();
        postData["package_id"] = packageId;
        postData["group_id"] = groupId;
        MessageHub.inst.GetPortByAction("player:validateAndCreateOrder").SendRequest(postData, delegate (bool ret, object data)
        {
            if (ret)
            {
                Hashtable hashData = data as Hashtable;
                long can_buy = 0;

                // can_buy starts at 0, so any value other than 1 takes the sold-out branch.
                DatabaseTools.UpdateData(hashData, "can_buy", ref can_buy);
                if (can_buy == 1)
                {
                    string orderId = string.Empty;
                    DatabaseTools.UpdateData(hashData, "order_id", ref orderId);

                    // In the editor the platform purchase is skipped; only a refresh and finish
                    // run.
                    if (Application.isEditor)
                    {
                        RequestServerData(delegate (bool a, object b)
                        {
                            PublishPurchaseFinished();
                        });
                    }
                    else
                    {
                        // The blocker stays up until a failed-purchase callback, the timer's
                        // refresh or a payment push hides it.
                        UIManager.inst.ShowManualBlocker();
                        PaymentManager.Instance.BuyProduct(productId, packageId, groupId, orderId, OnPurchaseCallback);
                        // Stops any earlier timer so only one is pending.
                        StopCoroutine();
                        // Whichever of this timer, a failed OnPurchaseCallback or a push runs
                        // first calls finish; the later ones find OnPurchaseFinished null.
                        m_Coroutine = Utils.ExecuteInSecs(1.0f, delegate () {
                            RequestServerData(delegate (bool a, object b)
                            {
                                PublishPurchaseFinished();
                                UIManager.inst.HideManualBlocker();
                                StopCoroutine();
                            });
                        });
                    }
                }
                else
                {
                    UIManager.inst.toast.Show(Utils.XLAT("iap_package_1_year_celebration_sold_out_notice"), null, 3, false);

                    RequestServerData(delegate (bool a, object b)
                    {
                        PublishPurchaseFinished();
                    });
                }
            }
        }, true);
    }

    /// <summary>
    /// Unlike BuyProduct, there is no server validation and no refresh: the timer only finishes and
    /// hides the blocker.
    /// </summary>
    public void BuySpecialProduct(long iapId, string productId, string packageName, string groupName, Action finish = null)
    {
        OnPurchaseFinished = finish;
        if (Application.isEditor)
        {
            PublishPurchaseFinished();
        }
        else
        {
            UIManager.inst.ShowManualBlocker();
            PaymentManager.Instance.BuyIapProduct(productId, iapId.ToString(), packageName, groupName, OnPurchaseCallback);
            StopCoroutine();
            m_Coroutine = Utils.ExecuteInSecs(1.0f, delegate () {
                PublishPurchaseFinished();
                UIManager.inst.HideManualBlocker();
                StopCoroutine();
            });

        }
    }

    private void PublishPurchaseFinished()
    {
        if (OnPurchaseFinished != null)
        {
            OnPurchaseFinished();
            // Cleared after the call so finish runs at most once for each purchase.
            OnPurchaseFinished = null;
        }
    }

    private void OnPurchaseCallback(bool success)
    {
        // Success does nothing here; completion waits for the timer or a payment push.
        if (!success)
        {
            PublishPurchaseFinished();
            UIManager.inst.HideManualBlocker();
            StopCoroutine();
        }
    }

    private void StopCoroutine()
    {
        if (m_Coroutine != null)
        {
            Utils.StopCoroutine(m_Coroutine);
            m_Coroutine = null;
        }
    }

    private void RequestServerData(Action<bool, object> callback, bool loader = false)
    {
        if (loader)
        {
            MessageHub.inst.GetPortByAction("Player:getIapPackage").SendLoader(null, delegate (bool ret, object data)
            {
                // Decoding only on success keeps the old list when the request fails.
                if (ret)
                    Decode(data);

                // Runs whether or not the request succeeded.
                PaymentManager.Instance.TriggerBuy();

                if (callback != null)
                    callback(ret, data);
            }, false, false);
        }
        else
        {
            MessageHub.inst.GetPortByAction("Player:getIapPackage").SendRequest(null, delegate (bool ret, object data)
            {
                if (ret)
                    Decode(data);

                PaymentManager.Instance.TriggerBuy();

                if (callback != null)
                    callback(ret, data);
            }, true);
        }
    }
}
