/*
 * One gold offer row in the store. SetData keeps the offer and the dialog's purchase callbacks and
 * draws the row. OnBuy reports the purchase start, runs a blocking purchase, redraws on success,
 * and reports the offer id so the dialog can scroll back to it. The dialog also calls UpdateUI
 * after any purchase, so it redraws every field from m_GoldInfo.
 */
using System;
using I2.Loc;
using UnityEngine;

public class IAPStoreGoldRenderer : IAPStoreRenderer
{
    public GameObject m_TagRoot;
    public UILabel m_TagText;
    public UITexture m_Icon;
    public UILabel m_Quantity;
    public UILabel m_Addition;
    public UILabel m_Tip;
    public UIButton m_GoodButton;
    public UIButton m_NormalButton;
    public UILabel m_GoodPrice;
    public UILabel m_NormalPrice;

    private IAPGoldInfo m_GoldInfo;

    // Cb
    private Action OnPurchaseBegin;
    /// <summary>
    /// Both callbacks may be null, and OnBuy checks each before calling it.
    /// </summary>
    private Action<long> OnPurchaseEnd;

    public void SetData(IAPGoldInfo goldInfo, Action onPurchaseBegin, Action<long> onPurchaseEnd)
    {
        m_GoldInfo = goldInfo;

        OnPurchaseBegin = onPurchaseBegin;
        OnPurchaseEnd = onPurchaseEnd;

        UpdateUI();
    }

    public IAPGoldInfo GoldInfo { get { return m_GoldInfo; } }

    public void OnBuy()
    {
        if (OnPurchaseBegin != null)
        {
            OnPurchaseBegin();
        }

        // The first callback redraws only when the flag is true; the other one passes the offer's
        // internal id to OnPurchaseEnd.
        PaymentManager.Instance.BlockBuyProduct(m_GoldInfo.productId, string.Empty, string.Empty, delegate(bool obj)
        {
            if (obj)
            {
                UpdateUI();
            }
        }, delegate
        {
            if (OnPurchaseEnd != null)
            {
                OnPurchaseEnd(m_GoldInfo.internalId);
            }
        });
    }

    public override void UpdateUI()
    {
        // A non-empty tag is shown in upper case; an empty or null tag hides the tag root.
        if (!string.IsNullOrEmpty(m_GoldInfo.tag))
        {
            m_TagRoot.SetActive(true);
            m_TagText.text = m_GoldInfo.tag.ToUpper();
        }
        else
        {
            m_TagRoot.SetActive(false);
        }

        BuilderFactory.Instance.HandyBuild(m_Icon, m_GoldInfo.IconPath, null, true, false, string.Empty);
        m_Quantity.text = Utils.FormatThousands(m_GoldInfo.gold.ToString());
        // The bonus flag decides the layout: bonus gold text, a tip and the good button when set,
        // and the normal button with empty texts otherwise.
        bool useAdditional = m_GoldInfo.IsOverbalance;
        if (useAdditional)
        {
            m_Addition.text = "+" + Utils.FormatThousands(m_GoldInfo.ex_gold.ToString());
            // Types 1 and 2 pick a localized tip and 0 clears it; any other value leaves the label
            // unchanged.
            switch (m_GoldInfo.type)
            {
                case 1:
                    m_Tip.text = ScriptLocalization.Get("iap_gold_once", true);
                    break;
                case 2:
                    m_Tip.text = ScriptLocalization.Get("iap_gold_daily_limit", true);
                    break;
                case 0:
                    m_Tip.text = string.Empty;
                    break;
            }
        }
        else
        {
            m_Addition.text = string.Empty;
            m_Tip.text = string.Empty;
        }

        // Exactly one of the two buttons is active.
        m_GoodButton.gameObject.SetActive(useAdditional);
        m_NormalButton.gameObject.SetActive(!useAdditional);

        // Both labels get the same price, so whichever button is visible shows it.
        m_GoodPrice.text = PaymentManager.Instance.GetFormattedPrice(m_GoldInfo.productId, m_GoldInfo.id);
        m_NormalPrice.text = PaymentManager.Instance.GetFormattedPrice(m_GoldInfo.productId, m_GoldInfo.id);
    }
}
