/*
 * Shows a reward tile that either displays a configured reward's icon, count and name, or locks
 * itself empty, and can replay a step particle effect. Awake loads the effect prefab once and
 * attaches it hidden under the tile. Show skips all work when the same config id is already shown,
 * and Hide resets the id to 0 so the next Show redraws.
 */
using UnityEngine;

public class DestinySealStepRewardItem : MonoBehaviour
{
    public GameObject goItem;
    public UITexture texIcon;
    public GameObject goLock;
    public GameObject goStar;
    public UILabel labelCount;
    public UILabel labelName;

    private long configID;

    public string STEP_VFX_PATH = "Prefab/Anniversary/fx_tiaoqi";
    private GameObject goVFX;

    void Awake()
    {
        if (goVFX == null)
        {
            var vfxObj = AssetManager.Instance.HandyLoad(STEP_VFX_PATH, typeof(GameObject)) as GameObject;
            goVFX = GameObject.Instantiate(vfxObj);
            goVFX.transform.parent = gameObject.transform;
            goVFX.transform.localPosition = Vector3.zero;
            goVFX.transform.localScale = Vector3.one;
            goVFX.SetActive(false);
        }
    }

    public void Show(long configID)
    {
        if (this.configID == configID)
        {
            return;
        }
        this.configID = configID;

        var itemInfo = ConfigManager.inst.DB_DestinySealMain.GetInfo(configID);
        var info = ConfigManager.inst.DB_Items.GetItem(itemInfo.ItemID);

        Utils.SetActive(goItem, true);
        Utils.SetActive(texIcon.gameObject, true);
        Utils.SetActive(goLock, false);
        BuilderFactory.Instance.HandyBuild(texIcon, info.ImagePath, null, true, true, string.Empty);
        labelCount.text = "×" + itemInfo.Number.ToString();
        labelName.text = info.LocName;
    }

    public void Hide()
    {
        Utils.SetActive(goItem, false);
        Utils.SetActive(texIcon.gameObject, false);
        Utils.SetActive(goLock, true);
        labelCount.text = string.Empty;
        labelName.text = string.Empty;
        configID = 0;
    }

    /// <summary>
    /// Re-activates the effect and stops its particles before playing, so they restart from the
    /// beginning; nothing here hides it again.
    /// </summary>
    public void ShowStepEffect()
    {
        goVFX.SetActive(true);

        var ps = goVFX.GetComponentInChildren<ParticleSystem>();
        ps.Stop();
        ps.Play();
    }
}
