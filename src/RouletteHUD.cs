/*
 * Drives the roulette entrance on the HUD. Every second it decides whether the entrance should
 * show. If so, it draws the time left and keeps one theme effect under the root node; otherwise it
 * hides the root and destroys the effect.
 */
using UnityEngine;
using UI;

public class RouletteHUD : MonoBehaviour
{
    const string VFX_PATH = "Prefab/Roulette/";
    const string VFX_NAME = "roulette_theme";

    public GameObject rootNode;
    public UILabel remainTime;

    private GameObject m_VFX = null;
    private string m_VfxName = string.Empty;

    private void Start()
    {
        UpdateUI();
    }

    private void OnEnable()
    {
        Oscillator.Instance.secondEvent += OnSecondEvent;
    }

    private void OnDisable()
    {
        // The handler is removed only when Oscillator.IsAvailable is true.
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

            remainTime.text = Utils.FormatTime(RoulettePayload.Instance.EndTime - NetServerTime.inst.ServerTimestamp, true, false, true);
        }
        else
        {
            rootNode.gameObject.SetActive(false);

            DeleteVFX();
        }    
    }

    /// <summary>
    /// True only outside the tutorial while the roulette is open and neither closed nor paused, and
    /// its end time hasn't passed; at exactly the end time it still shows.
    /// </summary>
    bool ShouldShowEntrance()
    {
        bool result = false;
        if (!TutorialManager.Instance.IsRunning)
            result = RoulettePayload.Instance.IsOpen && (RoulettePayload.Instance.EndTime - NetServerTime.inst.ServerTimestamp) >= 0 && !RoulettePayload.Instance.IsRouletteClose && !RoulettePayload.Instance.IsRoulettePaused;

        return result;
    }

    public void OnRouletteButtonClicked()
    {
        UIManager.inst.OpenDlg("Roulette/TurnableDlg",
            null, true, true, true);

        OperationTrace.TraceClick(ClickArea.Roulette);
    }

    /// <summary>
    /// Reloads only when the name changes, so the per-second call keeps the existing instance. If
    /// loading fails, the name is still stored, so no retry happens until DeleteVFX clears it.
    /// </summary>
    private void SetVFX(string vfxName)
    {
        if (m_VfxName != vfxName)
        {
            DeleteVFX();

            m_VfxName = vfxName;

            m_VFX = AssetManager.Instance.HandyLoad(VFX_PATH + vfxName, typeof(GameObject)) as GameObject;
            if (m_VFX)
            {
                m_VFX = GameObject.Instantiate(m_VFX);
                m_VFX.transform.parent = rootNode.transform;
                m_VFX.transform.localPosition = Vector3.zero;
                m_VFX.transform.localScale = Vector3.one;
            }
        }
    }

    private void DeleteVFX()
    {
        // Clearing the name makes the next SetVFX load the effect again.
        m_VfxName = string.Empty;

        if (m_VFX != null)
        {
            GameObject.Destroy(m_VFX);
            m_VFX = null;
        }
    }

}
