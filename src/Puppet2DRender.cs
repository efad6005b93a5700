using UnityEngine;

/// <summary>
/// Shows a troop: its animated puppet when one exists for it, else its picture; a locked troop is
/// shown grey. Release removes what was built.
/// </summary>
public class Puppet2DRender : MonoBehaviour
{
    /// <summary>
    /// Parent of the puppet.
    /// </summary>
    public Transform root;

    /// <summary>
    /// Shows the picture when the puppet cannot be loaded.
    /// </summary>
    public UITexture image;

    private GameObject _puppet;
    private string _animPath;

    public void Build(string imagePath, string animPath, bool grey)
    {
        Release();
        _animPath = animPath;
        Object asset = string.IsNullOrEmpty(animPath) ? null : AssetManager.Instance.Load(animPath, null);
        if (asset != null)
        {
            _puppet = Instantiate(asset) as GameObject;
        }
        if (_puppet != null)
        {
            Transform parent = root != null ? root : transform;
            _puppet.transform.parent = parent;
            _puppet.transform.localPosition = Vector3.zero;
            _puppet.transform.localScale = Vector3.one;
            NGUITools.SetLayer(_puppet, gameObject.layer);
            if (image != null)
            {
                image.gameObject.SetActive(false);
            }
            SetGrey(_puppet, grey);
            return;
        }
        if (image != null)
        {
            image.gameObject.SetActive(true);
            BuilderFactory.Instance.HandyBuild(image, imagePath, null, true, false, string.Empty);
            SetGrey(image.gameObject, grey);
        }
    }

    private static void SetGrey(GameObject go, bool grey)
    {
        if (grey)
        {
            GreyUtility.Grey(go);
        }
        else
        {
            GreyUtility.Normal(go);
        }
    }

    public void Release()
    {
        if (_puppet != null)
        {
            _puppet.transform.parent = null;
            Destroy(_puppet);
            _puppet = null;
        }
        if (!string.IsNullOrEmpty(_animPath))
        {
            AssetManager.Instance.UnLoadAsset(_animPath, null, null);
            _animPath = null;
        }
        if (image != null)
        {
            BuilderFactory.Instance.Release(image);
        }
    }
}
