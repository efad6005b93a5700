/*
 * On Awake, loads two prefabs from paths set in the inspector and places one instance of each: the
 * mage light under transMageLightRoot, reset to zero local position and unit scale, and the star
 * sky under transBack, with only its local position reset. If a path loads nothing, that part is
 * skipped.
 */
using UnityEngine;

//======================================================================
// class
public class DestinySealVFX : MonoBehaviour
{
    public Transform transFront;
    public Transform transBack;

    public string MAGE_LIGHT_PATH;
    public Transform transMageLightRoot;
    public string STAR_SKY_PATH;

    //======================================================================
    // method
    void Awake()
    {
        GameObject prefab = null;
        GameObject go = null;

        prefab = AssetManager.Instance.HandyLoad(MAGE_LIGHT_PATH, typeof(GameObject)) as GameObject;
        if (prefab != null)
        {
            go = GameObject.Instantiate(prefab);
            // Assigning parent keeps the world transform, so the local position and scale are
            // reset afterward.
            go.transform.parent = transMageLightRoot;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
        }

        prefab = AssetManager.Instance.HandyLoad(STAR_SKY_PATH, typeof(GameObject)) as GameObject;
        if (prefab != null)
        {
            go = GameObject.Instantiate(prefab);
            go.transform.parent = transBack;
            // Only the position is reset here, so the star sky keeps the local scale it gets from
            // being reparented.
            go.transform.localPosition = Vector3.zero;
        }
    }
}
