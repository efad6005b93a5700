/*
 * Shows or hides a HUD entry for the callback special package and refreshes it once per second.
 * While enabled, it listens to the Oscillator second tick, and each tick re-runs UpdateUI.
 * UpdateUI shows the node, loads the effect and writes a countdown only when the callback
 * activity's user type is 1, the package group is inside its time window, and a package in that
 * group still has purchases left. IsExpired caches the window's start and end times, which the
 * countdown then reads. Clicking the entry opens the in-app store on that package group.
 */
using UnityEngine;
using UI;

public class CallbackSpecailHUD : MonoBehaviour
{
    private const string VFX_PATH = "Prefab/IAP/";
    private const string VFX_NAME = "iap_callback_preference";

    public GameObject rootNode;
    public UILabel remainTime;
    

    /// <summary>
    /// Filled by IsExpired from the matching package. UpdateUI reads endTime only after
    /// ShouldShowEntrance has refreshed it in the same pass.
    /// </summary>
    private long startTime;
    private long endTime;

    /// <summary>
    /// Name of the loaded effect; empty means none is loaded. It lets SetVFX skip reloading on
    /// every tick.
    /// </summary>
    private string m_VfxName = string.Empty;
    private GameObject m_VFX;

    void Start()
    {
        UpdateUI();
    }

    private void OnEnable()
    {
        Oscillator.Instance.secondEvent += OnSecondEvent;        
    }

    private void OnDisable()
    {
        // Unsubscribes only when the oscillator reports itself available, so disabling does not
        // touch Instance otherwise.
        if(Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= OnSecondEvent;
    }

    void OnSecondEvent(int serverTimestamp)
    {
        UpdateUI();   
    }

    private void UpdateUI()
    {
        if (ShouldShowEntrance())
        {
            rootNode.gameObject.SetActive(true);
            SetVFX(VFX_NAME);
            // Remaining time until the window ends. E.g. an end of 10000 with a server time of
            // 9400 gives 600 to format.
            long remainTimeLimit = endTime - NetServerTime.inst.ServerTimestamp;
            remainTime.text = Utils.FormatTime(remainTimeLimit, true, false, true);
        }
        else
        {
            rootNode.gameObject.SetActive(false);
            DeleteVFX();
        }
    }

    private bool ShouldShowEntrance()
    {
        bool ret = false;
        // The && chain short-circuits, so IsExpired and HasSpecialPackageLeft, which read
        // Activity, run only when Activity is non-null and the user type is 1.
        ret = GloryCallbackActivityPayload.Instance.Activity != null && GloryCallbackActivityPayload.Instance.Activity.UserType == 1 && !IsExpired() && HasSpecialPackageLeft();
        return ret;
    }

    public void OnCallbackSpecialBtnClicked()
    {
        OperationTrace.TraceClick(ClickArea.Roulette);
        if (GloryCallbackActivityPayload.Instance.CanOpen(true))
        {
            var groupId = GloryCallbackActivityPayload.Instance.Activity.CallbackPackageGroupId;
            var group = ConfigManager.inst.DB_IAPPackageGroup.Get(groupId);
            // Falls back to the group id "0" when the group is not in the config table.
            string strGroupInternalId = "0";
            if (group != null)
            {
                strGroupInternalId = group.internalId.ToString();
            }
            Utils.ShowIAPStore(new IAPStoreDialog.Parameter { groupId = strGroupInternalId });
        }
    }

    bool HasSpecialPackageLeft()
    {
        bool ret = false;
        var packageList = IAPStorePackagePayload.Instance.GetAvailablePackages();
        for (int i=0; i < packageList.Count; ++i)
        {
            // Scans the whole list. Any package in the group with purchases left makes the entry
            // visible.
            if(packageList[i].group_id == GloryCallbackActivityPayload.Instance.Activity.CallbackPackageGroupId && packageList[i].LeftPurchaseCount > 0)
            {
                ret = true;
            }
        }
        return ret;
    }

    bool IsExpired()
    {
        bool ret = false;
        IAPPackageGroupInfo package_group = null;
        IAPStorePackage package_info = null;
        var availablePackages = IAPStorePackagePayload.Instance.GetAvailablePackages();
        // The first package found in the group sets the window, and a group with no package counts
        // as expired. Both ends of the window are inclusive.
        for (int i = 0; i < availablePackages.Count; ++i)
        {
            if(availablePackages[i].group_id ==  GloryCallbackActivityPayload.Instance.Activity.CallbackPackageGroupId)
            {
                package_group = availablePackages[i].group;
                package_info = availablePackages[i];
                break;
            }
        }

        if (package_info != null)
        {
            startTime = package_info.startTime;
            endTime = package_info.endTime;
            if (NetServerTime.inst.ServerTimestamp >= startTime && NetServerTime.inst.ServerTimestamp <= endTime)
            {
                ret = false;
            }
            else
            {
                ret = true;
            }
        }
        else
        {
            ret = true;
        }
        return ret;
    }

    void SetVFX(string vfxName)
    {
        if (m_VfxName != vfxName)
        {
            DeleteVFX();
            m_VfxName = vfxName;
            // Loads the prefab as a template, then replaces m_VFX with a fresh instance parented
            // at the node's origin at unit scale. If the load fails, m_VFX stays empty while
            // m_VfxName is set, so no reload is tried until DeleteVFX clears the name.
            m_VFX = (AssetManager.Instance.HandyLoad(VFX_PATH + vfxName, typeof(GameObject)) as GameObject);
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
        m_VfxName = string.Empty;
        if (m_VFX != null)
        {
            GameObject.Destroy(m_VFX);
            m_VFX = null;
        }
    }
}
