/*
 * Drives one package row in the event shop. SetData binds a config entry, subscribes to purchase
 * success and item-table updates, and draws the row; ClearData unbinds both handlers. A package
 * can be bought with tokens through a confirm popup and an exchange request. When tokens are
 * short, the popup offers the cash purchase instead. After any purchase, OnAnnvIapBuySuccess
 * either hides the row and repositions the parent UITable when none remain, or redraws it.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;
using I2.Loc;

public class AnniversaryIapSlot : MonoBehaviour
{
    [SerializeField] private UILabel _labelBtnPropsCount;
    [SerializeField] private UILabel _labelBtnCash;
    [SerializeField] private UITexture _textureBtnProps;
    [SerializeField] private UITexture _textureIapIcon;
    [SerializeField] private UILabel _labelIapPackageName;
    [SerializeField] private UILabel _labelIapPackageRemained;
    [SerializeField] private UILabel _labelIapDiscount;

    private AnniversaryIapMainInfo _iapMainInfo;
    /// <summary>
    /// Captured in SetData before UpdateUI may turn the label red, so the label can return to this
    /// color once tokens suffice.
    /// </summary>
    private Color _propsCountOriginColor;

    public long LeftCount
    {
        get
        {
            // Returns 0 when no package is bound.
            if (_iapMainInfo != null)
                return AnniversaryIapPayload.Instance.GetIapPackageRemained(_iapMainInfo.internalId);
            return 0;
        }
    }

    public void SetData(AnniversaryIapMainInfo iapMainInfo)
    {
        _iapMainInfo = iapMainInfo;
        _propsCountOriginColor = _labelBtnPropsCount.color;

        // Removing before adding keeps a single subscription even when SetData is called
        // repeatedly on the same row.
        AnniversaryIapPayload.Instance.OnAnnvIapBuySuccess -= OnAnnvIapBuySuccess;
        AnniversaryIapPayload.Instance.OnAnnvIapBuySuccess += OnAnnvIapBuySuccess;
        DB.DBManager.inst.DB_Item.onDataUpdated -= OnItemDataUpdated;
        DB.DBManager.inst.DB_Item.onDataUpdated += OnItemDataUpdated;
        UpdateUI();
    }

    public void ClearData()
    {
        _iapMainInfo = null;
        AnniversaryIapPayload.Instance.OnAnnvIapBuySuccess -= OnAnnvIapBuySuccess;
        DB.DBManager.inst.DB_Item.onDataUpdated -= OnItemDataUpdated;
    }

    public void OnPropsBuyClicked()
    {
        if (_iapMainInfo == null)
            return;
        
        Dictionary<string, string> parms = new Dictionary<string, string>();

        // With too few tokens, the popup shows the cash price and its OK button buys by cash; if
        // the package config is missing, nothing opens but the method still returns.
        if (AnniversaryIapPayload.Instance.PropsAmount < _iapMainInfo.needPropsCount)
        {
            IAPPackageInfo packageInfo = ConfigManager.inst.DB_IAPPackage.Get(_iapMainInfo.iapPackageId);
            if (packageInfo != null)
            {
                parms.Add("0", PaymentManager.Instance.GetFormattedPrice(packageInfo.productId, packageInfo.pay_id));
                UIManager.inst.OpenPopup("Marksman/CommonConfirmPopup", new CommonConfirmPopup.Parameter()
                {
                    title = Utils.XLAT("id_uppercase_insufficient_items"),
                    content = ScriptLocalization.GetWithPara("iap_package_1_year_celebration_not_enough_tokens_notice", parms, true),
                    confirmButtonText = Utils.XLAT("id_uppercase_okay"),
                    onOkayCallback = () => { BuyIapByCash(); },
                });
            }
            return;
        }
        
        parms.Add("0", _iapMainInfo.needPropsCount.ToString());
        UIManager.inst.OpenPopup("Marksman/CommonConfirmPopup", new CommonConfirmPopup.Parameter()
        {
            title = Utils.XLAT("iap_anniversary_trade_in_button"),
            content = ScriptLocalization.GetWithPara("iap_package_1_year_celebration_spend_tokens_notice", parms, true),
            confirmButtonText = Utils.XLAT("id_uppercase_okay"),
            onOkayCallback = () =>
            {
                // On a successful exchange, a toast is shown and the success handler is reused to
                // hide or redraw the row.
                AnniversaryIapPayload.Instance.AnnvExchangePackage(_iapMainInfo.internalId, (ret, data) =>
                {
                    if (ret)
                    {
                        UIManager.inst.toast.Show(Utils.XLAT("mail_title_anniversary_iap_exchange"), null, 3f, true);
                        OnAnnvIapBuySuccess(true);
                    }
                });
            },
        });
    }

    public void OnDetailCashBuyClicked()
    {
        // The detail popup reports the end of a purchase, which triggers a server refresh of
        // remaining counts.
        UIManager.inst.OpenPopup("Anniversary/AnniversaryIapBuyPopup", new AnniversaryIapPopup.Parameter()
        {
            annvIapMainInfo = _iapMainInfo,
            OnPurchaseEnd = (iapId) =>
            {
                RefreshUI();
            }
        });
    }

    public void OnCashBuyClicked()
    {
        BuyIapByCash();
    }

    private void BuyIapByCash()
    {
        if (_iapMainInfo == null)
            return;

        // When the purchase flow completes, RefreshUI reloads server data before the row is
        // updated.
        IAPStorePackagePayload.Instance.BuySpecialProduct(_iapMainInfo.internalId, _iapMainInfo.IapPackageInfo.productId,
                _iapMainInfo.name, _iapMainInfo.IapGroupName, delegate () { RefreshUI(); });
    }

    private void RefreshUI()
    {
        // Remaining counts are re-read only after the server data request succeeds; on failure the
        // row is left unchanged.
        AnniversaryIapPayload.Instance.RequestServerData((bool ret, object data) =>
        {
            if (ret)
            {
                OnAnnvIapBuySuccess(true);
            }
        });

    }

    private void OnAnnvIapBuySuccess(bool success)
    {
        if (_iapMainInfo == null)
            return;

        // Exactly 0 remaining hides the row; -1 is not treated as sold out, as UpdateUI shows it
        // as unlimited.
        if (AnniversaryIapPayload.Instance.GetIapPackageRemained(_iapMainInfo.internalId) == 0)
        {
            NGUITools.SetActive(this.gameObject, false);
            UITable table = this.transform.GetComponentInParent<UITable>();
            if(null != table)
            {
                // Setting repositionNow and also calling Reposition closes the gap left by the
                // hidden row immediately.
                table.repositionNow = true;
                table.Reposition();
            }
        }
        else
        {
            UpdateUI();
        }
    }

    private void OnItemDataUpdated(long itemId)
    {
        // Only updates to the token item redraw the row, since only the token amount affects its
        // display.
        if (itemId == AnniversaryIapPayload.Instance.NeedPropsId)
            UpdateUI();
    }

    private void UpdateUI()
    {
        if (_iapMainInfo == null)
            return;

        BuilderFactory.Instance.HandyBuild(_textureBtnProps, AnniversaryIapPayload.Instance.PropsImagePath, null, true, true, string.Empty);
        BuilderFactory.Instance.HandyBuild(_textureIapIcon, _iapMainInfo.IconPath, null, true, true, string.Empty);

        // Red when the held token amount is below the package's token price.
        _labelBtnPropsCount.color = AnniversaryIapPayload.Instance.PropsAmount < _iapMainInfo.needPropsCount ? Color.red : _propsCountOriginColor;
        _labelBtnPropsCount.text = _iapMainInfo.needPropsCount.ToString();

        _labelIapPackageName.text = _iapMainInfo.Name;

        long leftCount = AnniversaryIapPayload.Instance.GetIapPackageRemained(_iapMainInfo.internalId);
        // A positive count is shown as is and -1 as the infinity text; any other value leaves the
        // label's previous text.
        if (leftCount > 0)
            _labelIapPackageRemained.text = Utils.XLAT("iap_package_1_year_celebration_packages_left_name") + leftCount.ToString();
        else if (leftCount == -1)
            _labelIapPackageRemained.text = Utils.XLAT("iap_package_1_year_celebration_packages_left_name") + Utils.XLAT("id_infinity_symbol");

        IAPPackageInfo packageInfo = ConfigManager.inst.DB_IAPPackage.Get(_iapMainInfo.iapPackageId);
        if (packageInfo != null)
            _labelBtnCash.text = PaymentManager.Instance.GetFormattedPrice(packageInfo.productId, packageInfo.pay_id);

        _labelIapDiscount.text = Utils.XLAT("id_uppercase_hot");
        // The discount badge's parent object is shown only for packages flagged IsHot.
        NGUITools.SetActive(_labelIapDiscount.transform.parent.gameObject, _iapMainInfo.IsHot);
    }
}
