/*
 * Shows or hides a HUD entry for the daily recharge packs and keeps its countdown current. Start
 * draws it once, then a per-second Oscillator tick, subscribed only while enabled, redraws it. The
 * entry is visible only while the payload's switch is on and not every pack is bought.
 */
using UnityEngine;
using UI;

public class IAPDailyRechargeHUD : MonoBehaviour
{
	public GameObject m_RootNode;
	public UILabel m_Timer;

	// Use this for initialization
	void Start ()
    {
        UpdateUI();
	}

    void OnEnable()
    {
        Oscillator.Instance.secondEvent += OnSecondEvent;
    }

    void OnDisable()
    {
        // This guard lets disabling during teardown skip the unsubscribe once Oscillator is no
        // longer available.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondEvent;
        }
    }

    void OnSecondEvent(int serverTimestamp)
    {
        // 86400 is one day in seconds, so this matches the tick where the remaining time reads a
        // full day. At that tick the shared purchase counts are wiped locally before redrawing.
        if (NetServerTime.inst.TodayLeftTimeUTC() == 86400 && IAPDailyRechargePackagePayload.Instance.PurchasedPackageState != null)
        {
            IAPDailyRechargePackagePayload.Instance.PurchasedPackageState.BoughtPackagesDic.Clear();
        }
        UpdateUI();
    }

    void UpdateUI()
    {
        if (IsDailyPackageAvailable())
        {
            m_RootNode.SetActive(true);
            m_Timer.text = Utils.FormatTime(NetServerTime.inst.TodayLeftTimeUTC(), true, false, true);
        }
        else
        {
            m_RootNode.SetActive(false);
        }
    }

    bool IsDailyPackageAvailable()
    {        
        if (IAPDailyRechargePackagePayload.Instance.IsSwitchOff || IAPDailyRechargePackagePayload.Instance.AreAllPackagesPurchased())
        {
            return false;
        }
        return true;
    }

	public void OnIAPDailyRechargeBtnPressed()
    {
        OperationTrace.TraceClick(ClickArea.IAPDailyRecharge, null);
        UIManager.inst.OpenPopup("IAP/IAPDailyRechargePopup", null);
    }
}
