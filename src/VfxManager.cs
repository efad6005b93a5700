using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes, finds and removes visual effects by Guid. An effect prefab without an effect component
/// of its own gets a SimpleVfx.
/// </summary>
public class VfxManager
{
    private static VfxManager _instance;

    public static VfxManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new VfxManager();
            return _instance;
        }
    }

    private readonly Dictionary<long, IVfx> _effects = new Dictionary<long, IVfx>();
    private long _nextGuid = 1;

    /// <summary>Starts a game session with no effects left from an earlier one.</summary>
    public void Startup()
    {
        DeleteAll();
    }

    /// <summary>Makes the effect of a prefab path, not yet playing (null when the prefab is missing).</summary>
    public IVfx Create(string path)
    {
        GameObject prefab = Resources.Load(path) as GameObject;
        if (prefab == null)
        {
            D.warn("VfxManager: no effect at {0}", path);
            return null;
        }
        GameObject go = Object.Instantiate(prefab);
        go.name = prefab.name;
        SimpleVfx vfx = go.GetComponent<SimpleVfx>();
        if (vfx == null)
            vfx = go.AddComponent<SimpleVfx>();
        vfx.Guid = _nextGuid++;
        _effects[vfx.Guid] = vfx;
        return vfx;
    }

    /// <summary>Makes the effect and plays it under the parent; returns its Guid (0 when it could not be made).</summary>
    public long CreateAndPlay(string path, Transform parent)
    {
        IVfx vfx = Create(path);
        if (vfx == null)
            return 0;
        vfx.Play(parent);
        return vfx.Guid;
    }

    public long CreateAndPlay(string path, IVfxTarget target)
    {
        return CreateAndPlay(path, target != null ? target.transform : null);
    }

    public IVfx Get(long guid)
    {
        IVfx vfx;
        return _effects.TryGetValue(guid, out vfx) ? vfx : null;
    }

    public IVfx GetVfxByGuid(long guid)
    {
        return Get(guid);
    }

    public void Delete(long guid)
    {
        IVfx vfx;
        if (!_effects.TryGetValue(guid, out vfx))
            return;
        _effects.Remove(guid);
        if (vfx.IsAlive)
            Object.Destroy(vfx.gameObject);
    }

    public void Delete(IVfx vfx)
    {
        if (vfx != null)
            Delete(vfx.Guid);
    }

    public void DeleteAll()
    {
        foreach (long guid in new List<long>(_effects.Keys))
            Delete(guid);
    }
}
