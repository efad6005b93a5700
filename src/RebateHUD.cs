/*
 * Drives the rebate entry button, refreshed each oscillator second. It shows the root and its
 * effect while the payload reports the event window as open, and hides both otherwise. It also
 * shows a badge with the count of claimable steps and writes the time left until the end. Pressing
 * the button logs the click and opens the rebate dialog.
 */
using UnityEngine;
using UI;

public class RebateHUD : MonoBehaviour
{
    private const string vfxPath = "Prefab/VFX/";
    private const string vfxUsedName = "fx_store_fanli";

    public GameObject rootNode;
    public GameObject tipInfoNode;
    public UILabel tipInfoCount;
    public UILabel timeText;

    /// <summary>
    /// Set in Start so that OnEnable, which runs before Start on first activation, refreshes the UI
    /// only on later re-enables.
    /// </summary>
    private bool start;
    private GameObject vfxObj;
    private string vfxName = string.Empty;

	private void Start()
	{
        start = true;

        UpdateUI();
	}

    void OnEnable()
    {
        if (start)
        {
            UpdateUI();
        }

        // Removed before it is added, so re-enabling never subscribes twice.
        Oscillator.Instance.secondEvent -= OnSecondEvent;
        Oscillator.Instance.secondEvent += OnSecondEvent;
    }

    void OnDisable()
    {
        if (GameEngine.IsAvailable && GameEngine.IsReady() && !GameEngine.IsShuttingDown)
        {
            if (Oscillator.IsAvailable)
            {
                Oscillator.Instance.secondEvent -= OnSecondEvent;
            }
        }
    }

    void OnSecondEvent(int time)
    {
        UpdateUI();
    }

    void UpdateUI()
    {
        if (RebateByRechargePayload.Instance.CanShowRebateHUD)
        {
            NGUITools.SetActive(rootNode, true);
            SetVFX();
        }
        else
        {
            if (rootNode.activeInHierarchy)
            {
                NGUITools.SetActive(rootNode, false);
            }
            DeleteVFX();
        }

        if (RebateByRechargePayload.Instance.CanCollectTotalCount > 0)
        {
            NGUITools.SetActive(tipInfoNode, true);
            tipInfoCount.text = RebateByRechargePayload.Instance.CanCollectTotalCount.ToString();
        }
        else
        {
            NGUITools.SetActive(tipInfoNode, false);
            tipInfoCount.text = string.Empty;
        }

        timeText.text = Utils.FormatTime(RebateByRechargePayload.Instance.EndTime - NetServerTime.inst.ServerTimestamp, true, false, true);
    }

    public void OnRebateBtnPressed()
    {
        OperationTrace.TraceClick(ClickArea.Rebate);
        UIManager.inst.OpenDlg("Rebate/RebateByRechargeDlg", null);
    }

    void SetVFX()
    {
        // Loads only when no effect is current, so per-second calls reuse the existing instance.
        // DeleteVFX resets the name, so the next SetVFX loads again. If the load returns null, the
        // name stays set and no new load is attempted until DeleteVFX runs.
        if (vfxName != vfxUsedName)
        {
            DeleteVFX();
            vfxName = vfxUsedName;
            vfxObj = AssetManager.Instance.HandyLoad(vfxPath + vfxName, typeof(GameObject)) as GameObject;

            if(vfxObj!=null)
            {
                vfxObj = GameObject.Instantiate(vfxObj);
                vfxObj.transform.parent = rootNode.transform;
                vfxObj.transform.localPosition = Vector3.zero;
                vfxObj.transform.localScale = Vector3.one;
            }
        }
    }

    void DeleteVFX()
    {
        vfxName = string.Empty;

        if (vfxObj != null)
        {
            GameObject.Destroy(vfxObj);
            vfxObj = null;
        }
    }
}
