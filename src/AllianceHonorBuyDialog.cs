/*
 * Popup for buying units of an alliance store entry with the player's honor. OnShow fills the
 * name, description, icon and background and wires the slider and input. Every control routes
 * through SetPurchaseCount, which caps the count by both affordable honor and the store's
 * remaining quantity. OnBuy closes the popup and listens for item changes so the bought item plays
 * a collect animation, then stops listening when the server replies. Leaving the alliance closes
 * the popup.
 */
using System.Collections;

using UI;
using UnityEngine;

public class AllianceHonorBuyDialog : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public AllianceShopInfo allianceShopInfo;
        public DB.AllianceStoreData allianceStoreData;
    }


    public UILabel m_ItemName;
    public UILabel m_ItemDesc;
    public UILabel m_HonorPrice;

    public UITexture m_ItemIcon;
    public UITexture m_HonorIcon;

    public UISlider m_Slider;
    public UIInput m_Input;

    public UIButton m_BuyButton;

    public UITexture m_Background;

    Parameter m_Parameter;
    int m_PurchaseCount;

    EventDelegate onSliderChanged;
    EventDelegate onInputChanged;


    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        m_Parameter = orgParam as Parameter;

        m_ItemName.text = m_Parameter.allianceShopInfo.Name;
        m_ItemDesc.text = m_Parameter.allianceShopInfo.Description;

        var itemInfo = ConfigManager.inst.DB_Items.GetItem(m_Parameter.allianceShopInfo.ItemId);
        Utils.SetItemName(m_ItemName, m_Parameter.allianceShopInfo.ItemId);

        BuilderFactory.Instance.HandyBuild(m_ItemIcon, m_Parameter.allianceShopInfo.ImageIconPath, null, true);
        BuilderFactory.Instance.HandyBuild(m_HonorIcon, "Texture/Alliance/alliance_honor", null, true);

        Utils.SetItemBackground(m_Background, m_Parameter.allianceShopInfo.ItemId);
        SetPurchaseCount(0);

        onSliderChanged = new EventDelegate(OnSliderChanged);
        onInputChanged = new EventDelegate(OnInputChanged);

        m_Input.onChange.Clear();
        m_Slider.onChange.Clear();

        m_Input.onChange.Add(onInputChanged);
        m_Slider.onChange.Add(onSliderChanged);

        AllianceManager.Instance.onLeave += this.OnLeave;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        AllianceManager.Instance.onLeave -= this.OnLeave;        
    }

    void OnLeave()
    {
        OnCloseButtonClick();
    }


    public void OnSliderChanged()
    {
        int price = m_Parameter.allianceShopInfo.HonorPrice;
        // Honor is cast to int, so the count math here stays in int.
        int total_honor = (int)PlayerData.inst.userData.currency.honor;
        int max = total_honor / price;

        // Max is the smaller of what honor covers and the store quantity, matching
        // SetPurchaseCount so the slider spans the same range.
        max = System.Math.Min((int)m_Parameter.allianceStoreData.quantity, max);

        m_Slider.onChange.Clear();
        SetPurchaseCount((int)System.Math.Round(max * m_Slider.value));
        m_Slider.onChange.Add(onSliderChanged);
    }

    public void OnInputChanged()
    {
        int count = 0;

        int.TryParse(m_Input.value, out count);

        // The listener is off while SetPurchaseCount writes the clamped number back to
        // m_Input.value.
        m_Input.onChange.Clear();
        SetPurchaseCount(count);
        m_Input.onChange.Add(onInputChanged);
    }

    public void OnSubstract()
    {
        SetPurchaseCount(m_PurchaseCount - 1);
    }

    public void OnAdd()
    {
        SetPurchaseCount(m_PurchaseCount + 1);
    }

    public void OnBuy()
    {
        OnCloseButtonClick();
        // The handler is subscribed before sending, so an item update arriving before the reply
        // still starts the animation. The callback removes it on success or failure.
        DB.DBManager.inst.DB_Item.onDataChanged += OnItemChanged;

        Hashtable postData = new Hashtable();
        postData["internalId"] = m_Parameter.allianceShopInfo.internalId;
        postData["quantity"] = m_PurchaseCount;

        MessageHub.inst.GetPortByAction("AllianceStore:buyAllianceStoreItem").SendRequest(postData,
            (bool ret, object data) =>
            {
                if (!ret)
                {
                    UIManager.inst.toast.Show("Failed to purchase!");
                }

                DB.DBManager.inst.DB_Item.onDataChanged -= OnItemChanged;
            });
    }

    /// <summary>
    /// Only the bought item's id counts. It shows m_PurchaseCount units of that item in the collect
    /// animation, replacing any items already queued there.
    /// </summary>
    void OnItemChanged(long itemId)
    {
        if (m_Parameter.allianceShopInfo.ItemId == itemId)
        {
            var item = ConfigManager.inst.DB_Items.GetItem(itemId);

            var data = new ItemRewardInfo.Data();
            data.icon = item.ImagePath;
            data.count = m_PurchaseCount;

            RewardsCollectionAnimator.Instance.items.Clear();
            RewardsCollectionAnimator.Instance.items.Add(data);

            RewardsCollectionAnimator.Instance.CollectItems(true);
        }
    }

    public void OnCloseButtonClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    //
    //
    //
    void SetPurchaseCount(int count)
    {
        int price = m_Parameter.allianceShopInfo.HonorPrice;
        int total_honor = (int)PlayerData.inst.userData.currency.honor;
        int max = total_honor / price;

        max = System.Math.Min((int)m_Parameter.allianceStoreData.quantity, max);

        // Example: honor 1000 at price 300 allows 3, and store quantity 2 lowers max to 2; a count
        // of 5 becomes 2 and costs 600. A max of 0 leaves the count at 0 and disables Buy.
        m_PurchaseCount = System.Math.Min(System.Math.Max(1, count), max);

        int needed_honor = m_PurchaseCount * price;
        m_HonorPrice.text = Utils.FormatThousands(needed_honor.ToString());

        m_BuyButton.isEnabled = m_PurchaseCount > 0;
        m_Slider.value = max > 0 ? m_PurchaseCount / (float)max : 0f;

        m_Input.value = m_PurchaseCount.ToString();
    }
}
