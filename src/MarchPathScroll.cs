using UnityEngine;

/// <summary>
/// The dashed route line of a march: it stretches from the start to the end point under its owner
/// and scrolls its texture along the route (towards the end) while it exists.
/// </summary>
public class MarchPathScroll : MonoBehaviour
{
    public float ScrollSpeed = 1f;
    /// <summary>
    /// Length of one texture repeat in world units.
    /// </summary>
    public float TileLength = 1f;

    Vector3 m_Start;
    Vector3 m_End;
    float m_Offset;
    Renderer m_Renderer;

    public Vector3 StartPoint
    {
        get { return m_Start; }
    }

    public Vector3 EndPoint
    {
        get { return m_End; }
    }

    public float Length
    {
        get { return Vector3.Distance(m_Start, m_End); }
    }

    public float Offset
    {
        get { return m_Offset; }
    }

    /// <summary>
    /// Lays the line from start to end (world positions): it sits at the midpoint, turned along
    /// the route and as long as it, parented to the owner when given.
    /// </summary>
    public void SetPath(Vector3 start, Vector3 end, Transform owner)
    {
        m_Start = start;
        m_End = end;
        if (owner != null && transform.parent != owner.parent)
        {
            transform.SetParent(owner.parent, true);
        }
        Vector3 delta = end - start;
        transform.position = 0.5f * (start + end);
        float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0f, 0f, angle);
        Vector3 scale = transform.localScale;
        scale.x = delta.magnitude;
        transform.localScale = scale;
        m_Renderer = GetComponentInChildren<Renderer>();
        UpdateTexture();
    }

    void Update()
    {
        m_Offset -= ScrollSpeed * Time.deltaTime;
        if (m_Offset < -1f)
        {
            m_Offset += 1f;
        }
        UpdateTexture();
    }

    void UpdateTexture()
    {
        if (m_Renderer == null || m_Renderer.sharedMaterial == null)
        {
            return;
        }
        float repeats = TileLength > 0f ? Length / TileLength : 1f;
        m_Renderer.sharedMaterial.mainTextureScale = new Vector2(repeats, 1f);
        m_Renderer.sharedMaterial.mainTextureOffset = new Vector2(m_Offset, 0f);
    }
}
