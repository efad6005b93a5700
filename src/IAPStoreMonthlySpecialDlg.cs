/*
 * Lists the packages that have a monthly special-offer priority as rows in a scroll table, keeps
 * the diamond count current, and reports successful purchases to BI. OnOpen subscribes to
 * user-data, purchase-success and package-change events, and OnClose removes the same three
 * handlers, so the dialog reacts only while open. Building the list sets m_Reposition, and
 * LateUpdate then lays out the table and scrolls to the package group held in m_GroupId. That id
 * comes first from the open parameter and is later replaced by the group a row reports when a
 * purchase ends. A purchase made while open sets m_NeedToTip, so the account-bind popup appears at
 * close.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using System;
using UI;
using UnityEngine;

public class IAPStoreMonthlySpecialDlg : Dialog
{
#region class
    /// <summary>
    /// Open arguments: groupId is a number in text form naming the package group to scroll to, and
    /// enterSource is copied into the BI event sent after a purchase.
    /// </summary>
    public new class Parameter : DialogParameter
    {
        public string groupId;
        public string enterSource;
    }
#endregion
#region UI variable
    public UILabel      m_GoldCount;                // UI用户钻石数量
    public UILabel      m_title;                    // 标题
    public GameObject   m_PackagePrefab;            // Package行的预制体
    public UITable      m_Table;                    // 放Package列表
    public UIScrollView m_ScrollView;               // Package滚动面板
    public GameObject   currencyBtn;                // 充值按钮
    public UILabel      noPackage;                  // 文案：暂无礼包
    public UITexture    m_BgTextrue;                // 背景图
    public UIButton     myCard;                     // My Card按钮
    #endregion
    #region local variable
    private bool                    m_NeedToTip     = false;        // 是否弹窗提示绑定帐号
    private bool                    m_Reposition    = false;        // 是否重排版面
    /// <summary>
    /// Group internal id that LateUpdate scrolls to. It is parsed from the open parameter, set to 0
    /// by OnPurchaseBegin and set to the bought group by OnPurchasePackageEnd.
    /// </summary>
    private long                    m_GroupId       = 0;            // 购买的礼包的组别ID
    private bool                    m_isFromIAP     = false;        // 是否从充值页进来
    /// <summary>
    /// Rows currently in m_Table; ClearItemList destroys every entry before a rebuild and on close.
    /// </summary>
    private List<IAPStoreRenderer>  m_ItemList      = new List<IAPStoreRenderer>();
    private string m_EnterSource = string.Empty; 
    #endregion
    #region inherit
    /// <summary>
    /// dialog打開初始化函數
    /// </summary>
    /// <param name="orgParam"></param>
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        Parameter param = orgParam as Parameter;    // 传参数
        if (param != null)
        {
            // TryParse writes 0 to m_GroupId when the text is null or not a number, e.g. "abc"
            // gives 0.
            long.TryParse(param.groupId, out m_GroupId);
            m_EnterSource = param.enterSource != null ? param.enterSource : string.Empty;
        }
        // Stays true while the dialog is open and is reset in OnClose, where any bind popup held
        // back by a purchase is shown instead.
        AccountManager.Instance.DelayShowBind = true;
        DBManager.inst.DB_User.onDataChanged += OnUserDataChanged;                          // 监测用户信息更改
        IAPStorePackagePayload.Instance.OnPurchaseSucceed += OnPaymentSuccess;              // 礼包购买成功 
        IAPStorePackagePayload.Instance.OnPackageDataChanged += OnPackageDataChanged;       // 礼包刷新
        if (myCard != null)
        {
            // The MyCard button is visible only when CustomDefine.IsMyCardDefine() returns true.
            NGUITools.SetActive(myCard.gameObject, CustomDefine.IsMyCardDefine());
        }
        m_title.text = I2.Loc.ScriptLocalization.Get("iap_this_month_deal_title", true);     // 标题
        // Builds the rows and sets m_Reposition; the layout and focus run later in LateUpdate.
        UpdateListUI();
    }

    /// <summary>
    /// MyCard充值入口
    /// </summary>
    public void ShowMyCard()
    {
        PaymentManager.Instance.ShowMyCard();
    }
    /// <summary>
    /// dialog關閉時調用
    /// </summary>
    /// <param name="orgParam"></param>
    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        // Each -= below undoes a += from OnOpen; without them the events would still hold these
        // methods and call them after closing.
        ClearItemList();
        DBManager.inst.DB_User.onDataChanged -= OnUserDataChanged;
        IAPStorePackagePayload.Instance.OnPurchaseSucceed -= OnPaymentSuccess;
        IAPStorePackagePayload.Instance.OnPackageDataChanged -= OnPackageDataChanged;
        AccountManager.Instance.DelayShowBind = false;
        if(m_NeedToTip)
        {
            // Cleared before showing, so a later close of the same instance does not show the bind
            // popup again.
            m_NeedToTip = false;
            AccountManager.Instance.ShowBindPop();
        }
    }

    /// <summary>
    /// Runs the layout once per request. Building rows only sets the flag, so several rebuilds in
    /// one frame cause a single reposition and focus pass at the end of that frame.
    /// </summary>
    private void LateUpdate()
    {
        if (m_Reposition)
        {
            m_Reposition = false;
            Reposition();           // 重排版面
            // Reposition puts the scroll at the top, and this call then moves it to the row whose
            // group matches m_GroupId; when no row matches, the view stays at the top.
            FocusPackage(m_GroupId);    // 聚焦指定的礼包
        }
    }
    #endregion

    /// <summary>
    /// 用户信息更改时调用
    /// </summary>
    /// <param name="uid"></param>
    private void OnUserDataChanged(long uid)
    {
        // The event fires for any user record, so only a change to the local player's own uid
        // updates the label.
        if (uid == PlayerData.inst.uid)
        {
            m_GoldCount.text = Utils.FormatThousands(PlayerData.inst.userData.currency.gold.ToString());
        }
    }

    /// <summary>
    /// 更新页面
    /// </summary>
    private void UpdateListUI()
    {
        // Called directly with the player's uid to fill the label once, because the event fires
        // only on later changes.
        OnUserDataChanged(PlayerData.inst.uid);         // 更新UI用户钻石数量
        // Old rows are removed before new ones are created, so the list never holds both.
        ClearItemList();
        UpdatePackage();        // 更新礼包列表
        BuilderFactory.Instance.HandyBuild(m_BgTextrue, "Texture/IAP/bg_iap_package_1", null, false, true);  // 更新背景图
        // Layout is deferred to LateUpdate so it runs after the new rows exist.
        m_Reposition = true;
    }

    /// <summary>
    /// 重排版面
    /// </summary>
    private void Reposition()
    {
        m_Table.Reposition();                       // 礼包滚动面版重新排列
        m_ScrollView.ResetPosition();               // 关闭拉动的动画回到顶
    }

    /// <summary>
    /// 删除面版的Item
    /// </summary>
    private void ClearItemList()
    {
        // Each row is hidden and detached first because Object.Destroy takes effect only at the
        // end of the frame; without unparenting, a Reposition in the same frame would still lay
        // out the dying rows.
        foreach(IAPStoreRenderer item in m_ItemList)
        {
            item.gameObject.SetActive(false);
            item.transform.parent = null;
            UnityEngine.Object.Destroy(item.gameObject);
        }
        m_ItemList.Clear();
    }
    
    /// <summary>
    /// 排序礼包列表，升序排列
    /// </summary>
    private int Compare(IAPStorePackage a, IAPStorePackage b)
    {
        // Math.Sign turns the difference into -1, 0 or 1 for List.Sort. For example, priorities 3
        // and 1 give Sign(2) = 1, so the package with priority 1 comes first. List.Sort is not
        // stable, so packages with equal priority may come in any order.
        return System.Math.Sign(a.group.specialOfferPriority - b.group.specialOfferPriority);
    }

    /// <summary>
    /// 更新礼包显示
    /// </summary>
    private void UpdatePackage()
    {
        List<IAPStorePackage> packages = IAPStorePackagePayload.Instance.GetAvailablePackages();      // 先取出当前可售卖的所有礼包
        List<IAPStorePackage> availablePackage = new List<IAPStorePackage>();
        for (int i = 0; i < packages.Count; i++)        // 取控制按月特卖优先级变量 specialOfferPriority 值不等于 -1 的放入显示列表
        {
            // A priority of -1 keeps a package out of this dialog; every other value, including 0,
            // is listed.
            if (packages[i].group.specialOfferPriority != -1)
            {
                availablePackage.Add(packages[i]);
            }
        }
        if (availablePackage.Count > 0)
        {
            noPackage.gameObject.SetActive(false);
            availablePackage.Sort(Compare);
            int totalCount = availablePackage.Count;
            for (int i = 0; i < availablePackage.Count; i++)
            {
                IAPStorePackage package = availablePackage[i];
                package.isSpecialOffer = true;
                GameObject go = GameObject.Instantiate(m_PackagePrefab);
                go.SetActive(true);
                go.transform.parent = m_Table.transform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
                // Captured per iteration, so each row's trace callback reports its own 1-based
                // position; for example, the third of five rows reports index 3 and totalCount 5.
                int index = i + 1;
                IAPStorePackageRenderer renderer = go.GetComponent<IAPStorePackageRenderer>();
                // SetData receives the begin and end callbacks that drive m_GroupId, plus a
                // callback that traces a detail view of this row.
                renderer.SetData(package, OnPurchaseBegin, OnPurchasePackageEnd, () => {
                    // The discounted price is price × discount / 100; for example, price 10 with
                    // discount 50 gives 5.
                    double discountPrice = package.priceInfo.price * package.package.discount / 100d;
                    OperationTrace.TraceViewShopItemDetail("IAPDealOfMonth", package.id, index, totalCount, package.priceInfo.price, SubscriptionSystem.Instance.IsActive(), discountPrice,package.LeftTime);
                });
                m_ItemList.Add(renderer);
            }
        }
        else
        {
            // With nothing to show, the sold-out text takes the place of the list.
            noPackage.gameObject.SetActive(true);
            noPackage.text = I2.Loc.ScriptLocalization.Get("iap_sold_out_description", true);
        }
    }

    /// <summary>
    /// 购买成功后上报BI
    /// </summary>
    /// <param name="result"></param>
    private void PushBIOnPaymentSuccess(object result)
    {
        // The result is read only when it is a Hashtable containing package_id; otherwise bi_infor
        // stays empty.
        Hashtable resultHashtable = result as Hashtable;
        IAPPackagePurchaseBIItem packagePurchaseBIItem = new IAPPackagePurchaseBIItem();
        string bi_infor = string.Empty;
        if (resultHashtable != null && resultHashtable.ContainsKey("package_id"))
        {
            packagePurchaseBIItem.d_c1 = new IAPPackagePurchaseBICell();
            packagePurchaseBIItem.d_c1.key = "package_id";
            packagePurchaseBIItem.d_c1.value = resultHashtable["package_id"].ToString();

            packagePurchaseBIItem.d_c2 = new IAPPackagePurchaseBICell();
            packagePurchaseBIItem.d_c2.key = "enterSource";
            packagePurchaseBIItem.d_c2.value = m_EnterSource;

            packagePurchaseBIItem.d_c3 = new IAPPackagePurchaseBICell();
            packagePurchaseBIItem.d_c3.key = "is_active";
            // is_active is "1" when UIManager.inst.ExistAutoOpened is true, else "0".
            packagePurchaseBIItem.d_c3.value = UIManager.inst.ExistAutoOpened ? "1" : "0";
            bi_infor = Utils.Object2Json(packagePurchaseBIItem);
            // In the editor the event is built but not sent.
            if (UnityEngine.Application.isEditor)
            {
                return;
            }
        }
        
        // The event is sent only when the Funplus SDK reports itself installed.
        if(Funplus.FunplusSdk.Instance.IsSdkInstalled())
        {
            Funplus.FunplusBi.Instance.TraceEvent("package_payment_success", bi_infor);
        }
    }
#region IAP storeBtn action

    /// <summary>
    /// 购买成功时调用
    /// </summary>
    /// <param name="result"></param>
    private void OnPaymentSuccess(object result)
    {
        // Rows are refreshed in place instead of rebuilt, so a purchase success causes no
        // reposition or refocus; a rebuild comes only with OnPackageDataChanged.
        foreach(IAPStoreRenderer renderer in m_ItemList)
        {
            renderer.UpdateUI();
        }
        // Defers the bind popup to OnClose while DelayShowBind is set.
        m_NeedToTip = true;
        PushBIOnPaymentSuccess(result);
    }

    /// <summary>
    /// 礼包价格和奖励发生变化时调用
    /// </summary>
    private void OnPackageDataChanged()
    {
        // A full rebuild, which also triggers the scroll focus on m_GroupId again in the next
        // LateUpdate.
        UpdateListUI();
    }

    /// <summary>
    /// 聚焦礼包（指定）
    /// </summary>
    private void FocusPackage(long groupId)
    {
        IAPStorePackageRenderer targetPackage = FindPackageItem(groupId);
        if (targetPackage != null)
        {
            FocusChild(targetPackage.transform);        // 把组别ID指定的那个放到第一行
        }
    }

    /// <summary>
    /// 聚焦礼包（指定）
    /// </summary>
    private void FocusChild(Transform t)
    {
        // Corners 0 and 2 are opposite corners of the panel, so their midpoint is its center.
        Vector3[] worldCorners = m_ScrollView.panel.worldCorners;
        Vector3 worldPanelCenter = (worldCorners[2] + worldCorners[0]) * 0.5f;
        Vector3 localItemCenter = m_ScrollView.panel.transform.InverseTransformPoint(t.position);
        Vector3 localPanelCenter = m_ScrollView.panel.transform.InverseTransformPoint(worldPanelCenter);
        // Offset of the row from the panel center, in panel space.
        Vector3 localDis = localItemCenter - localPanelCenter;
        // Moving the panel by -localDis and the clip offset by +localDis scrolls the content so
        // the row sits at the center. For example, a row 300 units below center gives localDis.y =
        // -300, which raises the panel 300 and lowers the clip 300.
        m_ScrollView.panel.transform.localPosition -= localDis;
        Vector4 clipOffset = m_ScrollView.panel.clipOffset;
        clipOffset.x += localDis.x;
        clipOffset.y += localDis.y;
        m_ScrollView.panel.clipOffset = clipOffset;
        var bounds = m_ScrollView.bounds;
        // Centering can scroll past the content edges, for example for the last rows; the
        // constrain offset pulls the view back inside the content bounds.
        var constrainOffset = m_ScrollView.panel.CalculateConstrainOffset(bounds.min, bounds.max);
        m_ScrollView.MoveRelative(constrainOffset);
    }

    /// <summary>
    /// 查找指定的礼包
    /// </summary>
    private IAPStorePackageRenderer FindPackageItem(long groupId)
    {
        for (int i = 0; i < m_ItemList.Count; i++)
        {
            // Rows that are not IAPStorePackageRenderer are skipped, and the first match on group
            // internalId wins.
            IAPStorePackageRenderer renderer = m_ItemList[i] as IAPStorePackageRenderer;
            if (renderer != null)
            {
                IAPStorePackage package = renderer.Package;

                if (groupId == package.group.internalId)
                {
                    return renderer;
                }
            }
        }
        return null;
    }
    
    // 点击礼包具体内容的页面，开始购买
    private void OnPurchaseBegin()
    {
        // Cleared when a purchase starts; it becomes the bought group only once
        // OnPurchasePackageEnd runs.
        m_GroupId = 0;
    }

    // 点击礼包具体内容的页面，购买结束
    private void OnPurchasePackageEnd(long groupId)
    {
        // Recorded so the next LateUpdate pass after a rebuild scrolls back to the bought group.
        m_GroupId = groupId;
    }

    /// <summary>
    /// 充值点击
    /// </summary>
    public void OnIAPStoreBtnClicked()
    {
        // Traces the click with this GameObject's name before opening the store.
        OperationTrace.TraceClickGetMoreButton(name);
        Utils.ShowIAPStore();
    }
    
    /// <summary>
    /// 关闭
    /// </summary>
    public void OnCloseBtnClicked()
    {
        UIManager.inst.CloseDlg();
    }
    #endregion
}
