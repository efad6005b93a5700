/*
 * Shows one entry of the Merlin mystery shop: its icon, name and store price, plus a selected
 * marker. Pressing the entry notifies the owner through OnItemPressCallback and moves the marker
 * to it from its siblings. Pressing buy starts an in-app purchase and redraws the entry when the
 * purchase callback runs.
 */
using System;
using UnityEngine;

public class MerlinMysterySlot : MonoBehaviour
{
    [SerializeField]
    private ItemIconRenderer _itemIcon;

    [SerializeField]
    private UILabel _labelItemName;

    [SerializeField]
    private UILabel _labelItemPrice;

    [SerializeField]
    private GameObject _selectedStatus;

    private MerlinTrialsShopSpecificInfo _shopInfo;

    /// <summary>
    /// Set by the owning popup, which shows the pressed entry's details.
    /// </summary>
    public Action<MerlinTrialsShopSpecificInfo> OnItemPressCallback;

    public void SetData(MerlinTrialsShopSpecificInfo shopInfo)
    {
        _shopInfo = shopInfo;
        ResetSelectStatus();
        UpdateUI();
    }

    public void OnBuyPressed()
    {
        if (null == _shopInfo)
        {
            return;
        }

        IAPStorePackagePayload.Instance.BuySpecialProduct(_shopInfo.internalId, _shopInfo.ProductId, _shopInfo.name, _shopInfo.IapGroupName, () =>
        {
            UpdateUI();
        });
    }

    public void OnItemPressed()
    {
        if (null == _shopInfo)
        {
            return;
        }

        if (null != OnItemPressCallback)
        {
            OnItemPressCallback(_shopInfo);
        }

        ShowSelectStatus(true);
    }

    public void ResetSelectStatus()
    {
        NGUITools.SetActive(_selectedStatus, false);
    }

    private void UpdateUI()
    {
        if (null == _shopInfo)
        {
            return;
        }

        _itemIcon.SetData(_shopInfo.ImagePath, string.Empty);
        _labelItemName.text = _shopInfo.Name;
        // The price text comes from PaymentManager using the product and pay ids, not from a
        // config field.
        _labelItemPrice.text = PaymentManager.Instance.GetFormattedPrice(_shopInfo.ProductId, _shopInfo.payId);
    }

    public void ShowSelectStatus(bool show)
    {
        // Every active slot under the same parent is cleared first, this one included, so
        // afterwards only this sibling shows the marker.
        MerlinMysterySlot[] slots = transform.parent.GetComponentsInChildren<MerlinMysterySlot>();
        if (null != slots)
        {
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i].ResetSelectStatus();
            }
        }

        NGUITools.SetActive(_selectedStatus, true);
    }
}
