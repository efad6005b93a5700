/*
 * Keeps the client's view of the daily recharge packs: the decoded pack list, today's purchase
 * state, an on/off switch and the purchase flow. RequestServerData and RequestPurchaseState send
 * server requests and feed successful replies into Decode and ParsePurchaseState. BuyProduct
 * stores a finish action, starts a store purchase and arms a 60-second fallback. Completion comes
 * through one of three paths: the payment_success push (only when BuyThroughDailyPackage is set),
 * the failure callback, or the timer. Each path re-requests the state and runs the finish action
 * at most once. Initialize registers the push handler, so it must run before purchases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;

public class IAPDailyRechargePackagePayload
{
    /// <summary>
    /// This is the one shared instance, created lazily on first access through Instance.
    /// </summary>
    private static IAPDailyRechargePackagePayload m_Instance;
    List<IAPDailyRechargePackage> m_DailyPackages = new List<IAPDailyRechargePackage>();
    IAPDialyRechargePackageState m_purchasedPackageState;
    IAPDailyRechargePackage m_cachedPurchasedPackage;
    long m_expires;
    bool m_hasRequested = false;
    /// <summary>
    /// It starts true, so IsSwitchOff reports off until a purchase-state reply turns it on.
    /// </summary>
    bool m_isSwitchOff = true;
    /// <summary>
    /// The popup sets this before buying, and it lets OnPushPaymentSuccess ignore payment pushes
    /// that belong to other purchases.
    /// </summary>
    bool m_buyThroughDailyPackage = false;
    public List<int> popupIDs = new List<int>();
    public event Action onPackageDataReady;
    public event Action onPackagePurchased;
    Coroutine m_Coroutine;
    /// <summary>
    /// Holds the caller's finish action from BuyProduct; it is cleared after it runs.
    /// </summary>
    Action OnPurchaseFinished;

    public static IAPDailyRechargePackagePayload Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new IAPDailyRechargePackagePayload();
            }
            return m_Instance;
        }
    }

    public bool IsSwitchOff
    {
        get
        {
            return m_isSwitchOff;
        }
    }

    public long Expire
    {
        get
        {
            return m_expires;
        }
    }

    public bool HasRequested
    {
        get
        {
            return m_hasRequested;
        }
        set
        {
            m_hasRequested = value;
        }
    }

    public bool BuyThroughDailyPackage
    {
        get
        {
            return m_buyThroughDailyPackage;
        }
        set
        {
            m_buyThroughDailyPackage = value;
        }
    }

    public IAPDialyRechargePackageState PurchasedPackageState
    {
        get
        {
            return m_purchasedPackageState;
        }
    }

    public IAPDailyRechargePackage CachedPurchasedPackage
    {
        get
        {
            return m_cachedPurchasedPackage;
        }
        set
        {
            m_cachedPurchasedPackage = value;
        }
    }

    public void Initialize()
    {
        // Loads today's purchase state at once, in the loader form and with no callback.
        RequestPurchaseState(null, true);
        MessageHub.inst.GetPortByAction("payment_success").AddEvent(OnPushPaymentSuccess);
    }

    public void Dispose()
    {
        MessageHub.inst.GetPortByAction("payment_success").RemoveEvent(OnPushPaymentSuccess);
    }

    /// <summary>
    /// The flag is cleared first so one push causes one refresh. onPackagePurchased fires only if
    /// the refreshed counts contain the cached pack's internalID.
    /// </summary>
    void OnPushPaymentSuccess(object result)
    {
        if (m_buyThroughDailyPackage)
        {
            m_buyThroughDailyPackage = false;
            RequestPurchaseState((bool arg1, object arg2) =>
            {
                PublishPurchaseFinished();
                if (IsActuallyBought(m_cachedPurchasedPackage) && onPackagePurchased != null)
                {
                    onPackagePurchased();
                }
            }, true);          
        }
    }

    /// <summary>
    /// Returns true only for a non-null pack whose internalID is a key in the current counts,
    /// whatever the count is.
    /// </summary>
    private bool IsActuallyBought(IAPDailyRechargePackage package)
    {
        bool ret = false;
        if (package != null
            && m_purchasedPackageState != null && m_purchasedPackageState.BoughtPackagesDic != null
            && m_purchasedPackageState.BoughtPackagesDic.ContainsKey(package.internalID))
        {
            ret = true;
        }
        return ret;
    }

    /// <summary>
    /// The stored action is nulled after the call, so whichever of the push, failure or timer paths
    /// finishes later finds nothing left to run.
    /// </summary>
    void PublishPurchaseFinished()
    {
        if (OnPurchaseFinished != null)
        {
            OnPurchaseFinished();
            OnPurchaseFinished = null;
        }
    }

    /// <summary>
    /// Success is ignored here and handled by the payment_success push. On failure the state is
    /// re-requested, the blocker is dropped and the fallback timer is cancelled.
    /// </summary>
    void OnPurchaseCallback(bool success)
    {
        if (!success)
        {
            // In case some weird shit happens, we still request the server data
            RequestPurchaseState((bool arg1, object arg2) =>
            {
                PublishPurchaseFinished();
            });
            UIManager.inst.HideManualBlocker();
            StopCoroutine();
        }
    }

    void StopCoroutine()
    {
        if (m_Coroutine != null)
        {
            Utils.StopCoroutine(m_Coroutine);
            m_Coroutine = null;
        }
    }

    /// <summary>
    /// The list is cleared first, so a null or malformed reply leaves no packs. expires keeps its
    /// old value when absent. Keys under "packages" are ignored, and each Hashtable value becomes a
    /// pack. The list is sorted by type, and onPackageDataReady is raised only after a non-empty
    /// "packages" table.
    /// </summary>
    public void Decode(object orgData)
    {
        m_DailyPackages.Clear();
        Hashtable origin = orgData as Hashtable;
        if (origin == null)
        {
            return;
        }
        if (origin.Contains("expires"))
        {            
            m_expires = Utils.TryParseLong(origin, "expires");
        } 
        if (origin.Contains("packages"))
        {
            Hashtable packagesData = origin["packages"] as Hashtable;       
            if (packagesData == null)
            {
                return;
            }

            ArrayList key_value = new ArrayList();
            foreach (string key in packagesData.Keys)
            {
                key_value.Add(packagesData[key]);
            }
            if (key_value != null && key_value.Count == 0)
            {
                return;
            }
            for (int i = 0; i < key_value.Count; ++i)
            {
                IAPDailyRechargePackage item = new IAPDailyRechargePackage();
                Hashtable p = key_value[i] as Hashtable;
                if (p != null)
                {
                    item.Decode(p);
                    m_DailyPackages.Add(item);
                }
            }
            m_DailyPackages.Sort(Compare);
            if (onPackageDataReady != null)
            {
                onPackageDataReady();
            }
        }
    }

    /// <summary>
    /// Three cases apply. "ret" present and null turns the switch off. "ret" present and non-null
    /// leaves the switch unchanged. No "ret" turns it on. Whenever the switch ends up on, a fresh
    /// state object replaces the old one.
    /// </summary>
    public void ParsePurchaseState(object orgData)
    {
        Hashtable origin = orgData as Hashtable;
        if (origin == null)
        {
            return;
        }
        if (origin.ContainsKey("ret"))
        {
            if (origin["ret"] == null)
            {
                m_isSwitchOff = true;
            }
        }
        else
        {
            m_isSwitchOff = false;
        }
        if (!m_isSwitchOff)
        {
            m_purchasedPackageState = null;
            m_purchasedPackageState = new IAPDialyRechargePackageState();
            m_purchasedPackageState.Decode(origin);
        }
    }

    /// <summary>
    /// Returns false while no state has been parsed; otherwise it returns the server's all flag.
    /// </summary>
    public bool AreAllPackagesPurchased()
    {
        bool ret = false;
        if (m_purchasedPackageState != null)
        {
            if (m_purchasedPackageState.all)
            {
                ret = true;
            }
            else
            {
                ret = false;
            }
        }
        return ret;
    }

    /// <summary>
    /// Orders packs by ascending type. Math.Sign turns the long difference into -1, 0 or 1; for
    /// example, types 5 and 2 give 1.
    /// </summary>
    int Compare(IAPDailyRechargePackage x, IAPDailyRechargePackage y)
    {
        return Math.Sign(x.type - y.type);
    }

    /// <summary>
    /// Scans the whole list: if several packs share an internalID the last one wins, and it returns
    /// null when none match.
    /// </summary>
    public IAPDailyRechargePackage GetPackageById(long internalId)
    {
        IAPDailyRechargePackage package = null;
        for (int i = 0; i < m_DailyPackages.Count; ++i)
        {
            if (m_DailyPackages[i].internalID == internalId)
            {
                package = m_DailyPackages[i];
            }
        }
        return package;
    }

    /// <summary>
    /// Returns a new list of the same pack objects, so reordering it leaves the cache alone, but
    /// edits to the packs themselves are shared.
    /// </summary>
    public List<IAPDailyRechargePackage> GetDailyRechargePackages()
    {
        List<IAPDailyRechargePackage> packages = new List<IAPDailyRechargePackage>();
        for (int i = 0; i < m_DailyPackages.Count; ++i)
        {
            packages.Add(m_DailyPackages[i]);
        }
        return packages;
    }

    public void BuyProduct(string productId, string packageId, string groupId, Action finish = null)
    {
        OnPurchaseFinished = finish;
        // In the editor no store is used: the state is refreshed, finish runs and
        // onPackagePurchased fires without checking the counts.
        if (Application.isEditor)
        {
            RequestPurchaseState((bool arg1, object arg2) =>
            {
                PublishPurchaseFinished();
                if (onPackagePurchased != null)
                {
                    onPackagePurchased();
                }
            });
        }
        else
        {
            UIManager.inst.ShowManualBlocker();
            PaymentManager.Instance.BuyProduct(productId, packageId, groupId, string.Empty, OnPurchaseCallback);
            // Any earlier fallback is cancelled first, so only one 60-second timer is pending at a
            // time.
            StopCoroutine();
            // This fallback covers the case where neither the push nor the failure callback
            // arrives. After 60 seconds the state is re-requested, finish runs if still pending
            // and the blocker is hidden.
            m_Coroutine = Utils.ExecuteInSecs(60.0f, () =>
            {
                RequestPurchaseState((bool arg1, object arg2) =>
                {
                    PublishPurchaseFinished();
                    UIManager.inst.HideManualBlocker();
                    StopCoroutine();
                });
            });
        }
    }

    /// <summary>
    /// The loader flag chooses SendLoader or SendRequest. Decode runs only when ret is true. A
    /// non-null callback always receives ret and the raw reply.
    /// </summary>
    public void RequestServerData(System.Action<bool, object> callback, bool loader = false)
    {
        if (loader)
        {
            MessageHub.inst.GetPortByAction("DailyPackage:getDailyPackages").SendLoader(null, (bool ret, object data) =>
            {
                if (ret)
                {
                    Decode(data);
                }
                if (callback != null)
                {
                    callback(ret, data);
                }
            }
            , false, false);
        }
        else
        {
            MessageHub.inst.GetPortByAction("DailyPackage:getDailyPackages").SendRequest(null, (bool ret, object data) =>
            {
                if (ret)
                {
                    Decode(data);
                }
                if (callback != null)
                {
                    callback(ret, data);
                }
            }, true);
        }
    }

    /// <summary>
    /// Works like RequestServerData but for today's status, parsed by ParsePurchaseState when ret
    /// is true.
    /// </summary>
    public void RequestPurchaseState(System.Action<bool, object> callback, bool loader = false)
    {
        if (loader)
        {
            MessageHub.inst.GetPortByAction("DailyPackage:getStatusOfToday").SendLoader(null, (bool ret, object data) =>
            {
                if (ret)
                {
                    ParsePurchaseState(data);
                }
                if (callback != null)
                {
                    callback(ret, data);
                }
            }, false, false);
        }
        else
        {
            MessageHub.inst.GetPortByAction("DailyPackage:getStatusOfToday").SendRequest(null, (bool ret, object data) =>
            {
                if (ret)
                {
                    ParsePurchaseState(data);
                }
                if (callback != null)
                {
                    callback(ret, data);
                }
            }, true);
        }
    }
}
