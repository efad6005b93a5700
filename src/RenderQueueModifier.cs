using UnityEngine;

/// <summary>
/// Keeps the renderers below it (particles, meshes) drawn just in front of or just behind a UI
/// widget (m_target), by sorting them one order above or below the widget's depth.
/// </summary>
public class RenderQueueModifier : MonoBehaviour
{
    public enum RenderType
    {
        FRONT,
        BACK
    }

    public UIWidget m_target;

    public RenderType m_type = RenderType.FRONT;

    private Renderer[] _renderers;

    void Awake()
    {
        _renderers = GetComponentsInChildren<Renderer>(true);
    }

    void LateUpdate()
    {
        if (m_target == null || _renderers == null)
        {
            return;
        }
        int order = m_type == RenderType.FRONT ? m_target.depth + 1 : m_target.depth - 1;
        for (int i = 0; i < _renderers.Length; i++)
        {
            if (_renderers[i] != null)
            {
                _renderers[i].sortingOrder = order;
            }
        }
    }
}
