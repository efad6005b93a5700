/*
 * Moves and zooms a minimap camera that looks at the plane z = 0, and turns taps on the map into
 * kingdom tile coordinates. Drags move the camera so the map follows the finger, then hand off to
 * a damped slide in Update. A tap on a tile inside the active kingdom starts a zoom in
 * FixedUpdate, which raises OnClicked once the camera is close enough in depth. SwitchKingdom
 * glides the camera to another world point and then runs a callback. After most moves,
 * GetConstraintOffset pushes the visible rectangle back inside the padded bounds of Center's
 * kingdom.
 */
using System;
using UnityEngine;

public class MiniMapCamera : MonoBehaviour
{
    /// <summary>
    /// IDLE is at rest, DRAGGING follows the finger, SLIDING coasts on leftover velocity, ZOOMING
    /// heads for a tapped point, and SWITCHING glides to another kingdom; taps and drags are
    /// ignored in the last two.
    /// </summary>
    public enum CameraState
    {
        IDLE,
        DRAGGING,
        SLIDING,
        ZOOMING,
        SWITCHING
    }

    /// <summary>
    /// The normal points toward -z and the distance is 0, so this is the plane z = 0; every
    /// screen-to-map pick is made against it.
    /// </summary>
    public Plane MiniMapPlane = new Plane(Vector3.back, 0);
    public MiniMapController Center;
    public ActiveKingdom Kingdom;

    /// <summary>
    /// A slide stops once the squared velocity falls to 0.5 or below.
    /// </summary>
    private const float SCROLLVIEW_TOLERANCE = 0.5f;
    /// <summary>
    /// The zoom counts as arrived when z is within 1 unit of ZOOM_TARGET_Z.
    /// </summary>
    private const float ZOOM_THRESHOLD = 1f;
    private const float MOVE_SPEED = 3.0f;

    /// <summary>
    /// A switch ends when the camera is within 10 units of the new center on both x and y.
    /// </summary>
    private const float SWITCH_THRESHOLD = 10f;

    private const float ZOOM_TARGET_Z = -50f;

    private float m_Damping = 0.1f;
    private float m_Strength = 5.0f;
    /// <summary>
    /// Turns the move made in one drag update into a slide velocity: a 0.2-unit move gives a
    /// velocity of 6.
    /// </summary>
    private float m_Smoothing = 30f;
    private CameraState m_CameraState = CameraState.IDLE;
    private Vector3 m_Velocity = Vector2.zero;
    private Vector3 m_Hitpoint;
    private WorldCoordinate m_WorldLocation;
    private Coordinate m_Coordinate;

    /// <summary>
    /// Mathf.SmoothDamp reads and updates this on every zoom step, which carries the depth speed
    /// over from one fixed step to the next.
    /// </summary>
    private float m_ZoomVelocity = 0.3f;

    public Action<Coordinate> OnClicked;

    private Vector2 m_NewCenter;

    /// <summary>
    /// Set by SwitchKingdom and run once when the switch arrives.
    /// </summary>
    private Action m_SwitchCallback;

    /// <summary>
    /// FixedUpdate never leaves ZOOMING by itself, so other code has to reset the state through
    /// this setter.
    /// </summary>
    public CameraState TheCamearState
    {
        get
        {
            return m_CameraState;
        }
        set
        {
            m_CameraState = value;
        }
    }

    public Vector3 TriggerHitPoint
    {
        get
        {
            return m_Hitpoint;
        }
        set
        {
            m_Hitpoint = value;
        }
    }

    public Coordinate TriggerCoordinate
    {
        get
        {
            return m_Coordinate;
        }
        set
        {
            m_Coordinate = value;
        }
    }

    /// <summary>
    /// Centers the camera on a tile of Center's kingdom, clamped to the allowed area.
    /// </summary>
    public void MoveTo(long tileX, long tileY)
    {
        Vector2 position = Center.ConvertXYToWorldPoint(tileX, tileY);
        MoveToWorld(position);
    }

    /// <summary>
    /// Keeps the camera's current depth. Pass constraint as false to skip clamping; SWITCHING does
    /// this so the glide can cross kingdom borders.
    /// </summary>
    private void MoveToWorld(Vector2 point, bool constraint = true)
    {
        transform.position = new Vector3(point.x, point.y, transform.position.z);
        Vector3 offset = Vector3.zero;

        if(constraint)
        {
            offset = GetConstraintOffset();
        }
        
        transform.position = transform.position + offset;
    }

