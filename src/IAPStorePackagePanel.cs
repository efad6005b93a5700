/*
 * Shows one package in full: name, images, gold amounts, discount, prices, remaining time,
 * remaining purchase count and an optional return-event label. SetData stores the package and
 * fills everything, and Update then refreshes the countdown and count every frame. OnBuy starts a
 * purchase directly, while OnMore opens IAP/IAPStoreMoreInfoPopup with the same OnPurchaseBegin
 * and OnPurchaseEnd callbacks. Both paths therefore report the package group to the owner the same
 * way.
 */
using UI;
using UnityEngine;

public class IAPStorePackagePanel : MonoBehaviour
{
    /// <summary>
    /// ui变量
    /// </summary>
    public UILabel              m_PackageName;           // 礼包名称
    public UITexture            m_Post;                 // 礼包图片
    public UITexture            m_PostBG;               // 礼包背景图
    public UILabel              m_GoldCount1;           // 顶部Banner 钻石数量
    public UILabel              m_GoldCount2;           // 详情 钻石数量
    public UILabel              m_GoldBonus;            // 详情 赠送金币数量
    public UILabel              m_AskBuy;               // 是否购买
    public UILabel              m_Discount;             // 折扣
    public UILabel              m_Duration;             // 购买剩余时间
    public UILabel              m_Tip;                  // 购买剩余次数
    public UILabel              m_Price1;               // 打折前价格
    public UILabel              m_Price2;               // 现价
    public UILabel              m_gloryCallback;         // 光耀回归礼包

    /// <summary>
    /// 对外传的方法
    /// </summary>
    public System.Action                        OnPurchaseBegin;
    public System.Action<long>                  OnPurchaseEnd;
    private IAPStorePackage                     m_StorePackage;

    /// <summary>
    /// Invoked after the detail popup is opened, when set.
    /// </summary>
    public System.Action OnDetailButtonClicked;

    public void SetData(IAPStorePackage package)
    {
        m_StorePackage = package;

        UpdateUI();
    }

    /// <summary>
    /// 打开详情
    /// </summary>
    public void OnMore()
    {
        IAPStorePackageMorePopup.Parameter parameter = new IAPStorePackageMorePopup.Parameter();
        parameter.package = m_StorePackage;
        parameter.OnPurchaseBegin = OnPurchaseBegin;
        parameter.OnPurchaseEnd = OnPurchaseEnd;
        UIManager.inst.OpenPopup("IAP/IAPStoreMoreInfoPopup", parameter);

        if (OnDetailButtonClicked != null)
        {
            OnDetailButtonClicked();
        }
    }

    public void OnBuy()
    {
        if (OnPurchaseBegin != null)
        {
            OnPurchaseBegin();
        }
        // On completion, OnPurchaseEnd receives the group internalId, the same value the detail
        // popup reports.
        IAPStorePackagePayload.Instance.BuyProduct(m_StorePackage.package.productId, m_StorePackage.id, m_StorePackage.group_id, () =>
        {
            if (OnPurchaseEnd != null)
            {
                OnPurchaseEnd(m_StorePackage.group.internalId);
            }
        });
    }

