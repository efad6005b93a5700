/*
 * Detail popup for one package: it shows the name, prices and reward items, updates a countdown
 * every frame, and can start the purchase. Everything is read from the Parameter passed to OnOpen,
 * whose begin and end callbacks are handed on to the purchase flow. Reward rows are built into
 * m_Grid on open and destroyed on close.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class IAPStorePackageMorePopup : Popup
{
#region UI variable
    public UILabel              m_PackageName;          // 礼包名称
    public UILabel              m_Price1;               // 打折前价格
    public UILabel              m_Price2;               // 现价
    public UILabel              m_Duration;             // 倒计时
    public GameObject           m_ItemPrefab;           // 预制
    public UIScrollView         m_ScrollView;           // 滚动
    public UIGrid               m_Grid;                 // 表格
    #endregion
    #region local variable
    private Parameter                   m_Parameter;        // 传参
    private List<IAPStoreContentRenderer> m_ItemList = new List<IAPStoreContentRenderer>();
    #endregion

    #region 内部类
    /// <summary>
    /// package is required by UpdateUI and OnBuy; OnPurchaseBegin and OnPurchaseEnd may be null.
    /// </summary>
    public new class Parameter : Popup.PopupParameter
    {
        public IAPStorePackage package;
        public System.Action OnPurchaseBegin;
        public System.Action<long> OnPurchaseEnd;
    }
    #endregion

    #region IAP base action
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        // A parameter of another type leaves m_Parameter null.
        m_Parameter = orgParam as Parameter;

        UpdateUI();//道具  
    }
    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        ClearData();
    }
    #endregion
    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID);
    }
    public void OnBuy()
    {
        if (m_Parameter.OnPurchaseBegin != null)
        {
            m_Parameter.OnPurchaseBegin();
        }
        // The completion callback reads m_Parameter when it runs and reports the package group's
        // internalId to OnPurchaseEnd.
        IAPStorePackagePayload.Instance.BuyProduct(m_Parameter.package.package.productId, m_Parameter.package.id, m_Parameter.package.group_id, () =>
        {
            if (m_Parameter.OnPurchaseEnd != null)
            {
                m_Parameter.OnPurchaseEnd(m_Parameter.package.group.internalId);
            }
        });
        // The popup closes right after the purchase starts, without waiting for the completion
        // callback.
        OnClosePressed();
    }
    private void UpdateUI()
    {
        IAPStorePackage package = m_Parameter.package;
        m_PackageName.text = I2.Loc.ScriptLocalization.Get(package.group.name);

        double realPaymentPrice = PaymentManager.Instance.GetRealPrice(package.package.productId, package.package.pay_id);
        // Price1 is the real price times discount / 100; for example, 4.99 with discount 400 gives
        // 19.96, shown with two decimals after the currency code.
        realPaymentPrice = realPaymentPrice * package.package.discount / 100f;
        string currencycode = PaymentManager.Instance.GetCurrencyCode(package.package.productId, package.package.pay_id);
        m_Price1.text = currencycode + Utils.FormatThousands(realPaymentPrice.ToString("f2"));
        // Price2 is the store-formatted price from PaymentManager.
        m_Price2.text = PaymentManager.Instance.GetFormattedPrice(package.package.productId, package.package.pay_id);

        UpdateData();

    }
    private void ClearData()
    {
        foreach(IAPStoreContentRenderer rewardRenderer in m_ItemList)
        {
            rewardRenderer.gameObject.SetActive(false);
            rewardRenderer.transform.parent = null;
            UnityEngine.Object.Destroy(rewardRenderer.gameObject);
        }
        m_ItemList.Clear();
    }
    private void UpdateData()
    {
        // Clears existing rows so that reopening does not duplicate rewards.
        ClearData();
        IAPPackageInfo packageInfo = m_Parameter.package.package;
        IAPRewardInfo rewardInfo = ConfigManager.inst.DB_IAPRewards.Get(packageInfo.reward_group_id);
        IAPRewardInfo allianceRewardInfo = ConfigManager.inst.DB_IAPRewards.Get(packageInfo.alliance_reward_group);
        // Personal rewards are added before alliance rewards, and either group is skipped when
        // missing or without rewards.
        if (rewardInfo!=null&&rewardInfo.Rewards != null)
        {
            UpdateData(rewardInfo);
        }
        if (allianceRewardInfo != null && allianceRewardInfo.Rewards != null)
        {
            UpdateData(allianceRewardInfo);
        }
        // Grid layout and scroll reset run once, after both groups are in.
        m_Grid.Reposition();
        m_ScrollView.ResetPosition();
    }
    private void UpdateData(IAPRewardInfo rewardInfo)
    {
        List<Reward.RewardsValuePair> rewardsValuePairs = rewardInfo.GetRewards();
        // Sorting happens inside each reward group only, so alliance rewards always follow
        // personal ones.
        rewardsValuePairs.Sort(Compare);
        for (int i = 0; i < rewardsValuePairs.Count; i++)
        {
            Reward.RewardsValuePair pair = rewardsValuePairs[i];
            long itemID = pair.internalID;
            int count = pair.value;

            ItemStaticInfo itemtemp = ConfigManager.inst.DB_Items.GetItem(itemID);

            GameObject go = GameObject.Instantiate(m_ItemPrefab);
            go.SetActive(true);
            go.transform.parent = m_Grid.transform;
            go.transform.localScale = Vector3.one;
            IAPStoreContentRenderer renderer = go.GetComponent<IAPStoreContentRenderer>();
            renderer.SetData(itemtemp, count);
            m_ItemList.Add(renderer);
        }
    }

    private void Update()
    {
        // Guards frames that run before OnOpen has set a usable parameter.
        if (m_Parameter == null || m_Parameter.package == null)
        {
            return;
        }
        // LeftTime ends at the earlier of the package end and the group end date; a package out of
        // its window shows a zero time instead of a negative one.
        int leftTime = (int)m_Parameter.package.LeftTime;
        if (leftTime > 0)
        {
            m_Duration.text = Utils.FormatTime(leftTime, true, false, true);
        }
        else
        {
            m_Duration.text = Utils.FormatTime(0, true, false, true);
        }
    }

    /// <summary>
    /// 优先级排序
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    static int Compare(Reward.RewardsValuePair x, Reward.RewardsValuePair y)
    {
        ItemStaticInfo xInfo = ConfigManager.inst.DB_Items.GetItem(x.internalID);
        ItemStaticInfo yInfo = ConfigManager.inst.DB_Items.GetItem(y.internalID);
        // Sorts ascending by item Priority; for example, priorities 2 and 5 give -3, which puts
        // the 2 first.
        return xInfo.Priority - yInfo.Priority;
    }
}
