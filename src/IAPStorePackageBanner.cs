/*
 * Shows one package as a selectable card and reports it to a callback when its toggle turns on.
 * SetData stores the package and callback and fills the labels. OnToggleChanged starts a pulsing
 * highlight tween on selection and removes it on deselection.
 */
using UnityEngine;

public class IAPStorePackageBanner : MonoBehaviour
{
    // ref
    public UITexture                        m_Post;             // col img
    public UISprite                         m_PostBG;           // bg color
    public UILabel                          m_Discount;         // discount %
    public UILabel                          m_Price;            // $
    public UILabel                          m_ItemName;         // name
    public UIToggle                         m_Toggle;           // toggle
    public UISprite                         m_Highlight;        // highlight

    // reg
    private IAPStorePackage                 m_StorePackage;
    private System.Action<IAPStorePackage>  m_Callback;

    // tween
    private TweenAlpha                      m_Tween             = null;

    public void SetData(IAPStorePackage package, System.Action<IAPStorePackage> callback)
    {
        m_StorePackage = package;
        m_Callback = callback;
        UpdateUI();
    }

    public void OnToggleChanged()
    {
        // The callback fires only on the change to selected; deselecting only stops the highlight.
        if(m_Toggle.value)
        {
            StartHighlight();

            if(m_Callback != null)
            {
                m_Callback(m_StorePackage);
            }
        }
        else
        {
            StopHighlight();
        }
    }

    void StartHighlight()
    {
        // Removes any running tween first, so only one highlight tween exists.
        StopHighlight();

        m_Tween = UITweener.Begin<TweenAlpha>(m_Highlight.gameObject, 0.5f);
        // PingPong makes the alpha run from 0.01 to 1 and back repeatedly, each leg taking 0.5 s.
        m_Tween.style = UITweener.Style.PingPong;
        m_Tween.from = 0.01f;
        m_Tween.to = 1f;
    }

    void StopHighlight()
    {
        if (m_Tween)
        {
            m_Tween.enabled = false;
            // The component is destroyed, not just disabled, so the next Begin starts a fresh
            // tween; alpha 0 then hides the highlight.
            GameObject.Destroy(m_Tween);
            m_Tween = null;
        }

        m_Highlight.alpha = 0;
    }

    public void Select()
    {
        m_Toggle.Set(true);
    }

    public IAPStorePackage Package
    {
        get{ return m_StorePackage; }
    }

    void UpdateUI()
    {
        IAPPackageInfo packageInfo = m_StorePackage.package;
        BuilderFactory.Instance.HandyBuild(m_Post, m_StorePackage.group.GraphPath, null);

        Color color = Color.white;
        // The background color comes from the group's thumbnailBGColor HTML string.
        ColorUtility.TryParseHtmlString(m_StorePackage.group.thumbnailBGColor, out color);
        m_PostBG.color = color;

        // text
        m_Discount.text = packageInfo.discount.ToString() + "%";
        m_Price.text = PaymentManager.Instance.GetFormattedPrice(m_StorePackage.package.productId, m_StorePackage.package.pay_id);
        m_ItemName.text = I2.Loc.ScriptLocalization.Get(m_StorePackage.group.name);
    }
}
