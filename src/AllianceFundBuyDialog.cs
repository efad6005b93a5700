/*
 * Popup for spending alliance fund to add units of a shop entry to the alliance store. OnShow
 * fills the labels and icons, sets the count, and wires the slider and text input. The slider, the
 * input and the plus and minus buttons all go through SetPurchaseCount, which clamps the count,
 * prices it and writes it back to every control. OnBuy closes the popup and sends the request only
 * for members with store access; leaving the alliance closes the popup.
 */
using System;
using System.Collections;

using UI;
using UnityEngine;


public class AllianceFundBuyDialog : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public AllianceShopInfo allianceShopInfo;
    }


    public UILabel m_ItemName;
    public UILabel m_ItemDesc;
    public UILabel m_FundPrice;

    public UITexture m_ItemIcon;
    public UITexture m_FundIcon;

    public UISlider m_Slider;
    public UIInput m_Input;

    public UIButton m_BuyButton;


    Parameter m_Parameter;
    long m_PurchaseCount;

    EventDelegate onSliderChanged;
    EventDelegate onInputChanged;


    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        m_Parameter = orgParam as Parameter;

        m_ItemName.text = m_Parameter.allianceShopInfo.Name;
        m_ItemDesc.text = m_Parameter.allianceShopInfo.Description;

        BuilderFactory.Instance.HandyBuild(m_ItemIcon, m_Parameter.allianceShopInfo.ImageIconPath, null, true);
        BuilderFactory.Instance.HandyBuild(m_FundIcon, "Texture/Alliance/alliance_fund", null, true);

        SetPurchaseCount(0);

        // The delegates are kept in fields so the handlers can take them off and put them back
        // around their own updates.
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
        int price = m_Parameter.allianceShopInfo.FundPrice;
        long total_fund = PlayerData.inst.allianceData.allianceFund;
        long max = total_fund / price;

        // The listener is removed while SetPurchaseCount writes m_Slider.value, so that write does
        // not call this handler again. Example: fund 1000 at price 300 gives max 3; slider 0.5
        // rounds 1.5 to 2.
        m_Slider.onChange.Clear();
        SetPurchaseCount((long)Math.Round(max * m_Slider.value));
        m_Slider.onChange.Add(onSliderChanged);
    }

    public void OnInputChanged()
    {
        int count = 0;

        // Text that does not parse leaves count at 0, which SetPurchaseCount raises to 1 when at
        // least one unit is affordable.
        int.TryParse(m_Input.value, out count);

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
        // The popup closes before the permission check, so a refused purchase shows only the
        // toast.
        OnCloseButtonClick();

        if (SufficientPermission())
        {
            Hashtable postData = new Hashtable();
            postData["internalId"] = m_Parameter.allianceShopInfo.internalId;
            postData["quantity"] = m_PurchaseCount;

            MessageHub.inst.GetPortByAction("AllianceStore:addItemToStore").SendRequest(postData,
                (bool ret, object data) =>
                {
                    // Only failure is reported; a success gets no handling in this callback.
                    if (!ret)
                    {
                        UIManager.inst.toast.Show("Failed to purchase!");
                        return;
                    }
                });
        }
        else
        {
            UIManager.inst.toast.Show("Insufficient Purcase Permission!");
        }
    }


    static bool SufficientPermission()
    {
        var allianceData = PlayerData.inst.allianceData;

        if (allianceData == null)
            return false;

        var myMemeber = allianceData.members.Get(PlayerData.inst.uid);

        if (myMemeber == null)
            return false;

        return myMemeber.HasAllianceStoreAccess();
    }

    public void OnCloseButtonClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    //
    //
    //
    void SetPurchaseCount(long count)
    {
        int price = m_Parameter.allianceShopInfo.FundPrice;
        long total_fund = PlayerData.inst.allianceData.allianceFund;
        long max = total_fund / price;

        // The count is raised to at least 1, then capped at what the fund covers; with max 0 it
        // ends at 0 and Buy is disabled. Example: count 5 with max 3 gives 3, costing 900 at 300
        // each.
        m_PurchaseCount = System.Math.Min(System.Math.Max(1, count), max);

        long needed_fund = m_PurchaseCount * price;
        m_FundPrice.text = Utils.FormatThousands(needed_fund.ToString());

        m_BuyButton.isEnabled = m_PurchaseCount > 0;
        // The slider shows the count as a fraction of max; max 0 puts it at 0 instead of dividing
        // by zero.
        m_Slider.value = max > 0 ? m_PurchaseCount / (float)max : 0f;

        m_Input.value = m_PurchaseCount.ToString();
    }
}
