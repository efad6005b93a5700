using UnityEngine;

/// <summary>
/// Answer of PrefabManagerEx.SpawnAsync: the spawned object (null when the prefab is missing) and
/// the userData of the request.
/// </summary>
public delegate void PrefabSpawnRequestCallback(GameObject go, object userData);
