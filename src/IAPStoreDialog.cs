/*
 * Main store dialog: lists every available package and every gold offer as cloned rows in one
 * scrolling table, keeps the gold balance label current, and logs package purchases as a BI event.
 * OnOpen subscribes to user data, purchase success and package data events, and OnClose removes
 * the same handlers, so they run only while the dialog is open. Every rebuild goes through
 * UpdateListUI, which only sets a flag; the next LateUpdate lays out the table and scrolls to the
 * package group or gold offer whose id is stored. The bind popup is held back while the dialog is
 * open and is shown on close if a purchase succeeded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using Ixnelix;
using I2.Loc;
using UI;
using UnityEngine;
using JetBrains.Annotations;

/// <summary>
/// One key/value pair of the BI payload.
/// </summary>
public class IAPPackagePurchaseBICell
{
    public string key;
    public string value;
}

/// <summary>
/// BI payload of up to three cells, serialized to JSON by PushBIOnPaymentSuccess; all cells stay
/// null when the purchase result has no package id.
/// </summary>
public class IAPPackagePurchaseBIItem
{
    [CanBeNull]
    public IAPPackagePurchaseBICell d_c1;
    [CanBeNull]
    public IAPPackagePurchaseBICell d_c2;
    [CanBeNull]
    public IAPPackagePurchaseBICell d_c3;
}

public class IAPStoreDialog : Dialog
{
    public class Parameter : Dialog.DialogParameter
    {
        /// <summary>
        /// Kept as text and parsed to a long in OnOpen.
        /// </summary>
        public string groupId;
        public string enterSource; //From Where
    }

    public UILabel m_GoldCount;
    public GameObject m_PackagePrefab;
    public GameObject m_GoldPrefab;
    public UITable m_Table;
    public UIScrollView m_ScrollView;
    public UILabel m_monthlySpecial;
    public UITexture m_BgTextrue;
    public UIButton myCard;

    // Misc
    private bool m_NeedToTip = false;
    /// <summary>
    /// Set by UpdateListUI and cleared by the next LateUpdate, so several rebuilds in one frame
    /// lead to a single layout and focus pass.
    /// </summary>
    private bool m_Reposition = false;
    /// <summary>
    /// Group to scroll to: set from the open parameter, cleared when a purchase starts, and set to
    /// the bought group when it ends.
    /// </summary>
    private long m_GroupId = 0;
    /// <summary>
    /// Gold offer to scroll to; it is cleared and set the same way as m_GroupId.
    /// </summary>
    private long m_GoldId = 0;
    private List<IAPStoreRenderer> m_ItemList = new List<IAPStoreRenderer>();


    private string m_EnterSource = string.Empty;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        Parameter parameter = orgParam as Parameter;
        if (parameter != null)
        {
            // A groupId that fails to parse leaves m_GroupId at 0.
            long.TryParse(parameter.groupId, out m_GroupId);
            m_EnterSource = parameter.enterSource == null ? string.Empty : parameter.enterSource;
        }

        // Delay to not show Bind Popup
        AccountManager.Instance.DelayShowBind = true;

        // We should process data changed event here
        DBManager.inst.DB_User.onDataChanged += OnUserDataChanged;
        // OnClose removes these same handlers, so each open must be paired with a close, or the
        // handlers run twice.
        IAPStorePackagePayload.Instance.OnPurchaseSucceed += OnPaymentSuccess;
        IAPStorePackagePayload.Instance.OnPackageDataChanged += OnPackageDataChanged;

        if (myCard != null)
        {
            NGUITools.SetActive(myCard.gameObject, CustomDefine.IsMyCardDefine());
        }

        m_monthlySpecial.text = ScriptLocalization.Get("iap_this_month_deal_title", true);
        // UpdateListUI also fills the gold label and requests the deferred layout.
        UpdateListUI();
    }

    public void ShowMyCard()
    {
        PaymentManager.Instance.ShowMyCard();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);

        ClearItemList();
        DBManager.inst.DB_User.onDataChanged -= OnUserDataChanged;
        IAPStorePackagePayload.Instance.OnPurchaseSucceed -= OnPaymentSuccess;
        IAPStorePackagePayload.Instance.OnPackageDataChanged -= OnPackageDataChanged;

        // Recover normal behavior
        AccountManager.Instance.DelayShowBind = false;
        // Set by OnPaymentSuccess, so the bind popup is shown once on close after one or more
        // successful purchases.
        if (m_NeedToTip)
        {
            m_NeedToTip = false;
            AccountManager.Instance.ShowBindPop();
        }
    }

    void LateUpdate()
    {
        if (m_Reposition)
        {
            m_Reposition = false;
            Reposition();
            // Both focus calls run; when both ids match rows, the gold row is centered last and
            // decides the final scroll position.
            FocusPackage(m_GroupId);
            FocusGold(m_GoldId);
        }
    }

    // User - Gold
    private void OnUserDataChanged(long uid)
    {
        // Changes to other users are ignored.
        if (uid == PlayerData.inst.uid)
        {
            m_GoldCount.text = Utils.FormatThousands(PlayerData.inst.userData.currency.gold.ToString());
        }
    }

    // UpdateUI
    private void UpdateListUI()
    {
        // Refreshes the gold label directly instead of waiting for a data change event.
        OnUserDataChanged(PlayerData.inst.uid);

        ClearItemList();
        UpdatePackage();
        UpdateGold();
        BuilderFactory.Instance.HandyBuild(m_BgTextrue, "Texture/IAP/bg_iap_package_1", null, false, true, string.Empty);
        // The layout is deferred to LateUpdate rather than run on the rows just cloned.
        m_Reposition = true;
    }

    private void Reposition()
    {
        m_Table.Reposition();
        m_ScrollView.ResetPosition();
    }

    private void ClearItemList()
    {
        foreach (IAPStoreRenderer re in m_ItemList)
        {
            re.gameObject.SetActive(false);
            re.transform.parent = null;
            UnityEngine.Object.Destroy(re.gameObject);
        }

        m_ItemList.Clear();
    }

    private void UpdatePackage()
    {
        List<IAPStorePackage> packageList = IAPStorePackagePayload.Instance.GetAvailablePackages();
        // The count and the 1-based index are captured for the view trace; for example, the third
        // of five packages is traced as index 3, total 5.
        int totalCount = packageList.Count;
        for (int i = 0; i < packageList.Count; ++i)
        {
            IAPStorePackage package = packageList[i];
            GameObject go = GameObject.Instantiate(m_PackagePrefab);
            go.SetActive(true);
            go.transform.parent = m_Table.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;

            IAPStorePackageRenderer re = go.GetComponent<IAPStorePackageRenderer>();
            // Declared inside the loop so each closure captures its own index, not the last value
            // of i.
            int index = i + 1;
            re.SetData(package, OnPurchaseBegin, OnPurchasePackageEnd, delegate
            {
                // Price after discount, where discount is a percent of the list price: price 10
                // with discount 80 gives 8.
                double price = package.priceInfo.price * package.package.discount / 100d;
                OperationTrace.TraceViewShopItemDetail("IAP", package.id, index, totalCount, package.priceInfo.price,
                    SubscriptionSystem.Instance.IsActive(), price, package.LeftTime); 
            });
            m_ItemList.Add(re);
        }
    }

    private void UpdateGold()
    {
        List<IAPGoldInfo> goldInfoList = ConfigManager.inst.DB_IAPGold.GetDataList();
        for (int i = 0; i < goldInfoList.Count; ++i)
        {
            IAPGoldInfo goldInfo = goldInfoList[i];
            GameObject go = GameObject.Instantiate(m_GoldPrefab);
            go.SetActive(true);
            go.transform.parent = m_Table.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;

            IAPStoreGoldRenderer re = go.GetComponent<IAPStoreGoldRenderer>();
            re.SetData(goldInfo, OnPurchaseBegin, OnPurchaseGoldEnd);
            m_ItemList.Add(re);
        }
    }

    private void PushBIOnPaymentSuccess(object result)
    {
        // A result that is not a Hashtable is handled like one without a package id.
        Hashtable re = result as Hashtable;
        IAPPackagePurchaseBIItem item = new IAPPackagePurchaseBIItem();

        string ret = string.Empty;

        // Without a package id, ret stays empty and the event is still sent when the SDK is
        // installed; the editor return only applies when an id is present.
        if (re != null && re.ContainsKey("package_id") == true)
        {
            item.d_c1 = new IAPPackagePurchaseBICell();
            item.d_c1.key = "package_id";
            item.d_c1.value = re["package_id"].ToString();
        
            item.d_c2 = new IAPPackagePurchaseBICell();
            item.d_c2.key = "enterSource";
            item.d_c2.value = m_EnterSource;

            item.d_c3 = new IAPPackagePurchaseBICell();
            item.d_c3.key = "is_active";
            // "1" when the UI manager reports an auto-opened dialog, otherwise "0".
            item.d_c3.value = UIManager.inst.ExistAutoOpened ? "1" : "0";
            
            ret = Utils.Object2Json(item);

            if (Application.isEditor)
            {
                return;
            }
        }

        if (IxnelixSdk.Instance.IsSdkInstalled())
        {
            IxnelixBi.Instance.TraceEvent("package_payment_success", ret);
        }
    }

    // Event Handler
    private void OnPaymentSuccess(object result)
    {
        // Every row redraws after any successful purchase, not only the row that was bought.
        foreach (IAPStoreRenderer re in m_ItemList)
        {
            re.UpdateUI();
        }

        m_NeedToTip = true;
        PushBIOnPaymentSuccess(result);
    }

    private void OnPackageDataChanged()
    {
        // A full rebuild, which also sets the flag for the next layout and focus pass.
        UpdateListUI();
    }

    // Focus
    private void FocusPackage(long groupId)
    {
        IAPStorePackageRenderer re = FindPackageItem(groupId);
        if (re != null)
        {
            FocusChild(re.transform);
        }
    }

    private void FocusGold(long goldId)
    {
        IAPStoreGoldRenderer re = FindGoldItem(goldId);
        if (re != null)
        {
            FocusChild(re.transform);
        }
    }

    private void FocusChild(Transform t)
    {
        // Corners 0 and 2 are opposite corners, so their midpoint is the center of the visible
        // panel area.
        Vector3[] corners = m_ScrollView.panel.worldCorners;
        Vector3 center = (corners[2] + corners[0]) * 0.5f;
        Vector3 cVec = m_ScrollView.panel.transform.InverseTransformPoint(t.position);
        Vector3 vec = m_ScrollView.panel.transform.InverseTransformPoint(center);
        // Offset from the view center to the child, in the panel's local space.
        Vector3 v = cVec - vec;
        // Moving the panel by -v and the clip offset by +v keeps the clip window in place on
        // screen while the content shifts, which brings the child to the center; a child 200 units
        // below the center gives v.y = -200.
        m_ScrollView.panel.transform.localPosition -= v;
        Vector4 co = m_ScrollView.panel.clipOffset;
        co.x += v.x;
        co.y += v.y;
        m_ScrollView.panel.clipOffset = co;
        Bounds b = m_ScrollView.bounds;
        // Pulls the view back inside the content bounds, so centering a row near either end does
        // not scroll past the content.
        Vector3 paneloffset = m_ScrollView.panel.CalculateConstrainOffset(b.min, b.max);
        m_ScrollView.MoveRelative(paneloffset);
    }

    private IAPStorePackageRenderer FindPackageItem(long groupId)
    {
        for (int i = 0; i < m_ItemList.Count; ++i)
        {
            // The as-cast skips gold rows.
            IAPStorePackageRenderer re = m_ItemList[i] as IAPStorePackageRenderer;
            if (re != null)
            {
                IAPStorePackage package = re.Package;
                // Returns the first package row whose group internal id matches, or null if none
                // does.
                if (groupId == package.group.internalId)
                {
                    return re;
                }
            }
        }
        return null;
    }

    private IAPStoreGoldRenderer FindGoldItem(long goldId)
    {
        for (int i = 0; i < m_ItemList.Count; ++i)
        {
            IAPStoreGoldRenderer re = m_ItemList[i] as IAPStoreGoldRenderer;
            if (re != null)
            {
                IAPGoldInfo goldInfo = re.GoldInfo;
                if (goldId == goldInfo.internalId)
                {
                    return re;
                }
            }
        }
        return null;
    }

    private void OnPurchaseBegin()
    {
        // A purchase start clears both focus targets, so a rebuild before the purchase ends does
        // not scroll back to an earlier row.
        m_GroupId = 0;
        m_GoldId = 0;
    }

    /// <summary>
    /// A later rebuild, for example after a package data change, scrolls back to the group that was
    /// bought.
    /// </summary>
    private void OnPurchasePackageEnd(long groupId)
    {
        m_GroupId = groupId;
    }

    private void OnPurchaseGoldEnd(long goldId)
    {
        m_GoldId = goldId;
    }

    public void OnMonthlySpecialClicked()
    {
        OperationTrace.TraceClick(ClickArea.Iap_OpenMonthCard, null);
        // Opens the monthly special store after tracing the click.
        Utils.ShowMonthlySpecialStore(null);
    }
}
