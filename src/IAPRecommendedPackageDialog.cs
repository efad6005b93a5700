/*
 * Shows one store package in a dialog. The package comes from the open parameter and is drawn in a
 * panel, and the item rewards of its normal and alliance reward groups are laid out as cloned
 * cells in one grid. OnOpen and OnShow both rebuild the whole view through UpdateUI, which first
 * destroys the cells of the previous build so they don't pile up, and OnClose destroys them as
 * well. Buying closes the dialog before the purchase starts, and the "more" button opens the full
 * store dialog.
 */
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;
using I2.Loc;

public class IAPRecommendedPackageDialog : Dialog
{
    public GameObject m_ItemPrefab;
    public IAPStorePackagePanel m_Panel;
    public UIGrid m_Grid;
    public UIScrollView m_ScrollView;
    public UILabel title;
    public GameObject m_morebtn;

    /// <summary>
    /// Read by UpdateUI and OnBuy, so it must be set before either runs.
    /// </summary>
    private IAPStorePackage m_StorePackage = null;

    /// <summary>
    /// Cells cloned by the current build; ClearData destroys each one and empties the list.
    /// </summary>
    private List<IAPStoreContentRenderer> m_ItemList = new List<IAPStoreContentRenderer>();

    public class Parameter : Dialog.DialogParameter
    {
        public IAPStorePackage package;
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        // orgParam is expected to be a Parameter that carries the package, because UpdateUI reads
        // m_StorePackage right after.
        Parameter parameter = orgParam as Parameter;
        m_StorePackage = parameter.package;

        UpdateUI();
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // The package is taken from the parameter only when none is held yet, so a package set in
        // OnOpen stays in place.
        if (m_StorePackage == null)
        {
            Parameter parameter = orgParam as Parameter;
            m_StorePackage = parameter.package;
        }

        UpdateUI();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        ClearData();
    }

    public void OnCheckOtherPackage()
    {
        OperationTrace.TraceClickGetMoreButton(name);
        UIManager.inst.OpenDlg(UIManager.DialogType.IAPStoreDialog, null, true, true, true);
    }

    public void OnBuy()
    {
        // The dialog closes first, then the purchase starts; its completion callback may show
        // another recommended package popup, by policy.
        UIManager.inst.CloseDlg(null);
        IAPStorePackagePayload.Instance.BuyProduct(m_StorePackage.package.productId, m_StorePackage.id, m_StorePackage.group_id, () => {
            Utils.ShowRecommendIAPPackagePopupByPolicy();
        });
    }

    private void UpdateUI()
    {
        m_Panel.SetData(m_StorePackage);

        IAPPackageInfo package = m_StorePackage.package;
        IAPRewardInfo normalReward = ConfigManager.inst.DB_IAPRewards.Get(package.reward_group_id);
        IAPRewardInfo allianceReward = ConfigManager.inst.DB_IAPRewards.Get(package.alliance_reward_group);

        // Old cells are cleared before both reward groups are added, so repeated open/show calls
        // don't stack cells.
        ClearData();
        // Normal rewards come first and alliance rewards follow; each group is sorted on its own,
        // so the grid as a whole is not one sorted list.
        UpdateData(normalReward);
        UpdateData(allianceReward);

        m_Grid.Reposition();
        m_ScrollView.ResetPosition();
        title.text = ScriptLocalization.Get(m_StorePackage.group.name, true);

		string btnstate = IAPStorePackagePayload.Instance.GetShowBtnState();
		// The button is shown only for state "1"; any other value, null included, hides it.
		if(btnstate == "1")
		{
			m_morebtn.SetActive(true);
		}
		else
		{
			m_morebtn.SetActive(false);
		}
		
		_biParameter = package.id;
    }

    private void UpdateData(IAPRewardInfo rewardInfo)
    {
        // A missing reward group, or one without Rewards, adds no cells; a package with no
        // alliance group shows only its normal rewards.
        if (rewardInfo == null || rewardInfo.Rewards == null)
        {
            return;
        }
        List<Reward.RewardsValuePair> rewardsList = rewardInfo.GetRewards();
        // Ascending by item Priority through Compare.
        rewardsList.Sort(Compare);
        for (int i = 0; i < rewardsList.Count; ++i)
        {
            Reward.RewardsValuePair rewardPair = rewardsList[i];
            long internalId = rewardPair.internalID;
            int count = rewardPair.value;
            ItemStaticInfo itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(internalId);

            GameObject go = GameObject.Instantiate(m_ItemPrefab);
            go.SetActive(true);
            // Parented to the grid so that Reposition lays it out; the scale is reset after
            // parenting.
            go.transform.parent = m_Grid.transform;
            go.transform.localScale = Vector3.one;

            IAPStoreContentRenderer renderer = go.GetComponent<IAPStoreContentRenderer>();
            renderer.SetData(itemStaticInfo, count);
            m_ItemList.Add(renderer);
        }
    }

    private void ClearData()
    {
        foreach (IAPStoreContentRenderer re in m_ItemList)
        {
            // Deactivated and detached before Destroy, which only takes effect at the end of the
            // frame, so the grid stops laying out cells that are about to go.
            re.gameObject.SetActive(false);
            re.transform.parent = null;
            UnityEngine.Object.Destroy(re.gameObject);
        }

        m_ItemList.Clear();
    }

    /// <summary>
    /// Compares by subtracting priorities: Priority 1 against 5 gives -4, so the first item sorts
    /// earlier. Both ids must resolve in DB_Items.
    /// </summary>
    private static int Compare(Reward.RewardsValuePair x, Reward.RewardsValuePair y)
    {
        ItemStaticInfo itemStaticInfoX = ConfigManager.inst.DB_Items.GetItem(x.internalID);
        ItemStaticInfo itemStaticInfoY = ConfigManager.inst.DB_Items.GetItem(y.internalID);
        return itemStaticInfoX.Priority - itemStaticInfoY.Priority;
    }
}
