/*
 * Applies a sorting layer name and order to a single target renderer through a dirty flag: each
 * setter marks a change only when the value differs, and Update copies both values once while a
 * target is set, then clears the flag.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SortingOrderModifier : MonoBehaviour
{
    [SerializeField]
    [HideInInspector]
    Renderer m_Target;

    [HideInInspector]
    [SerializeField]
    int m_SortingOrder;

    [SerializeField]
    [HideInInspector]
    string m_SortingLayer = "Default";

    /// <summary>
    /// Starts true so the serialized layer and order are applied on the first Update that sees a
    /// target.
    /// </summary>
    bool m_Changed = true;

    public Renderer target
    {
        get { return m_Target; }
        set
        {
            if (m_Target != value)
            {
                m_Target = value;
                m_Changed = true;
            }
        }
    }

    public string sortingLayer
    {
        get { return m_SortingLayer; }
        set
        {
            if (m_SortingLayer != value)
            {
                m_SortingLayer = value;
                m_Changed = true;
            }
        }
    }


    public int sortingOrder
    {
        get { return m_SortingOrder; }
        set
        {
            if (m_SortingOrder != value)
            {
                m_SortingOrder = value;
                m_Changed = true;
            }
        }
    }

    void Update()
    {
        if (m_Target != null && m_Changed)
        {
            m_Target.sortingLayerName = m_SortingLayer;
            m_Target.sortingOrder = m_SortingOrder;
            m_Changed = false;
        }
    }
}
