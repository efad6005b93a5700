/*
 * Shows the detail of one selected package. SetData stores the package, wires the purchase and
 * detail callbacks into m_Panel, and redraws. UpdateUI fills the panel and rebuilds up to three
 * reward rows, taken first from the package's reward group and then from its alliance reward
 * group. The rows are sorted by item Priority and laid out by m_Grid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IAPStorePackageRenderer : IAPStoreRenderer
{
    public GameObject m_ItemPrefab;
    public IAPStorePackagePanel m_Panel;
    public UIGrid m_Grid;

    private IAPStorePackage m_StorePackage;

    /// <summary>
    /// Rows for the current package; ClearData destroys them on every UpdateUI.
    /// </summary>
    private List<IAPStoreContentRenderer> m_ItemList = new List<IAPStoreContentRenderer>();

    public void SetData(IAPStorePackage storePackage, Action onPurchaseBegin, Action<long> onPurchaseEnd, Action detailButtonCallback = null)
    {
        m_StorePackage = storePackage;
        m_Panel.OnPurchaseBegin = onPurchaseBegin;
        m_Panel.OnPurchaseEnd = onPurchaseEnd;
        m_Panel.OnDetailButtonClicked = detailButtonCallback;

        UpdateUI();
    }

    public override void UpdateUI()
    {
        m_Panel.SetData(m_StorePackage);

        IAPPackageInfo package = m_StorePackage.package;
        IAPRewardInfo rewardInfo = ConfigManager.inst.DB_IAPRewards.Get(package.reward_group_id);
        IAPRewardInfo rewardInfo2 = ConfigManager.inst.DB_IAPRewards.Get(package.alliance_reward_group);

        // Clearing before both UpdateData calls makes the three-row cap count across both groups
        // together.
        ClearData();

        UpdateData(rewardInfo);
        UpdateData(rewardInfo2);

        m_Grid.Reposition();
    }

    public IAPStorePackage Package
    {
        get
        {
            return m_StorePackage;
        }
    }

    private void UpdateData(IAPRewardInfo rewardInfo)
    {
        if (rewardInfo == null || rewardInfo.Rewards == null)
        {
            return;
        }

        List<Reward.RewardsValuePair> list = rewardInfo.GetRewards();
        // Ascending item Priority, so rows with the lowest Priority values fill the cap.
        list.Sort(Compare);

        // The cap reads m_ItemList.Count, which is shared by both calls. Example: a first group
        // with two rewards fills two rows, so the second group adds at most one.
        for (int i = 0; i < list.Count && m_ItemList.Count < 3; i++)
        {
            Reward.RewardsValuePair rs = list[i];
            long internalid = rs.internalID;
            int value = rs.value;

            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(internalid);

            GameObject go = GameObject.Instantiate(m_ItemPrefab);
            go.SetActive(true);
            go.transform.parent = m_Grid.transform;
            go.transform.localScale = Vector3.one;

            IAPStoreContentRenderer renderer = go.GetComponent<IAPStoreContentRenderer>();
            renderer.SetData(itemInfo, value);

            // One row per reward, so an item in both reward groups shows a row for each.
            m_ItemList.Add(renderer);
        }
    }

    private void ClearData()
    {
        foreach (var item in m_ItemList)
        {
            item.gameObject.SetActive(false);
            // Deactivating and detaching take the row out of the grid at once, because Unity
            // defers Destroy until after the current Update loop and m_Grid.Reposition runs in the
            // same frame.
            item.transform.parent = null;
            GameObject.Destroy(item.gameObject);
        }

        m_ItemList.Clear();
    }

    /// <summary>
    /// Ascending Priority difference: 2 and 7 give -5, so the item with Priority 2 sorts first.
    /// </summary>
    private static int Compare(Reward.RewardsValuePair x, Reward.RewardsValuePair y)
    {
        ItemStaticInfo xI = ConfigManager.inst.DB_Items.GetItem(x.internalID);
        ItemStaticInfo yI = ConfigManager.inst.DB_Items.GetItem(y.internalID);

        return xI.Priority - yI.Priority;
    }
}
