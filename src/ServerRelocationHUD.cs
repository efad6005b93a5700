/*
 * Shows a HUD entry with a countdown and an effect while ServerRelocationManager reports that a
 * return is possible, and hides both otherwise. It refreshes once per second through Oscillator
 * while enabled. Clicking it opens the return popup.
 */
using UnityEngine;

public class ServerRelocationHUD : MonoBehaviour
{
    /// <summary>
    /// Prefix joined with the effect name to form the asset path to load.
    /// </summary>
    const string vfxPath = "Prefab/VFX/";

    public GameObject rootNode;
    public UILabel labelRemainTime;
    private GameObject vfxObj = null;
    /// <summary>
    /// Name of the effect currently shown. It is empty when none is shown, which makes the next
    /// SetVFX call load again.
    /// </summary>
    private string vfxName = string.Empty;


    void OnEnable()
    {
        Oscillator.Instance.secondEvent += OnSecond;
    }

    void OnDisable()
    {
        // The handler is removed only when the Oscillator reports it is available.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
    }

    private void OnSecond(int second)
    {
        UpdateUI();
    }

    private void UpdateUI()
    {
        if(ServerRelocationManager.Instance.ShowRepent())
        {
            NGUITools.SetActive(this.rootNode, true);
            SetVFX("fx_icon_server_repent");
            // The repent value is an end timestamp. An end of 5000 with the server clock at 4400
            // shows 600 seconds.
            long remainTime = ServerRelocationManager.Instance.GetRepentTime() - NetServerTime.inst.ServerTimestamp;
            labelRemainTime.text = Utils.FormatTime(remainTime, true, false, true);
        }
        else
        {
            // The root is deactivated only when it is still active, and the effect is destroyed in
            // either case.
            if(rootNode.activeInHierarchy)
                NGUITools.SetActive(this.rootNode, false);
            DeleteVFX();
        }
    }

    public void OnClicked()
    {
        if (ServerRelocationManager.Instance.ShowRepent())
        {
            UI.UIManager.inst.OpenPopup("Activity/Relocation/ServerRelocationRepentPopup", null);
        }    
    }

    private void SetVFX(string vfxUsedName)
    {     
        // This runs every second but loads and instantiates only when the requested name differs
        // from the current one, so a single effect instance persists.
        if (vfxName != vfxUsedName)
        {
            DeleteVFX();

            vfxName = vfxUsedName;
            vfxObj = AssetManager.Instance.HandyLoad(vfxPath + vfxName,typeof(GameObject)) as GameObject;
            // A failed load leaves no effect, but the name is still recorded, so the load is not
            // retried each second.
            if (vfxObj != null)
            {
                vfxObj = GameObject.Instantiate(vfxObj);
                vfxObj.transform.parent = rootNode.transform;
                vfxObj.transform.localPosition = Vector3.zero;
                vfxObj.transform.localScale = Vector3.one;
            }
        }
    }

    private void DeleteVFX()
    {
        vfxName = string.Empty;
        if (vfxObj != null)
        {
            UnityEngine.Object.Destroy(vfxObj);
            this.vfxObj = null;
        }
    }
}
