/*
 * Loads a city decoration prefab chosen by decoration name and city level, and parents it under
 * this object. A new name starts an asynchronous spawn. OnAssetLoaded places the result, caches
 * its renderers and applies the stored sorting layer, which SetSortingLayerID may set before or
 * after loading. OnFinalize runs for empty data, a spawn request that throws, or Clear; it
 * destroys the object, cancels any pending request and forgets the current name.
 */
using UnityEngine;

public class CityDecorationVFX : MonoBehaviour, IConstructionController
{
    private const string ASSET_PATH = "Prefab/Decoration/";
    private GameObject _decorationObject;
    private string _currentDecoration;
    private Renderer[] _renderers;

    private PrefabSpawnRequestEx _request = null;

    private int _sortingLayerID = 0;

    public void Reset()
    {
    }


    /// <summary>
    /// The level is appended to the name, and the combined key serves as both route name and asset
    /// path under ASSET_PATH. Example: a level of 3 gives name_3. The same key as last time skips
    /// reloading, but a level change alone loads a new prefab.
    /// </summary>
    public void UpdateUI(string decoration,long level)
    {
        if (!string.IsNullOrEmpty(decoration))
        {
            decoration = decoration + "_" + level;
            if (_currentDecoration != decoration)
            {
                try
                {
                    // Set before spawning so that a throw clears it through OnFinalize, which lets
                    // the next call with the same key try again.
                    _currentDecoration = decoration;

                    DestroyDecorationObject();

                    PrefabManagerEx.Instance.AddRouteMapping(decoration, ASSET_PATH + decoration);
                    _request = PrefabManagerEx.Instance.SpawnAsync(decoration, transform, OnAssetLoaded);
                    
                }
                catch
                {
                    OnFinalize();
                }
            }
        }
        else
        {
            OnFinalize();
        }
    }
    private void OnAssetLoaded(GameObject go, object userData)
    {
        // Cleared first because this request has finished, so a later DestroyDecorationObject will
        // not try to cancel it.
        _request = null;
        if (go)
        {
            _decorationObject = go;
            NGUITools.SetLayer(_decorationObject, gameObject.layer);

            _decorationObject.transform.parent = transform;
            _decorationObject.transform.localPosition = Vector3.zero;
            _decorationObject.transform.localRotation = Quaternion.identity;
            _decorationObject.transform.localScale = Vector3.one;

            _renderers = _decorationObject.GetComponentsInChildren<Renderer>(true);

            UpdateSortingLayerID();
        }
    }

    public void Clear()
    {
        OnFinalize();
    }

    public void UpdateUI(TileData tile)
    {
        DB.CityData cityData = tile.CityData;

        if (cityData != null)
        {
            UpdateUI(cityData.decoration, cityData.level);
        }
        else
        {
            OnFinalize();
        }
    }

    public void SetSortingLayerID(int sortingLayerID)
    {
        _sortingLayerID = sortingLayerID;
        UpdateSortingLayerID();
    }

    void UpdateSortingLayerID()
    {
        if (_renderers != null)
        {
            for (int i = 0; i < _renderers.Length; ++i)
            {
                _renderers[i].sortingLayerID = _sortingLayerID;
            }
        }
    }

    public void Update()
    {
    }

    void OnFinalize()
    {
        DestroyDecorationObject();
        _currentDecoration = null;
        _renderers = null;
    }

    private void DestroyDecorationObject()
    {
        if (_decorationObject)
        {
            PrefabManagerEx.Instance.Destroy(_decorationObject);
        }
        _decorationObject = null;

        if (_request != null)
        {
            _request.cancel = true;
            _request = null;
        }

    }
}
