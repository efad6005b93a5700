/*
 * Shows the HUD entry for the recommended IAP package. While enabled, it refreshes every second
 * from the Oscillator: it updates the countdown and swaps the package's effect prefab. It hides
 * itself when the store is disabled or no package is recommended.
 */
using UnityEngine;

public class IAPHUD : MonoBehaviour
{
    const string VFX_PATH = "Prefab/IAP/";

    public GameObject m_RootNode;
    public UILabel m_Timer;

    /// <summary>
    /// Set in Start. Unity calls OnEnable before Start, so the first refresh happens in Start and
    /// later re-enables refresh in OnEnable.
    /// </summary>
    bool m_Start;
    string m_VfxName = string.Empty;

    GameObject m_VFX;

    IAPStorePackage _package;

    void Start()
    {
        m_Start = true;
        UpdateUI();
    }

    void OnEnable()
    {
        if (m_Start)
        {
            UpdateUI();
        }
        Oscillator.Instance.secondEvent += OnSecondEvent;
    }

    void OnDisable()
    {
        // Unsubscribes only while the Oscillator still exists.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondEvent;
        }
    }

    public void OnIAPStoreClicked()
    {
        if (_package != null)
        {
            // Records the click under the recommended package's id before opening the popup.
            OperationTrace.TraceClick(ClickArea.IAPRecommendPackagePrefix + _package.id);
        }
        Utils.ShowRecommendIAPPackagePopupByPolicy();
    }

    void OnSecondEvent(int serverTimestamp)
    {
        UpdateUI();
    }

    void UpdateUI()
    {
        if (!Utils.IsIAPStoreEnabled)
        {
            Utils.SetActive(m_RootNode, false);
            return;
        }

        _package = Utils.GetRecommendedIAPStorePackageByPolicty();
        if (_package != null)
        {
            Utils.SetActive(m_RootNode, true);
            m_Timer.text = Utils.FormatTime((int)_package.LeftTime, true, false, true);
            SetVFX(_package.group.icon);
        }
        else
        {
            DeleteVFX();
            Utils.SetActive(m_RootNode, false);
        }
    }

    void SetVFX(string vfxName)
    {
        // The effect is reloaded only when the icon name changes, so per-second refreshes reuse
        // the same instance.
        if (m_VfxName != vfxName)
        {
            DeleteVFX();
            m_VfxName = vfxName;
            m_VFX = AssetManager.Instance.HandyLoad(VFX_PATH + vfxName, typeof(GameObject)) as GameObject;

            // If the asset is missing, the name is still recorded, so no reload is tried until the
            // name changes.
            if (m_VFX)
            {
                m_VFX = GameObject.Instantiate(m_VFX);
                m_VFX.transform.parent = m_RootNode.transform;
                m_VFX.transform.localPosition = Vector3.zero;
                m_VFX.transform.localScale = Vector3.one;
            }
        }
    }

    void DeleteVFX()
    {
        // The name is cleared so the same effect loads again the next time a package appears.
        m_VfxName = string.Empty;
        if (m_VFX != null)
        {
            GameObject.Destroy(m_VFX);
            m_VFX = null;
        }
    }
}
