/*
 * Shows the result of a purchase. It shows the gold gained, a poster image and reward rows. These
 * come from the anniversary info when it is set, otherwise from the store package. For regular
 * packages it also shows the remaining purchase count and a buy-again button, enabled only while
 * purchases remain. Rows are rebuilt when the popup opens and destroyed when it closes.
 */
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

public class IAPBuySuccessPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public IAPStorePackage package;
        public bool isCrossLevel;

        /// <summary>
        /// When set, gold, poster and rewards are read from this instead of package.
        /// </summary>
        public AnniversaryIapMainInfo annvIapMainInfo;
    }

    public UITexture m_Post;
    public UILabel m_GoldCount;
    public UnityEngine.GameObject m_ItemPrefab;
    public UIScrollView m_ScrollView;
    public UIGrid m_Grid;
    public UIButton m_buyButton;
    public UILabel m_leftCount;
    public UILabel m_buyLable;

    Parameter m_Parameter;
    List<IAPStoreContentRenderer> m_ItemList = new List<IAPStoreContentRenderer>();

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        m_Parameter = orgParam as Parameter;

        UpdateUI();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);

        ClearData();
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnBuyButtonPressed()
    {
        OnClosePressed();
        // The popup closes before the purchase starts, using the package's own id and its group's
        // id.
        IAPStorePackagePayload.Instance.BuyProduct(m_Parameter.package.package.productId, m_Parameter.package.package.id, m_Parameter.package.group.id);
    }

    void UpdateUI()
    {
        if (m_Parameter.annvIapMainInfo != null)
        {
            // If the anniversary info has no package info, the gold text and poster are left
            // unchanged.
            if (m_Parameter.annvIapMainInfo.IapPackageInfo != null)
            {
                m_GoldCount.text = ScriptLocalization.Get("Gold") + " +" + Utils.FormatThousands(m_Parameter.annvIapMainInfo.IapPackageInfo.gold.ToString());
                BuilderFactory.Instance.HandyBuild(m_Post, m_Parameter.annvIapMainInfo.IconPath, null);
            }
        }
        else
        {
            m_GoldCount.text = ScriptLocalization.Get("Gold") + " +" + Utils.FormatThousands(m_Parameter.package.package.gold.ToString());
            BuilderFactory.Instance.HandyBuild(m_Post, m_Parameter.package.group.GraphPath, null);

            m_buyLable.text = Utils.XLAT("id_package_buy_again");
            // Cross-level purchases hide the remaining count.
            if (m_Parameter.isCrossLevel)
            {
                m_leftCount.gameObject.SetActive(false);
            }
            else
            {
                m_leftCount.gameObject.SetActive(true);
                // The localized format gets the remaining purchase count as its first argument.
                m_leftCount.text = string.Format(ScriptLocalization.Get("iap_gold_num_remaining"), m_Parameter.package.LeftPurchaseCount);
            }
        }

        // Anniversary purchases come without a store package, so there is nothing to buy again.
        if (m_Parameter.isCrossLevel || m_Parameter.package == null)
        {
            m_buyButton.gameObject.SetActive(false);
        }
        else
        {
            m_buyButton.gameObject.SetActive(true);
            // The button shows for regular packages but is clickable only while purchases remain.
            if (m_Parameter.package.LeftPurchaseCount > 0L)
            {
                m_buyButton.isEnabled = true;
            }
            else
            {
                m_buyButton.isEnabled = false;
            }
        }
        UpdateData();
    }

    void ClearData()
    {
        foreach (IAPStoreContentRenderer item in m_ItemList)
        {
            // Detached before Destroy because Destroy takes effect only at the end of the frame.
            item.transform.parent = null;
            GameObject.Destroy(item.gameObject);
        }
        m_ItemList.Clear();
    }

    void UpdateData()
    {
        ClearData();

        // If info stays null, no rows are added, but the grid and scroll view are still reset.
        IAPPackageInfo info = null;
        if (m_Parameter.annvIapMainInfo != null)
        {
            info = m_Parameter.annvIapMainInfo.IapPackageInfo;
        }
        else
        {
            info = m_Parameter.package.package;
        }
        if (info != null)
        {
            IAPRewardInfo normalRewardInfo = ConfigManager.inst.DB_IAPRewards.Get(info.reward_group_id);
            IAPRewardInfo allianceRewardInfo = ConfigManager.inst.DB_IAPRewards.Get(info.alliance_reward_group);
            UpdateData(normalRewardInfo);
            UpdateData(allianceRewardInfo);
        }

        m_Grid.Reposition();
        m_ScrollView.ResetPosition();
    }

    void UpdateData(IAPRewardInfo rewardInfo)
    {
        // Only a null group is skipped; its reward list is used as GetRewards returns it.
        if (rewardInfo == null)
        {
            return;
        }

        List<Reward.RewardsValuePair> items = rewardInfo.GetRewards();
        items.Sort(Compare);

        for (int i = 0; i < items.Count; i++)
        {
            Reward.RewardsValuePair item = items[i];

            long itemId = item.internalID;
            int count = item.value;

            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
            GameObject itemInstance = GameObject.Instantiate(m_ItemPrefab);
            itemInstance.SetActive(true);
            itemInstance.transform.parent = m_Grid.transform;
            itemInstance.transform.localScale = Vector3.one;
            IAPStoreContentRenderer itemRenderer = itemInstance.GetComponent<IAPStoreContentRenderer>();
            itemRenderer.SetData(itemInfo, count);
            // One renderer per reward, so an item id in both reward groups shows a row for each.
            m_ItemList.Add(itemRenderer);
        }
    }

    static int Compare(Reward.RewardsValuePair x, Reward.RewardsValuePair y)
    {
        ItemStaticInfo a = ConfigManager.inst.DB_Items.GetItem(x.internalID);
        ItemStaticInfo b = ConfigManager.inst.DB_Items.GetItem(y.internalID);
        // Ascending item priority, applied within each reward group.
        return a.Priority - b.Priority;
    }
}