    /// <summary>
    /// Returns the first collider hit on the tile layer under a screen point, or null if nothing is
    /// hit.
    /// </summary>
    Collider Pick(Vector2 position)
    {
        RaycastHit hit;
        Ray ray = GetComponent<Camera>().ScreenPointToRay(position);

        if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << GameEngine.Instance.TileLayer))
        {
            return hit.collider;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the camera position for a tile without moving the camera. The clamp offset added
    /// here is measured from the current view, not from the target view.
    /// </summary>
    public Vector3 GetAjustedPos(int tileX, int tileY)
    {
        Vector2 position = Center.ConvertXYToWorldPoint(tileX, tileY);
        Vector3 toPos = new Vector3(position.x, position.y, transform.position.z);
        Vector3 constraintOffset = GetConstraintOffset();
        Vector3 result = toPos + constraintOffset;

        return result;
    }

    /// <summary>
    /// Tap handling runs in this order: exit while a tutorial runs, with no Center, or while
    /// zooming or switching; stop a slide if one is in progress; run a UI trigger under the tap if
    /// there is one; otherwise resolve a tile and start zooming toward it.
    /// </summary>
    void OnTap(TapGesture gesture)
    {
        if (TutorialManager.Instance.IsRunning)
        {
            return;
        }

        if (!Center)
        {
            return;
        }

        if (m_CameraState == CameraState.ZOOMING || m_CameraState == CameraState.SWITCHING)
        {
            return;
        }
        else if (m_CameraState == CameraState.SLIDING)
        {
            m_Velocity = Vector2.zero;
            m_CameraState = CameraState.IDLE;
        }

        Collider collider = Pick(gesture.Position);
        if (collider == null) 
            return;

        UIEventTrigger trigger = collider.GetComponent<UIEventTrigger>();
        // Runs the trigger only when no other UIEventTrigger is current, so a nested tap cannot
        // run a second trigger. Current is set while the handlers run and cleared afterwards.
        if (null != trigger && null != trigger.onClick
                && null == UIEventTrigger.current)
        {
            UIEventTrigger.current = trigger;
            EventDelegate.Execute(trigger.onClick);
            UIEventTrigger.current = null;
            return;
        }

        // Landmark markers carry their own tile X and Y, so the zoom aims at the marker's tile and
        // not at the exact point that was tapped.
        MiniMapLandMark mark = collider.GetComponent<MiniMapLandMark>();
        if (mark != null)
        {
            m_Coordinate = new Coordinate(Kingdom.WorldID, mark.X, mark.Y);
            m_WorldLocation = PVPMapData.MapData.ConvertTileKXYToWorldCoordinate(m_Coordinate);

            m_Hitpoint = Center.ConvertXYToWorldPoint(mark.X, mark.Y);
        }
        else
        {
            m_Hitpoint = GetWorldHitPoint(gesture.Position);

            // This undoes ConvertKXYToWorldPoint. With Inner.x = 100, KingdomX = 2 and hit x =
            // 250, the result is 0.5 of the way across the kingdom; with 512 pixels per kingdom
            // that becomes pixelOrigin.x + 256. Pixel y grows downward, so it is subtracted.
            Vector3 hitpoint = m_Hitpoint;
            hitpoint.x = hitpoint.x / MiniMapSystem.Inner.x - Kingdom.KingdomX;
            hitpoint.y = Kingdom.KingdomY - hitpoint.y / MiniMapSystem.Inner.y;

            hitpoint.x *= PVPMapData.MapData.PixelsPerKingdom.x;
            hitpoint.y *= PVPMapData.MapData.PixelsPerKingdom.y;
            hitpoint.x = Kingdom.pixelOrigin.x + hitpoint.x;
            hitpoint.y = Kingdom.pixelOrigin.y - hitpoint.y;

            m_WorldLocation = PVPMapData.MapData.ConvertPixelPositionToWorldCoordinate((Vector2)hitpoint);
            m_Coordinate = PVPMapData.MapData.ConvertWorldCoordinateToKXY(m_WorldLocation);
        }
        
        // Only tiles of the active kingdom inside 0..TilesPerKingdom start a zoom; any other tap
        // does nothing further.
        if (m_Coordinate.K == Kingdom.WorldID &&
            m_Coordinate.X >= 0 && m_Coordinate.X < (int)PVPMapData.MapData.TilesPerKingdom.x &&
            m_Coordinate.Y >= 0 && m_Coordinate.Y < (int)PVPMapData.MapData.TilesPerKingdom.y)
        {
            Center.Location.SetActive(true);
            Center.MoveLocation(m_Coordinate);
            m_CameraState = CameraState.ZOOMING;
        }
    }

    /// <summary>
    /// While zooming or switching, or while the mouse wheel is scrolling, the drag is ignored.
    /// </summary>
    void OnDrag(DragGesture gesture)
    {
        if (!Center)
        {
            return;
        }

        if (m_CameraState == CameraState.ZOOMING || m_CameraState == CameraState.SWITCHING)
        {
            return;
        }

        if (Input.mouseScrollDelta.sqrMagnitude > 0)
        {
            return;
        }

        if (gesture.Phase == ContinuousGesturePhase.Started)
        {
            m_Velocity = Vector2.zero;
            m_CameraState = CameraState.DRAGGING;
        }
        else if (gesture.Phase == ContinuousGesturePhase.Updated)
        {
            Vector2 driction = gesture.DeltaMove;
            Vector2 screenPosition = gesture.Position;
            // The current and previous finger positions are both projected onto the map plane.
            // Moving the camera by minus their difference keeps the same map point under the
            // finger.
            Vector2 preScreenPosition = screenPosition - driction;
            Vector3 hitPoint = GetWorldHitPoint(screenPosition);
            Vector3 prevHitPoint = GetWorldHitPoint(preScreenPosition);
            Vector3 delta = hitPoint - prevHitPoint;
            Vector3 pos = transform.position;
            transform.position = pos - delta;

            Vector3 offset = GetConstraintOffset();
            if (offset.sqrMagnitude > 0)
            {
                transform.position = transform.position + offset;
            }
            // The velocity is based on the actual clamped move, so pushing against an edge leaves
            // no velocity toward it.
            m_Velocity = (transform.position - pos) * m_Smoothing;
        }
        else
        {
            // Any other phase, such as the drag ending, hands off to the slide in Update.
            m_CameraState = CameraState.SLIDING;
        }
    }

    /// <summary>
    /// Returns the shift that puts the visible rectangle back inside the constraint. For each axis
    /// the low edge is checked first, so a view wider than the bounds is aligned to the low side.
    /// Example: with viewport xMin -5 and constraint xMin 0, x becomes 5.
    /// </summary>
    private Vector3 GetConstraintOffset()
    {
        Rect screen = GetViewport();
        Rect constraint = GetConstraint();
        float x = 0f, y = 0f;

        if (screen.xMin < constraint.xMin)
        {
            x = constraint.xMin - screen.xMin;
        }
        else if (screen.xMax > constraint.xMax)
        {
            x = constraint.xMax - screen.xMax;
        }

        if (screen.yMin < constraint.yMin)
        {
            y = constraint.yMin - screen.yMin;
        }
        else if (screen.yMax > constraint.yMax)
        {
            y = constraint.yMax - screen.yMax;
        }

        return new Vector3(x, y, 0);
    }

    /// <summary>
    /// The camera sits on the -z side of a plane whose normal is -z, so this distance is positive.
    /// With the camera at z = -50 it is 50, the depth at which the four view corners are taken.
    /// </summary>
    private Vector3[] GetCorners()
    {
        Vector3 position = transform.position;

        float distToPlane = MiniMapPlane.GetDistanceToPoint(position);
        return NGUITools.GetWorldCorners(GetComponent<Camera>(), distToPlane);
    }

    /// <summary>
    /// The kingdom area of size Inner, padded on every side by half of (Outter - Inner). Origin is
    /// the top-left corner. With Origin (200, 300), Inner 100 and Outter 140, the constraint runs
    /// from 180 to 320 on x and from 180 to 320 on y.
    /// </summary>
    private Rect GetConstraint()
    {
        Rect constraint = new Rect();

        float offsetX = 0.5f * (MiniMapSystem.Outter.x - MiniMapSystem.Inner.x);
        float offsetY = 0.5f * (MiniMapSystem.Outter.y - MiniMapSystem.Inner.y);
        Vector2 origin = new Vector2(Center.Origin.x - offsetX, Center.Origin.y + offsetY);

        constraint.xMin = origin.x;
        constraint.xMax = origin.x + MiniMapSystem.Outter.x;
        constraint.yMin = origin.y - MiniMapSystem.Outter.y;
        constraint.yMax = origin.y;

        return constraint;
    }

    /// <summary>
    /// Returns the axis-aligned box around all four corners from GetCorners, at the depth of the
    /// map plane.
    /// </summary>
    private Rect GetViewport()
    {
        Vector3[] corners = GetCorners();
        float minx = float.MaxValue, miny = float.MaxValue;
        float maxx = float.MinValue, maxy = float.MinValue;
        const int INDEX_BOTTOM_LEFT = 0;
        const int INDEX_BOTTOM_RIGHT = 3;

        for (int i = INDEX_BOTTOM_LEFT; i <= INDEX_BOTTOM_RIGHT; i++) {
            minx = Mathf.Min(corners[i].x, minx);
            miny = Mathf.Min(corners[i].y, miny);
            maxx = Mathf.Max(corners[i].x, maxx);
            maxy = Mathf.Max(corners[i].y, maxy);
        }

        return new Rect()
        {
            x = minx,
            y = miny,
            width = (maxx - minx),
            height = (maxy - miny)
        };
    }

    void Update()
    {
        // Pushes the kingdom info to the HUD on every frame while Kingdom is set.
        if (null != Kingdom)
        {
			UI.UIManager.inst.publicHUD.SetKingdomInfo(Kingdom);
        }

        if (m_CameraState == CameraState.SLIDING)
        {
            if (m_Velocity.sqrMagnitude > SCROLLVIEW_TOLERANCE)
            {
                float time = Time.deltaTime;
                // m_Velocity is passed by ref, and its falling magnitude is what ends the slide in
                // the check above.
                Vector3 offset = Utils.Dampen(ref m_Velocity, m_Damping, m_Strength, time);
                transform.position = transform.position + offset;
                offset = GetConstraintOffset();
                transform.position = transform.position + offset;
            }
            else
            {
                m_Velocity = Vector2.zero;
                m_CameraState = CameraState.IDLE;
            }
        }
        else if (m_CameraState == CameraState.SWITCHING)
        {
            // Vector2 becomes Vector3 with z = 0 here, but MoveToWorld keeps the camera's depth,
            // so only x and y move.
            Vector3 position = Vector3.Lerp(transform.position, 
                (Vector3)m_NewCenter, MOVE_SPEED * Time.fixedDeltaTime);
            MoveToWorld(position, false);

            bool inXRange = (Mathf.Abs(transform.position.x - m_NewCenter.x) < SWITCH_THRESHOLD) ? true : false;
            bool inYRange = (Mathf.Abs(transform.position.y - m_NewCenter.y) < SWITCH_THRESHOLD) ? true : false;

            // The callback runs once and the state returns to IDLE in the same frame.
            if (inXRange && inYRange)
            {
                if (null != m_SwitchCallback)
                {
                    m_SwitchCallback();
                }

                m_CameraState = CameraState.IDLE;
            }
        }
    }

    /// <summary>
    /// Each fixed step moves x and y a fraction of the way toward m_Hitpoint, clamped, while depth
    /// eases toward ZOOM_TARGET_Z. OnClicked fires on every fixed step for as long as the depth
    /// stays inside the threshold and the state is ZOOMING.
    /// </summary>
    void FixedUpdate()
    {
        if (m_CameraState == CameraState.ZOOMING)
        {
            Vector3 position = Vector3.Lerp(transform.position, m_Hitpoint, MOVE_SPEED * Time.fixedDeltaTime);
            MoveToWorld(position);

            position = transform.position;
            position.z = Mathf.SmoothDamp(transform.position.z, ZOOM_TARGET_Z, 
                ref m_ZoomVelocity, 0.3f);
            transform.position = position;

            if (Mathf.Abs(transform.position.z - ZOOM_TARGET_Z) < ZOOM_THRESHOLD)
            {
                if (null != OnClicked)
                {
                    OnClicked(m_Coordinate);
                }
            }
        }
    }

    /// <summary>
    /// Only records the target and the callback; the move itself happens in Update. A new call
    /// replaces a pending callback.
    /// </summary>
    public void SwitchKingdom(Vector2 worldPoint, Action callback = null)
    {
        m_NewCenter = worldPoint;

        m_SwitchCallback = callback;

        m_CameraState = CameraState.SWITCHING;
    }

    /// <summary>
    /// Returns Vector3.zero when the ray runs parallel to the plane or points away from it.
    /// </summary>
    public Vector3 GetWorldHitPoint(Vector3 screenPosition)
    {
        float distToPlane;
        Ray ray = GetComponent<Camera>().ScreenPointToRay(screenPosition);
        if (MiniMapPlane.Raycast(ray, out distToPlane))
        {
            return ray.GetPoint(distToPlane);
        }

        return Vector3.zero;
    }
}
