using System.Collections.Generic;
using UnityEngine;
using UI;

/// <summary>
/// Opens light popups from their prefabs (under UIManager.POPUP_PATH) above the screens, keeps
/// them until they close, and closes all of them on Dispose.
/// </summary>
public class PopupManager
{
    private static PopupManager _instance;

    private readonly List<GameObject> _open = new List<GameObject>();

    public static PopupManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new PopupManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Makes the popup of path and returns its component T, or null when the prefab has none.
    /// </summary>
    public T Open<T>(string path) where T : Component
    {
        GameObject prefab = AssetManager.Instance.HandyLoad(UIManager.POPUP_PATH + path, typeof(GameObject)) as GameObject;
        if (prefab == null)
        {
            D.error("PopupManager: no prefab for {0}", path);
            return null;
        }
        GameObject go = NGUITools.AddChild(UIManager.inst.PopupLayer.gameObject, prefab);
        go.SetActive(true);
        T popup = go.GetComponent<T>();
        if (popup == null)
        {
            D.error("PopupManager: {0} carries no {1}", path, typeof(T).Name);
            Object.Destroy(go);
            return null;
        }
        _open.Add(go);
        return popup;
    }

    public void Close(Component popup)
    {
        if (popup == null)
        {
            return;
        }
        _open.Remove(popup.gameObject);
        Object.Destroy(popup.gameObject);
    }

    public void Dispose()
    {
        for (int i = 0; i < _open.Count; i++)
        {
            if (_open[i] != null)
            {
                Object.Destroy(_open[i]);
            }
        }
        _open.Clear();
    }
}
