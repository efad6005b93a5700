using UnityEngine;

/// <summary>
/// Keeps this object over a target transform every frame (the world-map hint over a button).
/// </summary>
public class PositionAutoTrace : MonoBehaviour
{
    public Vector3 Offset = Vector3.zero;

    Transform m_Target;

    public Transform Target
    {
        get { return m_Target; }
    }

    public void SetTarget(Transform target)
    {
        m_Target = target;
        Follow();
    }

    void LateUpdate()
    {
        Follow();
    }

    void Follow()
    {
        if (m_Target != null)
        {
            transform.position = m_Target.position + Offset;
        }
    }
}
