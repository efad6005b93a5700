/*
 * Shows the daily recharge packs in a popup. Each pack gets a scrolling list of reward rows, a
 * discount, two prices, a remaining-count label and a buy button, and a subscription panel sits
 * alongside. OnShow and the payload's onPackageDataReady both rebuild the whole view through
 * UpdateUI, which destroys earlier rows before creating new ones. A button click caches the pack
 * and calls the payload's BuyProduct; the payload's onPackagePurchased then plays the reward
 * collection animation for that cached pack. While enabled, the popup also listens for
 * subscription success and for a per-second tick that drops today's counts and reloads pack data
 * near the day boundary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI;

public class IAPDailyRechargePopup : Popup
{
    const string PackageGroupName = "daily_package";
    const int PackageRefreshDelay = 2;
    public GameObject itemGroupPrefab;
    public GameObject extralRewardsPrefab;
    /// <summary>
    /// These arrays are indexed by a pack's position in the sorted pack list, so each needs at
    /// least as many entries as there are packs.
    /// </summary>
    public UIScrollView[] scrollViewArray;
    public UITable[] tableArray;
    public UILabel[] discountArrary;
    /// <summary>
    /// Each pack has two labels here: index 2i shows the discounted price and 2i+1 the full
    /// formatted price.
    /// </summary>
    public UILabel[] prices;
    /// <summary>
    /// Unlike the arrays above, leftCounts and buyButtons are indexed by pack type in
    /// UpdateButtonState.
    /// </summary>
    public UILabel[] leftCounts;
    public UIButton[] buyButtons;
    public UILabel title;
    public UILabel megaLabel;
    public UILabel superLabel;
    public UILabel royalLabel;
    public UILabel normalLabel;
    public UILabel subscribeLabel;
    public UIButton subscribeButton;
    public UILabel subscribeDescription;
    public GameObject subsribePanel;

    /// <summary>
    /// This is the pack last chosen for purchase. CollectRewards reads it and ClearData resets it.
    /// </summary>
    IAPDailyRechargePackage cachedBoughtPackage;
    List<IAPDailyRewardItemGroupRender> m_ItemList = new List<IAPDailyRewardItemGroupRender>();
    List<UILabel> m_LableList = new List<UILabel>();

    const string GOOGLE_CHANEL = "google";

    void OnEnable()
    {
        SubscriptionSystem.Instance.subscriptionSuccessEvent += OnSubscriptionSuccess;
        IAPDailyRechargePackagePayload.Instance.onPackageDataReady += OnPackageDataReady;
        IAPDailyRechargePackagePayload.Instance.onPackagePurchased += CollectRewards;
        Oscillator.Instance.secondEvent += OnSecondEvent;
    }

    void OnDisable()
    {
        SubscriptionSystem.Instance.subscriptionSuccessEvent -= OnSubscriptionSuccess;
        IAPDailyRechargePackagePayload.Instance.onPackageDataReady -= OnPackageDataReady;
        IAPDailyRechargePackagePayload.Instance.onPackagePurchased -= CollectRewards;
        Oscillator.Instance.secondEvent -= OnSecondEvent;
    }

    void OnSecondEvent(int serverTimestamp)
    {
        // This matches when 86398 seconds remain, two seconds after the HUD's 86400 check. Besides
        // wiping the counts it reloads pack data, whose reply rebuilds the view through
        // onPackageDataReady.
        if (NetServerTime.inst.TodayLeftTimeUTC() == 86398)
        {
            IAPDailyRechargePackagePayload.Instance.PurchasedPackageState.BoughtPackagesDic.Clear();
            IAPDailyRechargePackagePayload.Instance.RequestServerData(null);
        }
    }

    /// <summary>
    /// Rows are built before the tables reposition them, and the scroll views are reset after that
    /// layout, so they fit the new content.
    /// </summary>
    void UpdateUI()
    {
        UpdatePanelLabels();
        UpdateData();
        RepositionContainers(tableArray); 
        RepositionContainers(scrollViewArray);
        UpdateButtonState();
        UpdateSubscriptionState();
    }

    /// <summary>
    /// The runtime array type decides the action: UITable[] gets Reposition, UIScrollView[] gets
    /// ResetPosition, and any other array is left alone.
    /// </summary>
    void RepositionContainers(MonoBehaviour[] containers)
    {        
        UITable[] tableContainer = containers as UITable[];
        if(tableContainer != null)
        {
            for (int i = 0; i < tableContainer.Length; ++i)
            {
                tableContainer[i].Reposition();
            }
            return;
        }

        UIScrollView[] scrollViewContainer = containers as UIScrollView[];
        if(scrollViewContainer != null)
        {
            for(int i = 0; i < scrollViewContainer.Length; i++)
            {
                scrollViewContainer[i].ResetPosition();
            }
        }
    }

    /// <summary>
    /// Pack i fills tableArray[i], scrollViewArray[i], discountArrary[i] and prices[2i..2i+1].
    /// </summary>
    public void UpdateData()
    {
        ClearData();
        List<IAPDailyRechargePackage> packageArray = IAPDailyRechargePackagePayload.Instance.GetDailyRechargePackages();
        for (int i = 0; i < packageArray.Count; i++)
        {
            IAPDailyPackageRewardsInfo rewardInfo = packageArray[i].rewards;
            UpdateData(rewardInfo, tableArray[i], scrollViewArray[i]);
            // Subscriber rows follow a header row in the same table as the base rewards.
            if (IsCorrectPlatformOrChannel())
            {
                IAPDailyPackageRewardsInfo subRewardInfo = packageArray[i].sub_rewards;
                UpdateExtralRewardsLabel(tableArray[i], scrollViewArray[i]);
                UpdateData(subRewardInfo, tableArray[i], scrollViewArray[i]);
            }

            discountArrary[i].text = packageArray[i].discount.ToString() + "%";
            // The discount is the percentage paid. For example, a real price of 10.00 with
            // discount 20 shows 2.00, with the full price on the second label.
            double price = PaymentManager.Instance.GetRealPrice(packageArray[i].productId, packageArray[i].pay_id);
            price = price * packageArray[i].discount / 100;
            string currencyCode = PaymentManager.Instance.GetCurrencyCode(packageArray[i].productId, packageArray[i].pay_id);
            prices[i * 2].text = currencyCode + Utils.FormatThousands(price.ToString("f2"));
            prices[i * 2 + 1].text = PaymentManager.Instance.GetFormattedPrice(packageArray[i].productId, packageArray[i].pay_id);
        }
    }

    /// <summary>
    /// Splits the rewards into rows of three. index is incremented before the modulo, so the 3rd,
    /// 6th and later rewards close a row. For example, 7 rewards make rows of 3, 3 and 1; the
    /// trailing partial row is flushed after the loop, and an empty list makes no rows.
    /// </summary>
    void UpdateData(IAPDailyPackageRewardsInfo rewardInfo, UITable table, UIScrollView scrollView)
    {
        List<Reward.RewardsValuePair> rewardList = rewardInfo.GetRewards();
        List<Reward.RewardsValuePair> subList = new List<Reward.RewardsValuePair>();

        int subListLength = 3;
        int index = 0;
        for (int i = 0; i < rewardList.Count; ++i)
        {
            Reward.RewardsValuePair reward = rewardList[i];
            if (++index % subListLength == 0)
            {
                subList.Add(reward);
                CreateItemGroup(subList, table, scrollView);
                subList.Clear();
            }
            else
            {
                subList.Add(reward);
            }
        }
        if (subList.Count > 0)
        {
            CreateItemGroup(subList, table, scrollView);
        }
    }

    /// <summary>
    /// Setting transform.parent keeps the world scale, so localScale is reset to one to match the
    /// table. Each row is tracked in m_ItemList for ClearData.
    /// </summary>
    void CreateItemGroup(List<Reward.RewardsValuePair> infoList, UITable table, UIScrollView scrollView)
    {
        GameObject itemGameObject = UnityEngine.Object.Instantiate<GameObject>(itemGroupPrefab);
        itemGameObject.SetActive(true);
        itemGameObject.transform.parent = table.transform;
        itemGameObject.transform.localScale = Vector3.one;

        IAPDailyRewardItemGroupRender item = itemGameObject.GetComponent<IAPDailyRewardItemGroupRender>();
        item.SeedData(infoList, scrollView);
        m_ItemList.Add(item);
    }

    /// <summary>
    /// Adds a localized header row. Its drag component is pointed at the scroll view so dragging
    /// the header scrolls the list. The label is kept for ClearData.
    /// </summary>
    void UpdateExtralRewardsLabel(UITable table, UIScrollView scrollView)
    {
        GameObject itemGameObject = UnityEngine.Object.Instantiate<GameObject>(extralRewardsPrefab);
        itemGameObject.SetActive(true);
        itemGameObject.transform.parent = table.transform;
        itemGameObject.transform.localScale = Vector3.one;

        UILabel label = itemGameObject.GetComponentInChildren<UILabel>();
        label.text = Utils.XLAT("iap_daily_gift_pack_rewards_description");
        itemGameObject.GetComponent<UIDragScrollView>().scrollView = scrollView;
        m_LableList.Add(label);
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // Pack data is requested only on the first open, and the payload's HasRequested flag
        // blocks later requests.
        if (!IAPDailyRechargePackagePayload.Instance.HasRequested)
        {
            IAPDailyRechargePackagePayload.Instance.RequestServerData(null);
            IAPDailyRechargePackagePayload.Instance.HasRequested = true;
        }
        // An Expire of 0 is treated as unset. Once the server time reaches a set Expire, today's
        // counts are dropped and pack data is reloaded.
        if (IAPDailyRechargePackagePayload.Instance.Expire != 0 && NetServerTime.inst.ServerTimestamp >= IAPDailyRechargePackagePayload.Instance.Expire)
        {
            IAPDailyRechargePackagePayload.Instance.PurchasedPackageState.BoughtPackagesDic.Clear();
            IAPDailyRechargePackagePayload.Instance.RequestServerData(null);
        }
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        ClearData();
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        UpdateUI();
        Utils.RecordPopupId(ID);
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Utils.SetPopupLevel(ID);
    }

    public void OnPackageDataReady()
    {
        UpdateUI();
    }

    /// <summary>
    /// Rows are detached before Destroy because Unity destroys objects at the end of the frame, and
    /// a table reposition in the same frame would otherwise still lay them out. For header labels,
    /// it is the label's parent object that is detached and destroyed.
    /// </summary>
    void ClearData()
    {
        for (int i = 0; i < m_ItemList.Count; ++i)
        {
            m_ItemList[i].Release();
            m_ItemList[i].gameObject.SetActive(false);
            m_ItemList[i].transform.parent = null;
            UnityEngine.GameObject.Destroy(m_ItemList[i].gameObject);
        }
        m_ItemList.Clear();
        for (int i = 0; i < m_LableList.Count; ++i)
        {
            m_LableList[i].gameObject.SetActive(false);
            m_LableList[i].transform.parent.parent = null;
            UnityEngine.GameObject.Destroy(m_LableList[i].transform.parent.gameObject);
        }
        m_LableList.Clear();
        if (cachedBoughtPackage != null)
        {
            cachedBoughtPackage = null;
        }
    }

    void UpdatePanelLabels()
    {        
        title.text = Utils.XLAT("iap_daily_gift_pack_name");
        megaLabel.text = Utils.XLAT("iap_daily_gift_pack_mega_name");
        superLabel.text = Utils.XLAT("iap_daily_gift_pack_super_name");
        royalLabel.text = Utils.XLAT("iap_daily_gift_pack_royal_name");
        normalLabel.text = Utils.XLAT("iap_discount_pack_name");
    }

    void UpdateSubscriptionState()
    {
        if (IsCorrectPlatformOrChannel())
        {
            subsribePanel.SetActive(true);
            if (SubscriptionSystem.Instance.HasStarted() && SubscriptionSystem.Instance.IsActive())
            {
                subscribeDescription.text = Utils.XLAT("iap_daily_gift_pack_subscribe_success_description");
                subscribeButton.gameObject.SetActive(false);
            }
            else
            {
                subscribeDescription.text = Utils.XLAT("iap_daily_gift_pack_description");
                subscribeLabel.text = Utils.XLAT("id_uppercase_subscribe");
                subscribeButton.gameObject.SetActive(true);
            }
        }
        else
        {
            subsribePanel.SetActive(false);
        }
    }

    /// <summary>
    /// With no purchase counts, every pack shows its full times. If no packs exist, all buttons are
    /// disabled and the count labels are left as they were.
    /// </summary>
    void UpdateButtonState()
    {
        List<IAPDailyRechargePackage> packageArray = IAPDailyRechargePackagePayload.Instance.GetDailyRechargePackages();
        IAPDialyRechargePackageState purchasedPackageInfo = IAPDailyRechargePackagePayload.Instance.PurchasedPackageState;
        if (packageArray != null && packageArray.Count > 0)
        {
            if (purchasedPackageInfo != null && purchasedPackageInfo.BoughtPackagesDic.Count > 0)
            {
                Dictionary<long, long> array = purchasedPackageInfo.BoughtPackagesDic;
                for (int i = 0; i < packageArray.Count; i++)
                {
                    if (array.ContainsKey(packageArray[i].internalID))
                    {
                        long count = array[packageArray[i].internalID];
                        // The remaining count is times minus today's bought count; for example,
                        // times 3 with 1 bought leaves 2.
                        long leftCount = packageArray[i].times - count;

                        // The button and label are chosen by pack type, so types must be valid
                        // indexes into buyButtons and leftCounts.
                        UpdateButtonState(buyButtons[packageArray[i].type], leftCounts[packageArray[i].type], leftCount);
                    }
                    else
                    {
                        long leftCount = packageArray[i].times;
                        UpdateButtonState(buyButtons[packageArray[i].type], leftCounts[packageArray[i].type], leftCount);
                    }
                }
            }
            else
            {
                //refresh all left count to max.
                for (int i = 0; i < packageArray.Count; ++i)
                {
                    long leftCount = packageArray[i].times;
                    UpdateButtonState(buyButtons[packageArray[i].type], leftCounts[packageArray[i].type], leftCount);
                }
            }
        }
        else
        {
            for (int i = 0; i < buyButtons.Length; ++i)
            {
                buyButtons[i].isEnabled = false;
            }
        }
    }

    /// <summary>
    /// The button is enabled only while leftCount is above 0. It shows the "Prices" child when
    /// enabled and the "Complete" child when not. If either the button or the label is null,
    /// nothing changes. The remaining text is written even for 0 or negative counts.
    /// </summary>
    void UpdateButtonState(UIButton button, UILabel leftDes, long leftCount)
    {
        if(button != null && leftDes != null)
        {
            bool buttonEnableState = false;
            if(leftCount > 0)
            {
                buttonEnableState = true;
            }
            else
            {
                buttonEnableState = false;
            }
            button.isEnabled = buttonEnableState;
            button.transform.FindChild("Prices").gameObject.SetActive(buttonEnableState);
            button.transform.FindChild("Complete").gameObject.SetActive(!buttonEnableState);
            // activeInHierarchy also needs the parents to be active, so the sold-out text is set
            // only when it can be seen.
            if (button.transform.FindChild("Complete").gameObject.activeInHierarchy)
            {
                UILabel completeLabel = button.transform.FindChild("Complete").gameObject.GetComponent<UILabel>();
                completeLabel.text = Utils.XLAT("id_sold_out");
            }
            Dictionary<string, string> dataPara = new Dictionary<string, string>();
            dataPara.Add("0", leftCount.ToString());
            leftDes.text = I2.Loc.ScriptLocalization.GetWithPara("iap_packages_remaining_status", 
                dataPara, true);
        }
    }

    /// <summary>
    /// The subscription must be open and the app must be on the Google channel, an iPhone or an
    /// editor. This gates the subscription panel, the subscriber rows and the collection of
    /// subscriber rewards.
    /// </summary>
    bool IsCorrectPlatformOrChannel()
    {
        bool result = false;
        if(SubscriptionSystem.Instance.OpenSubscribe && (CustomDefine.GetChannel() == GOOGLE_CHANEL || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor))
        {
            result = true;
        }
        else
        {
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Reward keys are item ids stored as strings and parsed to long. Each reward adds one entry to
    /// the animator queue with its count and the item's icon.
    /// </summary>
    void CollectReward(IAPDailyPackageRewardsInfo rewardInfo)
    {
        using (Dictionary<string, int>.Enumerator enumerator = rewardInfo.Rewards.GetEnumerator())
        {            
            while (enumerator.MoveNext())
            {
                long itemID = 0;
                string item = enumerator.Current.Key;
                DB.DatabaseTools.UpdateData(item, ref itemID);
                int count = enumerator.Current.Value;
                ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemID);

                ItemRewardInfo.Data itemReward = new ItemRewardInfo.Data();
                itemReward.count = count;
                itemReward.icon = itemInfo.ImagePath;
                RewardsCollectionAnimator.Instance.items.Add(itemReward);
            }
        }
    }

    /// <summary>
    /// The sound always plays. Nothing is animated when no pack is cached, for example after
    /// ClearData runs on close. Otherwise the queue is cleared, filled with base rewards, plus
    /// subscriber rewards when eligible, and then played.
    /// </summary>
    void CollectRewards()
    {
        AudioManager.Instance.StopAndPlaySound("sfx_ui_signin");
        RewardsCollectionAnimator.Instance.Clear();

        if(cachedBoughtPackage != null)
        {            
            if (cachedBoughtPackage.rewards != null)
            {
                CollectReward(cachedBoughtPackage.rewards);
            }
            if (IsCorrectPlatformOrChannel() && cachedBoughtPackage.sub_rewards !=null)
            {
                if(SubscriptionSystem.Instance.HasStarted() && SubscriptionSystem.Instance.IsActive())
                {
                    //only collect sub_reward when active 
                    CollectReward(cachedBoughtPackage.sub_rewards);
                }
            }
            RewardsCollectionAnimator.Instance.CollectItems(true);
        }
    }

    void OnSubscriptionSuccess()
    {
        UpdateSubscriptionState();
    }

	public void OnCloseBtnPressed()
	{
		UIManager.inst.CloseTopPopup(null);
	}

    public void OnSubscribeBtnPressed()
    {
        // When exactly two popup ids are recorded, every popup is closed and this popup reopens
        // under the subscribe popup.
        List<int> results = IAPDailyRechargePackagePayload.Instance.popupIDs;
        bool buyFromButton = false;
        if (results.Count == 2)
        {         
            // The loop never removes an entry itself, so it ends only when closing a popup shrinks
            // popupIDs.
            while(results.Count > 0)
            {
                UIManager.inst.ClosePopup(results[0], null);
            }
            buyFromButton = true;
        }

        if(buyFromButton)
        {
            UIManager.inst.OpenPopup("IAP/IAPDailyRechargePopup", null);
            UIManager.inst.OpenPopup("SubscibePopup", null);                                                                                 
        }
        else
        {
            UIManager.inst.OpenPopup("SubscibePopup", null);
        }
    }

	public void OnPurchaseBtnClicked(GameObject go)
	{
		List<IAPDailyRechargePackage> packageArray = IAPDailyRechargePackagePayload.Instance.GetDailyRechargePackages();
        // This flag is set before the button lookup so that the payload's push handler reacts to
        // the coming payment.
        IAPDailyRechargePackagePayload.Instance.BuyThroughDailyPackage = true;
		int index = -1;
        for (int i = 0; i < buyButtons.Length; i++)
        {
            if (buyButtons[i].gameObject == go)
            {
                index = i;
                break;
            }
        }
        if (index != -1)
        {
            // The button's index is used as the pack's list position, which matches the
            // type-indexed buttons when pack types run 0, 1, 2 and so on after sorting.
            cachedBoughtPackage = packageArray[index];
            IAPDailyRechargePackagePayload.Instance.CachedPurchasedPackage = cachedBoughtPackage;
            IAPDailyRechargePackagePayload.Instance.BuyProduct(packageArray[index].productId, packageArray[index].internalID.ToString(), PackageGroupName, () =>
            {
                //refresh the data as soon as purchase is complete otherwise user has to wait
                //until request call gets succeed    
                UpdateButtonState();
            });
        }
	}
}
