using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns prefabs and reuses them: Destroy puts a spawned object back into the pool of its
/// prefab, and the next Spawn of that prefab takes it out again (IRecycle components are told).
/// Prefabs are named by their Resources path, or by a short name mapped with AddRouteMapping.
/// SpawnAsync spawns one frame later and answers through its callback.
/// </summary>
public class PrefabManagerEx : MonoBehaviour
{
    private static PrefabManagerEx _instance;

    private readonly Dictionary<string, string> _routes = new Dictionary<string, string>();

    private readonly Dictionary<GameObject, Stack<GameObject>> _pools = new Dictionary<GameObject, Stack<GameObject>>();

    /// <summary>
    /// Prefab of every object spawned here, pooled or in use.
    /// </summary>
    private readonly Dictionary<GameObject, GameObject> _sources = new Dictionary<GameObject, GameObject>();

    private readonly List<PrefabSpawnRequestEx> _requests = new List<PrefabSpawnRequestEx>();

    public static PrefabManagerEx Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("PrefabManagerEx");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<PrefabManagerEx>();
            }
            return _instance;
        }
    }

    public void AddRouteMapping(string name, string path)
    {
        _routes[name] = path;
    }

    /// <summary>
    /// The Resources path of a prefab name.
    /// </summary>
    public string GetRoute(string name)
    {
        string path;
        return _routes.TryGetValue(name, out path) ? path : name;
    }

    public GameObject Spawn(string name, Transform parent)
    {
        GameObject prefab = AssetManager.Instance.HandyLoad(GetRoute(name), typeof(GameObject)) as GameObject;
        if (prefab == null)
        {
            D.warn("PrefabManagerEx: no prefab {0}", name);
            return null;
        }
        return Spawn(prefab, parent);
    }

    /// <summary>
    /// A copy of prefab under parent, taken from the pool when one is free. The copy keeps the
    /// prefab's local position, rotation and scale.
    /// </summary>
    public GameObject Spawn(GameObject prefab, Transform parent)
    {
        if (prefab == null)
        {
            return null;
        }
        GameObject go = null;
        Stack<GameObject> pool;
        if (_pools.TryGetValue(prefab, out pool))
        {
            while (pool.Count > 0 && go == null)
            {
                go = pool.Pop();
            }
        }
        if (go == null)
        {
            go = Object.Instantiate(prefab, parent, false);
            go.name = prefab.name;
            _sources[go] = prefab;
        }
        else
        {
            go.transform.parent = parent;
            go.transform.localPosition = prefab.transform.localPosition;
            go.transform.localRotation = prefab.transform.localRotation;
            go.transform.localScale = prefab.transform.localScale;
        }
        go.SetActive(true);
        IRecycle[] recycles = go.GetComponentsInChildren<IRecycle>(true);
        for (int i = 0; i < recycles.Length; i++)
        {
            recycles[i].OnInitialize();
        }
        return go;
    }

    /// <summary>
    /// Spawns the prefab name under parent one frame later and passes it to callback, unless the
    /// request is cancelled first.
    /// </summary>
    public PrefabSpawnRequestEx SpawnAsync(string name, Transform parent, PrefabSpawnRequestCallback callback, object userData = null)
    {
        PrefabSpawnRequestEx request = new PrefabSpawnRequestEx();
        request.name = name;
        request.parent = parent;
        request.callback = callback;
        request.userData = userData;
        _requests.Add(request);
        StartCoroutine(RunSpawnRequest(request));
        return request;
    }

    private IEnumerator RunSpawnRequest(PrefabSpawnRequestEx request)
    {
        yield return null;
        _requests.Remove(request);
        if (request.cancel)
        {
            yield break;
        }
        GameObject go = Spawn(request.name, request.parent);
        if (request.callback != null)
        {
            request.callback(go, request.userData);
        }
    }

    /// <summary>
    /// Puts a spawned object back into its pool; an object not spawned here is destroyed.
    /// </summary>
    public void Destroy(GameObject go)
    {
        if (go == null)
        {
            return;
        }
        GameObject prefab;
        if (!_sources.TryGetValue(go, out prefab) || prefab == null)
        {
            _sources.Remove(go);
            Object.Destroy(go);
            return;
        }
        IRecycle[] recycles = go.GetComponentsInChildren<IRecycle>(true);
        for (int i = 0; i < recycles.Length; i++)
        {
            recycles[i].OnFinalize();
        }
        go.SetActive(false);
        go.transform.parent = transform;
        Stack<GameObject> pool;
        if (!_pools.TryGetValue(prefab, out pool))
        {
            pool = new Stack<GameObject>();
            _pools[prefab] = pool;
        }
        pool.Push(go);
    }

    /// <summary>
    /// Destroys every pooled object and forgets the routes.
    /// </summary>
    public void ClearCache()
    {
        foreach (Stack<GameObject> pool in _pools.Values)
        {
            foreach (GameObject go in pool)
            {
                if (go != null)
                {
                    _sources.Remove(go);
                    Object.Destroy(go);
                }
            }
        }
        _pools.Clear();
        _routes.Clear();
    }

    public void CancelAllSpawnRequests()
    {
        for (int i = 0; i < _requests.Count; i++)
        {
            _requests[i].cancel = true;
        }
        _requests.Clear();
    }
}
