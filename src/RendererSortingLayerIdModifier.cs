/*
 * Every frame, forces one sorting layer name onto all renderers found under this object at Start,
 * so a name set through SortingLayerName takes effect on the next Update.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RendererSortingLayerIdModifier : MonoBehaviour
{
    [SerializeField]
    string m_SortingLayerName = "Default";
    Renderer[] m_Renderers = null;

    void Start()
    {
        // Renderers added to the hierarchy after Start are not in this cached array.
        m_Renderers = GetComponentsInChildren<Renderer>();
    }

    void Update()
    {
        for (int i = 0, count = m_Renderers.Length; i < count; ++i)
        {
            m_Renderers[i].sortingLayerName = m_SortingLayerName;
        }
    }

    public string SortingLayerName
    {
        get { return m_SortingLayerName; }
        set { m_SortingLayerName = value; }
    }
}
