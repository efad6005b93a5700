/*
 * Asks the player to confirm buying an IAP package. It shows the package panel and one reward row
 * per entry of the normal and alliance reward groups, each group sorted by item priority. Rows are
 * rebuilt on open and destroyed on close. Confirming starts the store purchase and closes the
 * popup.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class IAPBuyConfirmPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public IAPStorePackage package;
    }

    public IAPStorePackagePanel m_PackagePanel;
    public UnityEngine.GameObject m_ItemPrefab;
    public UIGrid m_Grid;
    public UIScrollView m_ScrollView;

    Parameter m_Parameter;
    /// <summary>
    /// One renderer per reward, so an item id in both reward groups shows a row for each.
    /// </summary>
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

    public void OnBuy()
    {
        // Passes the store product id with the package id and group id.
        IAPStorePackagePayload.Instance.BuyProduct(m_Parameter.package.package.productId,
            m_Parameter.package.id, m_Parameter.package.group_id);
        OnClosePressed();
    }

    void UpdateUI()
    {
        m_PackagePanel.SetData(m_Parameter.package);
        UpdateData();
    }

    void ClearData()
    {
        foreach (IAPStoreContentRenderer item in m_ItemList)
        {
            // Rows are hidden and detached first, because Destroy takes effect only at the end of
            // the frame. Without this, the grid could still lay them out.
            item.gameObject.SetActive(false);
            item.transform.parent = null;
            GameObject.Destroy(item.gameObject);
        }
        m_ItemList.Clear();
    }

    void UpdateData()
    {
        ClearData();

        IAPPackageInfo info = m_Parameter.package.package;
        // Either group may be missing; UpdateData skips a null group.
        IAPRewardInfo normalRewardInfo = ConfigManager.inst.DB_IAPRewards.Get(info.reward_group_id);
        IAPRewardInfo allianceRewardInfo = ConfigManager.inst.DB_IAPRewards.Get(info.alliance_reward_group);

        UpdateData(normalRewardInfo);
        UpdateData(allianceRewardInfo);

        // Grid layout and scroll reset run once, after all rows from both groups are added.
        m_Grid.Reposition();
        m_ScrollView.ResetPosition();
    }

    void UpdateData(IAPRewardInfo rewardInfo)
    {
        if (rewardInfo == null || rewardInfo.Rewards == null)
        {
            return;
        }

        List<Reward.RewardsValuePair> items = rewardInfo.GetRewards();
        // Each group is sorted on its own, so alliance rows always follow normal rows whatever
        // their priority.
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
            m_ItemList.Add(itemRenderer);
        }
    }

    static int Compare(Reward.RewardsValuePair x, Reward.RewardsValuePair y)
    {
        ItemStaticInfo a = ConfigManager.inst.DB_Items.GetItem(x.internalID);
        ItemStaticInfo b = ConfigManager.inst.DB_Items.GetItem(y.internalID);
        // Ascending priority: an item with Priority 1 sorts before one with Priority 5.
        return a.Priority - b.Priority;
    }
}
