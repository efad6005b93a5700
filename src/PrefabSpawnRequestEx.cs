using UnityEngine;

/// <summary>
/// A pending PrefabManagerEx.SpawnAsync; setting cancel stops it before it spawns.
/// </summary>
public class PrefabSpawnRequestEx
{
    public bool cancel;

    public string name;

    public Transform parent;

    public PrefabSpawnRequestCallback callback;

    public object userData;
}
