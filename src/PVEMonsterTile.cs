using System;
using UnityEngine;

/// <summary>
/// A tile asset that carries a monster or boss model: CreateModel loads the model of the monster
/// type under ModelRoot (or the tile itself), replacing the previous one, and reports it to the
/// callback with the caller's data.
/// </summary>
public class PVEMonsterTile : PVETile
{
    public Transform ModelRoot;

    GameObject m_Model;
    string m_Type;
    int m_Request;

    public GameObject Model
    {
        get { return m_Model; }
    }

    public string MonsterType
    {
        get { return m_Type; }
    }

    public void CreateModel(string type, Action<GameObject, object> callback, object userData)
    {
        if (string.IsNullOrEmpty(type))
        {
            return;
        }
        ClearModel();
        m_Type = type;
        int request = ++m_Request;
        string path = ConfigWorldEncounter.GetMonsterPrefabPath(type);
        AssetManager.Instance.LoadAsync(path, (asset, ok) =>
        {
            if (request != m_Request || this == null)
            {
                return;
            }
            GameObject prefab = asset as GameObject;
            if (!ok || prefab == null)
            {
                return;
            }
            m_Model = Instantiate(prefab);
            Transform parent = ModelRoot != null ? ModelRoot : transform;
            m_Model.transform.SetParent(parent, false);
            m_Model.transform.localPosition = Vector3.zero;
            m_Model.transform.localScale = Vector3.one;
            if (m_Model.GetComponentInChildren<MonsterAnimEvent>() == null)
            {
                m_Model.AddComponent<MonsterAnimEvent>();
            }
            AssetManager.Instance.UnLoadAsset(path);
            if (callback != null)
            {
                callback(m_Model, userData);
            }
        }, typeof(GameObject));
    }

    public void ClearModel()
    {
        m_Request++;
        if (m_Model != null)
        {
            Destroy(m_Model);
            m_Model = null;
        }
        m_Type = null;
    }

    void OnDestroy()
    {
        m_Request++;
    }
}
