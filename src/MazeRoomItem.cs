/*
 * Holds one room's visuals: door markers, a panel for fading, a widget for position and scale
 * tweens, a shake root and a ground anchor. SetRoom toggles each door from the room's neighbours.
 * FitHorizonal sizes the content to the panel width. The Set and To helpers snap a value and then
 * start an NGUI tween toward the target.
 */
using UnityEngine;

public class MazeRoomItem : MonoBehaviour
{
    [SerializeField]
    protected UIWidget _rootFitHorizonal;
    [SerializeField]
    protected GameObject _rootLeftDoor;
    [SerializeField]
    protected GameObject _rootRightDoor;
    [SerializeField]
    protected GameObject _rootForwardDoor;
    [SerializeField]
    protected UIPanel _rootPanel;
    [SerializeField]
    protected UIWidget _rootWidget;
    [SerializeField]
    protected GameObject _rootShake;
    [SerializeField]
    protected Transform _leftDoorTransform;
    [SerializeField]
    protected Transform _rightDoorTransform;
	[SerializeField]
    protected Transform _rootGround;

    /// <summary>
    /// Horizontal slide distance for the side scrolls; zero until FitHorizonal runs.
    /// </summary>
    protected float _roomXRange;

    public Vector3 LeftDoorPosition
    {
        get
        {
            return _leftDoorTransform.position;
        }
    }

    public Vector3 RightDoorPosition
    {
        get
        {
            return _rightDoorTransform.position;
        }
    }

    public float RoomXRange
    {
        get
        {
            return _roomXRange;
        }
    }

	public Transform GetRoomGroundTransform()
    {
        return _rootGround;
    }

    public Transform GetShakeRoot()
    {
        return _rootShake.transform;
    }

    /// <summary>
    /// Plays the named clip on the shake root if it has an Animation component; otherwise nothing
    /// happens.
    /// </summary>
    public void Shake()
    {
        Animation shakeAnimation = _rootShake.GetComponent<Animation>();
        if (shakeAnimation)
        {
            shakeAnimation.Play("MazeRoomShakeAnimation");
        }
    }

    public void SmallShakeRoom()
    {
        Animation shakeAnimation = _rootShake.GetComponent<Animation>();
        if (shakeAnimation)
        {
            shakeAnimation.Play("MazeRoomShakeAnimation_Small");
        }
    }

    /// <summary>
    /// A null room hides all three doors; there is no backward door here.
    /// </summary>
    public void SetRoom(Room room)
    {
        _rootLeftDoor.SetActive(room != null && room.LeftRoom != null);
        _rootRightDoor.SetActive(room != null && room.RightRoom != null);
        _rootForwardDoor.SetActive(room != null && room.ForwardRoom != null);
    }

    /// <summary>
    /// Scales the content evenly so its width matches the panel's, with sides[0] and sides[2] as
    /// the left and right edges. RoomXRange then equals the widget width. For example, a panel
    /// width of 1280 and a widget width of 640 give scale 2 and a range of 1280 / 2 = 640.
    /// </summary>
    public void FitHorizonal()
    {
        var sides = _rootPanel.GetSides(_rootFitHorizonal.transform);
        float width = sides[2].x - sides[0].x;
        float scale = width / _rootFitHorizonal.width;
        _rootFitHorizonal.transform.localScale = new Vector3(scale, scale, 1);
        _roomXRange = width / scale;
    }

    public UIPanel GetRootPanel()
    {
        return _rootPanel;
    }
    public UIWidget GetRootWidget()
    {
        return _rootWidget;
    }

    public void SetAlpha(float alpha)
    {
        _rootPanel.alpha = alpha;
    }

    /// <summary>
    /// Sets the start value first so the tween always runs from fromAlpha, whatever the panel
    /// showed before.
    /// </summary>
    public void AlphaTo(float fromAlpha, float toAlpha, float duration)
    {
        SetAlpha(fromAlpha);
        TweenAlpha.Begin(_rootPanel.gameObject, duration, toAlpha);
    }

    public void SetScale(float scale)
    {
        _rootWidget.transform.localScale = new Vector3(scale, scale, 1);
    }

    public void ScaleTo(float fromScale, float toScale, float duration)
    {
        SetScale(fromScale);
        var tScale = new Vector3(toScale, toScale, 1);
        TweenScale.Begin(_rootWidget.gameObject, duration, tScale);
    }

    /// <summary>
    /// Keeps the current z and changes only x and y.
    /// </summary>
    public void SetPosition(float xPosition, float yPosition)
    {
        Vector3 position = _rootWidget.transform.localPosition;
        position.x = xPosition;
        position.y = yPosition;
        _rootWidget.transform.localPosition = position;
    }

    /// <summary>
    /// Snaps to the start point, then tweens to the target with z kept from the current position.
    /// </summary>
    public void MoveTo(float xPosition, float yPosition, float tXPosition, float tYPosition, float duration)
    {
        SetPosition(xPosition, yPosition);
        Vector3 position = _rootWidget.transform.localPosition;
        position.x = tXPosition;
        position.y = tYPosition;
        TweenPosition.Begin(_rootWidget.gameObject, duration, position);
    }
}