    private void UpdateUI()
    {
        // banner
        IAPPackageInfo packageInfo = m_StorePackage.package;
        // The name label is optional; the Unity null check skips it when unassigned.
        if(m_PackageName)
        {
            m_PackageName.text = I2.Loc.ScriptLocalization.Get(m_StorePackage.group.name);
        }
        
        BuilderFactory.Instance.HandyBuild(m_Post, m_StorePackage.group.GraphPath, null); 
        BuilderFactory.Instance.HandyBuild(m_PostBG, m_StorePackage.group.GraphBackGroudPath, null, false, true);

        // Both gold labels show the same text: the localized gold word, " +" and the amount with
        // thousands separators.
        string gold0 = I2.Loc.ScriptLocalization.Get("id_gold") + " +" + Utils.FormatThousands(packageInfo.gold.ToString());
        m_GoldCount1.text = gold0;
        m_GoldCount2.text = gold0;

        var dict = new System.Collections.Generic.Dictionary<string, string>();
        // The key "0" fills the placeholder in the localized bonus text.
        dict.Add("0", Utils.FormatThousands(packageInfo.bonus_gold.ToString()));
        m_GoldBonus.text = I2.Loc.ScriptLocalization.GetWithPara("iap_gold_package_contents_value_description", dict);

        m_Discount.text = packageInfo.discount.ToString() + "%";
        UpdateDuration();
        UpdateTimes();

        double realPaymentPrice = PaymentManager.Instance.GetRealPrice(m_StorePackage.package.productId, m_StorePackage.package.pay_id);
        // The same calculation as the detail popup; for example, a real price of 4.99 with
        // discount 400 gives 19.96.
        realPaymentPrice = realPaymentPrice * packageInfo.discount / 100f;
        string currencycode = PaymentManager.Instance.GetCurrencyCode(m_StorePackage.package.productId, m_StorePackage.package.pay_id);
        m_Price1.text = currencycode + Utils.FormatThousands(realPaymentPrice.ToString("f2"));
        m_Price2.text = PaymentManager.Instance.GetFormattedPrice(m_StorePackage.package.productId, m_StorePackage.package.pay_id);

        m_AskBuy.text = I2.Loc.ScriptLocalization.Get(packageInfo.description);
        //光耀回归活动
        if (GloryCallbackActivityPayload.Instance.Activity != null)
        {
            var actGroupId = GloryCallbackActivityPayload.Instance.Activity.CallbackPackageGroupId;
            // The label shows only when the activity's package group is this group, time remains
            // and UserType is 1. In every other case it is hidden, and an unassigned label is
            // skipped.
            if (actGroupId == m_StorePackage.group.id && GloryCallbackActivityPayload.Instance.Activity.RemainTime > 0 && GloryCallbackActivityPayload.Instance.Activity.UserType == 1)
            {
                //打开活动需要该礼包 展示回归
                if (null != m_gloryCallback )
                {
                    m_gloryCallback.gameObject.SetActive(true);
                        m_gloryCallback.text = Utils.XLAT("event_prestige_return_title");
                }
            }
            else
            {
                if (null != m_gloryCallback )
                    m_gloryCallback.gameObject.SetActive(false);
            }
        }
        else
        {
            if (null != m_gloryCallback )
                m_gloryCallback.gameObject.SetActive(false); 
        }
    }

    private void UpdateDuration()
    {
        if (m_StorePackage == null)
        {
            return;
        }
        int leftTime = (int)m_StorePackage.LeftTime;
        // A time of 0 is still shown, while -1 (before start or after end) pushes a package-data
        // change instead; because Update calls this every frame, the push repeats each frame while
        // the package stays out of its window.
        if (leftTime >= 0)
        {
            m_Duration.text = Utils.FormatTime(leftTime, true, false, true);
        }
        else
        {
            IAPStorePackagePayload.Instance.PushPackageDataChanged();
        }
    }

    private void UpdateTimes()
    {
        if(m_StorePackage == null)
        {
            return;
        }
        // Groups of type 7 check max_quantity against 1 for the "once" text, and other groups
        // check the package config's times. For example, quantity 0 with a limit of 1 shows
        // iap_gold_once, and quantity 1 of 3 shows 2 remaining.
        if(m_StorePackage.group.type == 7)
        {
            if(m_StorePackage.PurchaseCount == 0 && m_StorePackage.max_quantity == 1)
            {
                m_Tip.text = I2.Loc.ScriptLocalization.Get("iap_gold_once");
            }
            else
            {
                m_Tip.text = string.Format(I2.Loc.ScriptLocalization.Get("iap_gold_num_remaining"), m_StorePackage.LeftPurchaseCount);
            }
        }
        else
        {
            if (m_StorePackage.PurchaseCount == 0 && m_StorePackage.package.times == 1)
            {
                m_Tip.text = I2.Loc.ScriptLocalization.Get("iap_gold_once");
            }
            else
            {
                m_Tip.text = string.Format(I2.Loc.ScriptLocalization.Get("iap_gold_num_remaining"), m_StorePackage.LeftPurchaseCount);
            }
        }
    }

    private void Update()
    {
        // Refreshes the countdown and count text each frame; with no package set, both return
        // early.
        UpdateDuration();
        UpdateTimes();
    }
}
