/*
 * HUD element for one resource: a value label, an icon pulse with an optional sprite-animation
 * effect, and floating amount popups. PlayAnimation shows the effect object and restarts its
 * animation. Update hides the effect once the animation stops, and OnDisable hides it too.
 * PlayIncreaseAnimaition spawns a ResourceCollection prefab under a given parent and removes it
 * after 1.2 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HUDResource : MonoBehaviour
{
    public UILabel mResourceValue;
    public UISprite mResouceIcon;
    public GameObject effectParent;

    public UISpriteAnimation animation;

    bool playAnimation;

    private List<long> currentEffects = new List<long>();

    public const string ASSET_PATH = "Prefab/City/Resourcecollection";

    void Start()
    {
        if (effectParent != null)
        {
            NGUITools.SetActive(effectParent.gameObject, false);
        }
    }

    public void SetLevels(long value,long maxValue)
    {
        mResourceValue.text = Utils.FormatShortThousandsLong(value);
    }

    public void PlayIncreaseAnimaition(Transform parent, Vector3 position, long resource, bool isBlessing = false)
    {
        StartCoroutine(PlayResource(parent, position, resource, isBlessing));
    }

    IEnumerator PlayResource(Transform parent, Vector3 position, long resource, bool isBlessing = false)
    {
        // The prefab is loaded, instantiated, and then unloaded; the copy takes the layer of its
        // new parent.
        GameObject go = AssetManager.Instance.Load(ASSET_PATH, null) as GameObject;
        go = GameObject.Instantiate(go);
        AssetManager.Instance.UnLoadAsset(ASSET_PATH, null, null);
        NGUITools.SetLayer(go, parent.gameObject.layer);
        go.transform.parent = parent;
        go.transform.localPosition = position;

        if (isBlessing)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("0", resource.ToString());
            // Blessing gains use a localized template with the amount as parameter "0"; other
            // gains show "+" followed by the amount.
            string content = I2.Loc.ScriptLocalization.GetWithPara("sanctum_blessing_value_add_status", param, true);
            go.GetComponent<ResourceCollection>().content.text = content;
        }
        else
        {
            go.GetComponent<ResourceCollection>().content.text = "+" + resource.ToString();
        }

        // Each popup lives 1.2 seconds of scaled time and is then destroyed.
        yield return new WaitForSeconds(1.2f);
        GameObject.Destroy(go);
    }

    public void PlayAnimation()
    {
        if (currentEffects == null)
        {
            currentEffects = new List<long>();
        }
        if (effectParent != null)
        {
            NGUITools.SetActive(effectParent.gameObject, true);
            animation.ResetToBeginning();
            animation.Play();
            // Update watches this flag to hide the effect when the animation ends.
            playAnimation = true;
        }

        Vector3 scale = new Vector3(2f, 2f, 0);
        // iTween animates the icon from 2x scale back to its current scale over 1.5 seconds.
        iTween.ScaleFrom(mResouceIcon.gameObject, iTween.Hash("scale", scale, "time", 1.5f));
    }

    void Update()
    {
        if (playAnimation)
        {
            // Polled every frame, since nothing else reports when the animation finishes.
            if (!animation.isPlaying)
            {
                Clear();
                playAnimation = false;
            }
        }
    }

    void OnDisable()
    {
        Clear();
    }

    void Clear()
    {
        if (effectParent != null)
        {
            NGUITools.SetActive(effectParent.gameObject, false);
        }
    }

    public void OnCompleteHandler(object param)
    {
        long vfx_index = 0;
        // DatabaseTools.UpdateData fills vfx_index from the param's string form; that id is then
        // deleted from VfxManager and removed from currentEffects.
        DB.DatabaseTools.UpdateData(param.ToString(), ref vfx_index);
        VfxManager.Instance.Delete(vfx_index);
        currentEffects.Remove(vfx_index);
    }
}
