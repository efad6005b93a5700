using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of list rows made from one prefab. Initialize (repeatable) names the prefab and the root
/// under which released rows wait; AddChild hands out a free row of that prefab, or a new copy,
/// under a parent; Release parks a row again; Clear destroys the parked rows. A pool may be shared
/// by several prefabs: Initialize switches to another one, and each keeps its own free rows.
/// </summary>
public class GameObjectPool
{
    private GameObject _prefab;

    private GameObject _root;

    private readonly Dictionary<GameObject, List<GameObject>> _free = new Dictionary<GameObject, List<GameObject>>();

    private readonly Dictionary<GameObject, GameObject> _sources = new Dictionary<GameObject, GameObject>();

    public void Initialize(GameObject prefab, GameObject root)
    {
        _prefab = prefab;
        _root = root;
    }

    /// <summary>
    /// A row under root.
    /// </summary>
    public GameObject Allocate()
    {
        return AddChild(_root);
    }

    /// <summary>
    /// A free row of the current prefab moved under parent, or a new copy of the prefab there
    /// (same active state as the prefab).
    /// </summary>
    public GameObject AddChild(GameObject parent)
    {
        if (_prefab == null)
        {
            return null;
        }
        List<GameObject> free;
        if (_free.TryGetValue(_prefab, out free))
        {
            while (free.Count > 0)
            {
                GameObject go = free[free.Count - 1];
                free.RemoveAt(free.Count - 1);
                if (go != null)
                {
                    go.transform.parent = parent == null ? null : parent.transform;
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;
                    go.transform.localScale = Vector3.one;
                    go.SetActive(true);
                    return go;
                }
            }
        }
        GameObject copy = NGUITools.AddChild(parent, _prefab);
        _sources[copy] = _prefab;
        return copy;
    }

    /// <summary>
    /// Parks a row under root until AddChild hands it out again.
    /// </summary>
    public void Release(GameObject go)
    {
        if (go == null)
        {
            return;
        }
        GameObject prefab;
        if (!_sources.TryGetValue(go, out prefab))
        {
            prefab = _prefab;
            _sources[go] = prefab;
        }
        go.SetActive(false);
        if (_root != null)
        {
            go.transform.parent = _root.transform;
        }
        List<GameObject> free;
        if (!_free.TryGetValue(prefab, out free))
        {
            free = new List<GameObject>();
            _free[prefab] = free;
        }
        if (!free.Contains(go))
        {
            free.Add(go);
        }
    }

    /// <summary>
    /// Destroys the parked rows; rows in use are kept.
    /// </summary>
    public void Clear()
    {
        foreach (List<GameObject> free in _free.Values)
        {
            for (int i = 0; i < free.Count; i++)
            {
                if (free[i] != null)
                {
                    _sources.Remove(free[i]);
                    Object.Destroy(free[i]);
                }
            }
        }
        _free.Clear();
    }
}
