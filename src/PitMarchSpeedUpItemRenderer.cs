/*
 * Shows the pit speed-up cost from PitExplorePayload in the price label. When the host player's
 * currency is below the cost, the price turns red and the buy button is disabled. Pressing buy
 * invokes the argument-less callback given to Initialize.
 */
using System;
using UnityEngine;

public class PitMarchSpeedUpItemRenderer: MonoBehaviour
{
    
    public UILabel m_ItemName;
    public UILabel m_ItemDesc;
    public UILabel m_ItemPrice;
    public UIButton m_BuyButton;
    
    System.Action m_Callback;
    
    public void Initialize(System.Action callback)
    {
        m_Callback = callback;
        UpdateUI();
    }

    public void UpdateUI()
    {
        long cost = PitExplorePayload.Instance.PitSpeedUpCost;
        m_ItemPrice.text = Utils.FormatThousands(cost.ToString());

        if (PlayerData.inst.hostPlayer.Currency >= cost)
        {
            m_ItemPrice.color = Color.white;
            m_BuyButton.isEnabled = true;
        }
        else
        {
            m_ItemPrice.color = Color.red;
            m_BuyButton.isEnabled = false;
        }
    }

    public void OnBuyAndUse()
    {
        if (m_Callback != null)
        {
            m_Callback();
        }
    }
}
