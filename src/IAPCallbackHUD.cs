/*
 * HUD entrance for the recharge rebate. While enabled it subscribes to Oscillator's per-second
 * event and reruns UpdateUI, which shows the root node, the effect, the remaining time and a count
 * badge when ShouldShowEntrance holds; otherwise it hides the node and destroys the effect.
 * Clicking opens the rebate dialog if the payload's CanOpen check passes.
 */
using UnityEngine;

public class IAPCallbackHUD : MonoBehaviour
{
    private const string VFX_PATH = "Prefab/IAP/";
    private const string VFX_NAME = "iap_callback_rebate";
    public GameObject rootNode;

    public GameObject tipInfoNode;

    public UILabel tipInfoCount;

    public UILabel remainTime;

    private GameObject m_VFX;
    private string m_VfxName = string.Empty;

    /// <summary>
    /// Start fills the view once so it is correct before the first per-second tick.
    /// </summary>
    void Start()
    {
        UpdateUI();
    }
    void OnEnable()
    {
        Oscillator.Instance.secondEvent += OnSecondEvent;
    }

    void OnDisable()
    {
        // Unsubscribes only while Oscillator reports itself available.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondEvent;
        }
    }
    void OnSecondEvent(int serverTimestamp)
    {
        UpdateUI();

    }

    void UpdateUI()
    {
        // Runs every second, so the show branch must be cheap to repeat; SetVFX does nothing when
        // the same effect is already loaded.
        if (ShouldShowEntrance())
        {
            rootNode.SetActive(true);
            SetVFX(VFX_NAME);

            if (GloryCallbackActivityPayload.Instance.Activity != null)
            {
                // Remaining time is CloseTime minus the server timestamp; for example 5000 - 4000
                // gives 1000.
                var remain = GloryCallbackActivityPayload.Instance.RechargeCallbackData.CloseTime - NetServerTime.inst.ServerTimestamp;
                remainTime.text =  Utils.FormatTime(remain, true, false, true);

            }
            // The badge and its number appear only for a positive collectable count; otherwise the
            // label is emptied and hidden.
            if (GloryCallbackActivityPayload.Instance.RechargeCallbackData.CanCollectTotalCount > 0)
            {
                NGUITools.SetActive(tipInfoNode, true);
                tipInfoCount.text = GloryCallbackActivityPayload.Instance.RechargeCallbackData.CanCollectTotalCount.ToString();
            }
            else
            {

                NGUITools.SetActive(tipInfoNode, false);
                tipInfoCount.text = string.Empty;
            }




        }
        else
        {
            rootNode.SetActive(false);
            DeleteVFX();


        }
    }
    bool ShouldShowEntrance()
    {
        var show = false;

        // All three must hold: an activity exists, its UserType equals 1, and the recharge data
        // reports IsStart.
        show = GloryCallbackActivityPayload.Instance.Activity != null &&
            GloryCallbackActivityPayload.Instance.Activity.UserType == 1&&
            GloryCallbackActivityPayload.Instance.RechargeCallbackData.IsStart();

        return show;
    }

    public void OnIAPCallbackBtnClicked()
    {
        OperationTrace.TraceClick(ClickArea.RebateByRecharge);
        if (GloryCallbackActivityPayload.Instance.CanOpen(true))
        {
            UI.UIManager.inst.OpenDlg("Rebate/CallbackRebateByRechargeDlg", null, true, true, true);
        }

    }

    #region 设置VFX
    private void SetVFX(string vfxName)
    {
        // Comparing names keeps the per-second calls from reloading; DeleteVFX clears the name so
        // the next show loads the effect again.
        if(m_VfxName != vfxName)
        {
            DeleteVFX();
            
            m_VfxName = vfxName;

            m_VFX = AssetManager.Instance.HandyLoad(VFX_PATH + vfxName, typeof(GameObject)) as GameObject;
            if(m_VFX)
            {
                // The loaded asset is a prefab; a copy is made, parented to rootNode and given a
                // zero position and unit scale.
                m_VFX = Object.Instantiate(m_VFX);
                m_VFX.transform.parent = rootNode.transform;
                m_VFX.transform.localPosition = Vector3.zero;
                m_VFX.transform.localScale = Vector3.one;
            }
        }
    }

    private void DeleteVFX()
    {
        m_VfxName = string.Empty;
        if (m_VFX != null)
        {
            Destroy(m_VFX);
            m_VFX = null;
        }
    }

    #endregion


}
