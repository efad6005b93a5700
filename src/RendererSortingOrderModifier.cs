/*
 * Applies one sorting order to all renderers cached at Start, but only in frames where the order
 * differs from the last value applied.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RendererSortingOrderModifier : MonoBehaviour 
{
    [SerializeField]
    int m_SortingOrder;

    Renderer[] m_Renderers = null;
    /// <summary>
    /// Starting at int.MinValue makes the first Update apply the serialized order, unless that
    /// order is itself int.MinValue.
    /// </summary>
    int m_LastSortingOrder = int.MinValue;

    void Start()
    {
        m_Renderers = GetComponentsInChildren<Renderer>();
    }

    void Update()
    {
        if (m_LastSortingOrder != m_SortingOrder)
        {
            m_LastSortingOrder = m_SortingOrder;

            for (int i = 0, count = m_Renderers.Length; i < count; ++i)
            {
                m_Renderers[i].sortingOrder = m_SortingOrder;
            }
        }
    }

    public int SortingOrder
    {
        get { return m_SortingOrder; }
        set { m_SortingOrder = value;}
    }
}
