using UnityEngine;

/// <summary>
/// The camera over the world map. It looks straight down the map plane (set with SetXYPlane),
/// keeps its centre inside Boundary, can glide to a target, and starts zoomed out and eases in
/// when StartAutoZoom is called. GetViewport is the part of the map plane it shows, in world
/// units.
/// </summary>
public class TileCamera : MonoBehaviour
{
    public float DefaultSize = 5f;
    public float AutoZoomStartSize = 8f;
    public float AutoZoomTime = 1f;
    public float SmoothTime = 0.3f;

    /// <summary>
    /// When set, the camera may not leave the kingdoms that exist.
    /// </summary>
    public bool ActiveKingdomOnly;

    Rect m_Boundary = new Rect(float.MinValue / 4f, float.MinValue / 4f, float.MaxValue / 2f, float.MaxValue / 2f);
    Plane m_XYPlane = new Plane(Vector3.back, Vector3.zero);
    Camera m_Camera;

    bool m_Moving;
    Vector3 m_MoveFrom;
    Vector3 m_MoveTo;
    float m_MoveTime;

    bool m_Zooming;
    float m_ZoomTime;

    /// <summary>
    /// World rectangle the camera centre stays in while ActiveKingdomOnly is off.
    /// </summary>
    public Rect Boundary
    {
        get { return m_Boundary; }
        set
        {
            m_Boundary = value;
            transform.position = Clamp(transform.position);
        }
    }

    Camera TheCamera
    {
        get
        {
            if (m_Camera == null)
            {
                m_Camera = GetComponent<Camera>();
            }
            return m_Camera;
        }
    }

    public void SetXYPlane(Plane plane)
    {
        m_XYPlane = plane;
    }

    /// <summary>
    /// The visible part of the map plane, in world units.
    /// </summary>
    public Rect GetViewport()
    {
        Camera cam = TheCamera;
        float halfHeight = cam != null && cam.orthographic ? cam.orthographicSize : DefaultSize;
        float aspect = cam != null && cam.aspect > 0f ? cam.aspect : 16f / 9f;
        if (cam != null && !cam.orthographic)
        {
            float distance = Mathf.Abs(m_XYPlane.GetDistanceToPoint(transform.position));
            halfHeight = distance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        }
        float halfWidth = halfHeight * aspect;
        Vector3 center = transform.position;
        return new Rect(center.x - halfWidth, center.y - halfHeight, 2f * halfWidth, 2f * halfHeight);
    }

    /// <summary>
    /// Where the screen point lands on the map plane; the camera's own position projected on the
    /// plane when the ray misses it.
    /// </summary>
    public Vector3 GetWorldHitPoint(Vector2 screenPosition)
    {
        Camera cam = TheCamera;
        if (cam != null)
        {
            Ray ray = cam.ScreenPointToRay(new Vector3(screenPosition.x, screenPosition.y, 0f));
            float distance;
            if (m_XYPlane.Raycast(ray, out distance))
            {
                return ray.GetPoint(distance);
            }
        }
        Vector3 position = transform.position;
        return position - m_XYPlane.normal * m_XYPlane.GetDistanceToPoint(position);
    }

    /// <summary>
    /// Centres the camera on the point, at once or gliding there over SmoothTime.
    /// </summary>
    public void SetTargetLookPosition(Vector3 target, bool smooth = false)
    {
        Vector3 destination = Clamp(new Vector3(target.x, target.y, transform.position.z));
        if (smooth && SmoothTime > 0f)
        {
            m_Moving = true;
            m_MoveFrom = transform.position;
            m_MoveTo = destination;
            m_MoveTime = 0f;
        }
        else
        {
            m_Moving = false;
            transform.position = destination;
        }
    }

    public void Translate(Vector3 delta)
    {
        m_Moving = false;
        transform.position = Clamp(transform.position + new Vector3(delta.x, delta.y, 0f));
    }

    /// <summary>
    /// Starts zoomed out and eases to the default size, as after entering the map.
    /// </summary>
    public void StartAutoZoom()
    {
        Camera cam = TheCamera;
        if (cam == null)
        {
            return;
        }
        cam.orthographicSize = AutoZoomStartSize;
        m_Zooming = true;
        m_ZoomTime = 0f;
    }

    public bool IsAutoZooming
    {
        get { return m_Zooming; }
    }

    void Update()
    {
        if (m_Moving)
        {
            m_MoveTime += Time.deltaTime;
            float t = Mathf.Clamp01(m_MoveTime / SmoothTime);
            transform.position = Vector3.Lerp(m_MoveFrom, m_MoveTo, Mathf.SmoothStep(0f, 1f, t));
            if (t >= 1f)
            {
                m_Moving = false;
            }
        }
        if (m_Zooming)
        {
            m_ZoomTime += Time.deltaTime;
            float t = AutoZoomTime > 0f ? Mathf.Clamp01(m_ZoomTime / AutoZoomTime) : 1f;
            Camera cam = TheCamera;
            if (cam != null)
            {
                cam.orthographicSize = Mathf.Lerp(AutoZoomStartSize, DefaultSize, Mathf.SmoothStep(0f, 1f, t));
            }
            if (t >= 1f)
            {
                m_Zooming = false;
            }
        }
    }

    Vector3 Clamp(Vector3 position)
    {
        // The boundary is the world view's (set with ActiveKingdomOnly off); the kingdom map keeps none.
        if (ActiveKingdomOnly)
        {
            return position;
        }
        position.x = Mathf.Clamp(position.x, m_Boundary.xMin, m_Boundary.xMax);
        position.y = Mathf.Clamp(position.y, m_Boundary.yMin, m_Boundary.yMax);
        return position;
    }
}
