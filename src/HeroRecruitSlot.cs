using UnityEngine;

/// <summary>
/// Base of a hero temple recruit slot: its buy and free buttons, the tip line and the colour of an
/// affordable price; UpdateUI shows it for a way of summoning.
/// </summary>
public class HeroRecruitSlot : MonoBehaviour
{
    public UIButton m_BuyButton;
    public UIButton m_FreeButton;
    public UILabel m_TipLabel;
    public Color m_CurrencyColor = Color.white;

    protected HeroRecruitData m_HeroRecruitData;

    public virtual void UpdateUI(HeroRecruitData data)
    {
        m_HeroRecruitData = data;
        if (m_TipLabel != null && data != null)
            m_TipLabel.text = HeroRecruitUtils.GetRecruitText(data.GetSummonType());
    }
}
