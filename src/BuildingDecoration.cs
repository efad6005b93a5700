using UnityEngine;

/// <summary>
/// The decoration shown on the stronghold (and on its picture in the decoration screen): the
/// city's decoration, or a previewed one until the preview flag is cleared.
/// </summary>
public class BuildingDecoration : MonoBehaviour
{
    private const string ASSET_PATH = "Prefab/Decoration/";

    private GameObject _decorationObject;
    private string _current = string.Empty;
    private bool _previewing;

    /// <summary>
    /// Shows the city's decoration at the scale, unless a preview is shown.
    /// </summary>
    public void UpdateUI(string decoration, float scale)
    {
        if (_previewing)
        {
            return;
        }
        Show(decoration, scale);
    }

    /// <summary>
    /// Shows a decoration the player looks at; the city's decoration comes back after ClearFlag.
    /// </summary>
    public void PreView(string decoration)
    {
        _previewing = true;
        Show(decoration, 1f);
    }

    public void ClearFlag()
    {
        _previewing = false;
    }

    public string Current
    {
        get { return _current; }
    }

    private void Show(string decoration, float scale)
    {
        decoration = decoration ?? string.Empty;
        if (decoration == _current && (_decorationObject != null || decoration.Length == 0))
        {
            if (_decorationObject != null)
            {
                _decorationObject.transform.localScale = Vector3.one * scale;
            }
            return;
        }
        _current = decoration;
        if (_decorationObject != null)
        {
            _decorationObject.transform.parent = null;
            Destroy(_decorationObject);
            _decorationObject = null;
        }
        if (decoration.Length == 0)
        {
            return;
        }
        Object asset = AssetManager.Instance.HandyLoad(ASSET_PATH + decoration, null);
        if (asset == null)
        {
            return;
        }
        _decorationObject = Instantiate(asset) as GameObject;
        if (_decorationObject == null)
        {
            return;
        }
        _decorationObject.transform.parent = transform;
        _decorationObject.transform.localPosition = Vector3.zero;
        _decorationObject.transform.localScale = Vector3.one * scale;
        NGUITools.SetLayer(_decorationObject, gameObject.layer);
    }
}
