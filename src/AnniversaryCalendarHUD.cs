/*
 * Shows the calendar entrance on the HUD while the anniversary calendar exists. UpdateUI runs once
 * on Start and then on every Oscillator second while the component is enabled; it shows rootNode,
 * loads the countdown effect, and writes the remaining time, or hides the node and destroys the
 * effect once the calendar is gone. The button handler re-checks that the calendar exists before
 * opening ActivityCalendarDlg.
 */
using UnityEngine;
using UI;

public class AnniversaryCalendarHUD : MonoBehaviour
{
    private const string VFX_PATH = "Prefab/Anniversary/";
    private const string VFX_NAME = "icon_second_countdown";

    public GameObject rootNode;
    public UILabel remainTime;

    /// <summary>
    /// The spawned effect instance and the name it was loaded from; the name lets SetVFX skip
    /// reloading on every tick.
    /// </summary>
    private GameObject m_VFX;
    private string m_VfxName = string.Empty;

    private void Start()
    {
        UpdateUI();        
    }

    private void OnEnable()
    {
        // Subscribed in OnEnable and removed in OnDisable, so a disabled HUD gets no updates.
        Oscillator.Instance.secondEvent += OnSecondEvent;
    }
    private void OnDisable()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondEvent;
        }
    }

    private void OnSecondEvent(int serverTimestamp)
    {
        UpdateUI();
    }

    private void UpdateUI()
    {
        if (ShouldShowEntrance())
        {
            rootNode.gameObject.SetActive(true);
            SetVFX(VFX_NAME);
            // Remaining calendar time from AnniversaryEntrancePayload, refreshed every second.
            remainTime.text = Utils.FormatTime(AnniversaryEntrancePayload.Instance.CalendarRemainingTime, true, false, true);
        }
        else
        {
            rootNode.gameObject.SetActive(false);
            DeleteVFX();
        }
    }

    private bool ShouldShowEntrance()
    {
        bool showEntrance = true;
        showEntrance = AnniversaryEntrancePayload.Instance.IsAnniversaryCalendarExisting();        
        return showEntrance;
    }
    
    public void OnViewCalendarBtnClicked()
    {
        OperationTrace.TraceClick(ClickArea.TwoYears);
        if (AnniversaryEntrancePayload.Instance.IsAnniversaryCalendarExisting())
        {
            UIManager.inst.OpenDlg("Anniversary/ActivityCalendarDlg",
                null, true, true, true);
        }
    }

    /// <summary>
    /// Loads and spawns the effect only when the requested name differs from the current one; the
    /// name is stored even when the load fails, so a failed load is not retried each second.
    /// </summary>
    private void SetVFX(string vfxName)
    {
        if (m_VfxName != vfxName)
        {
            DeleteVFX();
            
            m_VfxName = vfxName;
            m_VFX = AssetManager.Instance.HandyLoad(VFX_PATH + vfxName, typeof(UnityEngine.GameObject)) as GameObject;
            if (m_VFX)
            {
                m_VFX = GameObject.Instantiate(m_VFX);
                m_VFX.transform.parent = this.rootNode.transform;
                m_VFX.transform.localPosition = Vector3.zero;
                m_VFX.transform.localScale = Vector3.one;
            }
        }
    }

    private void DeleteVFX()
    {
        // Resetting the name makes the next SetVFX call load the effect again.
        m_VfxName = string.Empty;
        if (m_VFX != null)
        {
            GameObject.Destroy(m_VFX);
            m_VFX = null;
        }
    }
}
