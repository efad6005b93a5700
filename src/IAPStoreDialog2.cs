/*
 * A store dialog variant that puts all available packages into a single suit row, followed by one
 * row per gold offer, in a scrolling table. Its lifecycle, event subscriptions, bind popup
 * deferral, BI logging on payment success and deferred layout and focus work as in IAPStoreDialog,
 * and it reads that dialog's Parameter type. Focusing a package group is handed to the suit, and
 * then the suit row as a whole is centered.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using Ixnelix;
using UI;
using UnityEngine;
using JetBrains.Annotations;

public class IAPStoreDialog2 : Dialog
{
    public UILabel m_GoldCount;
    public GameObject m_SuitPrefab;
    public GameObject m_GoldPrefab;
    public UITable m_Table;
    public UIScrollView m_ScrollView;
    public UITexture m_BgTextrue;
    public UIButton myCard;

    private bool m_NeedToTip = false;
    private bool m_Reposition = false;
    private long m_GroupId = 0;
    private long m_GoldId = 0;
    /// <summary>
    /// Holds the suit row and the gold rows; each is an IAPStoreRenderer, so payment success can
    /// redraw them all in one loop.
    /// </summary>
    private List<IAPStoreRenderer> m_ItemList = new List<IAPStoreRenderer>();
    private string m_EnterSource = string.Empty;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        // Reuses IAPStoreDialog.Parameter, so callers pass the same group id and entry source to
        // either dialog.
        IAPStoreDialog.Parameter parameter = orgParam as IAPStoreDialog.Parameter;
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
        // Removed again in OnClose; an open without a close would leave these handlers attached.
        IAPStorePackagePayload.Instance.OnPurchaseSucceed += OnPaymentSuccess;
        IAPStorePackagePayload.Instance.OnPackageDataChanged += OnPackageDataChanged;

        if (myCard != null)
        {
            NGUITools.SetActive(myCard.gameObject, CustomDefine.IsMyCardDefine());
        }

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
        // The bind popup held back during the session is shown once on close, only if a purchase
        // succeeded.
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
            // The gold focus runs after the package focus, so when both ids match, the gold row
            // decides where the view ends up.
            FocusPackage(m_GroupId);
            FocusGold(m_GoldId);
        }
    }

    // User - Gold
    private void OnUserDataChanged(long uid)
    {
        // Only the local player's gold is shown.
        if (uid == PlayerData.inst.uid)
        {
            m_GoldCount.text = Utils.FormatThousands(PlayerData.inst.userData.currency.gold.ToString());
        }
    }

    // UpdateUI
    private void UpdateListUI()
    {
        OnUserDataChanged(PlayerData.inst.uid);

        ClearItemList();
        UpdatePackage();
        UpdateGold();
        BuilderFactory.Instance.HandyBuild(m_BgTextrue, "Texture/IAP/bg_iap_package_1", null, false, true, string.Empty);
        // The layout and focus pass waits for the next LateUpdate.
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
            // Detached and hidden before the deferred Destroy, so the table stops laying out the
            // old rows.
            re.gameObject.SetActive(false);
            re.transform.parent = null;
            GameObject.Destroy(re.gameObject);
        }

        m_ItemList.Clear();
    }

    private void UpdatePackage()
    {
        List<IAPStorePackage> packageList = IAPStorePackagePayload.Instance.GetAvailablePackages();
        // With no available packages, no suit row is created, and FindPackageSuit returns null.
        if (packageList.Count > 0)
        {
            GameObject go = GameObject.Instantiate(m_SuitPrefab);
            go.SetActive(true);
            go.transform.parent = m_Table.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;

            IAPStorePackageSuit re = go.GetComponent<IAPStorePackageSuit>();
            // The whole list goes to one suit instead of one row per package.
            re.SetData(packageList);
            // The suit reports the purchase start and the bought group id through the same
            // handlers that gold rows use.
            re.OnPurchaseBegin = OnPurchaseBegin;
            re.OnPurchaseEnd = OnPurchasePackageEnd;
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
        Hashtable re = result as Hashtable;
        IAPPackagePurchaseBIItem item = new IAPPackagePurchaseBIItem();

        string ret = string.Empty;

        // A missing package id leaves ret empty; outside the editor the event is still sent with
        // the empty payload when the SDK is installed.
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
            item.d_c3.value = UIManager.inst.ExistAutoOpened ? "1" : "0";
            
            ret = Utils.Object2Json(item);

            // In the editor the event is skipped only when a payload was built.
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
        // After any purchase, the suit and every gold row redraw.
        foreach (IAPStoreRenderer re in m_ItemList)
        {
            re.UpdateUI();
        }

        // Defers the bind popup until OnClose.
        m_NeedToTip = true;
        PushBIOnPaymentSuccess(result);
    }

    private void OnPackageDataChanged()
    {
        // Rebuilds the suit and gold rows and sets the layout flag again.
        UpdateListUI();
    }

    // Focus
    private void FocusPackage(long groupId)
    {
        // There is at most one suit, so it is looked up by type rather than by group id.
        IAPStorePackageSuit re = FindPackageSuit();
        if (re != null)
        {
            // The suit first scrolls within itself to the group, then the dialog centers the suit
            // row.
            re.FocusPackage(groupId);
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
        // Takes the midpoint of opposite panel corners as the view center, moves the panel and the
        // clip offset in opposite directions to bring the child there, then constrains the view to
        // the content bounds.
        Vector3[] corners = m_ScrollView.panel.worldCorners;
        Vector3 center = (corners[2] + corners[0]) * 0.5f;
        Vector3 cVec = m_ScrollView.panel.transform.InverseTransformPoint(t.position);
        Vector3 vec = m_ScrollView.panel.transform.InverseTransformPoint(center);
        Vector3 v = cVec - vec;
        m_ScrollView.panel.transform.localPosition -= v;
        Vector4 co = m_ScrollView.panel.clipOffset;
        co.x += v.x;
        co.y += v.y;
        m_ScrollView.panel.clipOffset = co;
        Bounds b = m_ScrollView.bounds;
        Vector3 paneloffset = m_ScrollView.panel.CalculateConstrainOffset(b.min, b.max);
        m_ScrollView.MoveRelative(paneloffset);
    }

    private IAPStorePackageSuit FindPackageSuit()
    {
        for (int i = 0; i < m_ItemList.Count; ++i)
        {
            // Returns the first row that is a suit and ignores the gold rows.
            IAPStorePackageSuit re = m_ItemList[i] as IAPStorePackageSuit;
            if (re != null)
            {
                return re;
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
                // Matches on the offer's internal id, the same value OnPurchaseGoldEnd stores.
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
        // Clears both targets when any purchase starts.
        m_GroupId = 0;
        m_GoldId = 0;
    }

    private void OnPurchasePackageEnd(long groupId)
    {
        // The next rebuild centers the suit and asks it to focus this group.
        m_GroupId = groupId;
    }

    private void OnPurchaseGoldEnd(long goldId)
    {
        // The next rebuild centers this gold offer.
        m_GoldId = goldId;
    }
}
