using UnityEngine;

/// <summary>
/// Keeps the sorting layer and order of every renderer under the object (particle effects drawn
/// over map tiles and symbols), applied when set and again each frame for renderers added later.
/// </summary>
public class ParticleSortingOrderModifier : MonoBehaviour
{
    [SerializeField]
    string m_SortingLayerName = "Default";
    [SerializeField]
    int m_SortingOrder;

    public string SortingLayerName
    {
        get { return m_SortingLayerName; }
        set { m_SortingLayerName = value; Apply(); }
    }

    public int SortingOrder
    {
        get { return m_SortingOrder; }
        set { m_SortingOrder = value; Apply(); }
    }

    void LateUpdate()
    {
        Apply();
    }

    void Apply()
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.sortingLayerName = m_SortingLayerName;
            r.sortingOrder = m_SortingOrder;
        }
    }
}
