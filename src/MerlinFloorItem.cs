/*
 * Holds the widgets of one tower floor: door and top-floor visibility taken from the player's
 * tower level, a horizontal fit to the panel, and helpers that set or tween alpha, scale and
 * position on the root panel and widget. MerlinFloorAnimation creates these items and uses MoveTo
 * to scroll them.
 */
using UnityEngine;

public class MerlinFloorItem : MonoBehaviour
{
    [SerializeField]
    protected UIWidget _rootFitHorizonal;
    [SerializeField]
    protected UIPanel _rootPanel;
    [SerializeField]
    protected UIWidget _rootWidget;
    [SerializeField]
    protected GameObject _rootDoor;
    [SerializeField]
    protected GameObject _rootTopMostFloor;
    protected float _roomXRange;

    public float RoomXRange
    {
        get { return _roomXRange; }
    }

    public Vector3 DoorPosition
    {
        get { return _rootDoor.transform.position; }
    }

    #region Setter

    public void SetRoom(UserMerlinTowerData merlinTowerData)
    {
        // The door stays closed when the data or its current tower entry is null; in that case the
        // top-floor marker is left as it was.
        bool isOpenDoor = false;
        if (merlinTowerData != null)
        {
            var currentTowerMain = merlinTowerData.CurrentTowerMainInfo;
            if (currentTowerMain != null)
            {
                // The door opens on any level above 1.
                if (currentTowerMain.Level > 1)
                {
                    isOpenDoor = true;
                }
                var nextTowerMain = ConfigManager.inst.DB_MagicTowerMain.GetDataWithLevel(currentTowerMain.Level + 1);
                // The top-floor marker shows when the config has no entry for the next level.
                _rootTopMostFloor.SetActive(nextTowerMain == null);
            }
        }
        _rootDoor.SetActive(isOpenDoor);
    }

    public void FitHorizonal()
    {
        var corners = _rootPanel.GetSides(_rootFitHorizonal.transform);
        // Panel width is the x difference between sides 2 and 0 returned by GetSides.
        float width = corners[2].x - corners[0].x;
        // Uniform scale makes the widget fill the panel width; for example, a 1080 panel and a 720
        // widget give 1.5 and a room range of 720, which is the widget's unscaled width.
        float scale = width / _rootFitHorizonal.width;
        _rootFitHorizonal.transform.localScale = new Vector3(scale, scale, 1.0f);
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

    #endregion Setter

    #region VisualFunction

    public void SetAlpha(float alpha)
    {
        _rootPanel.alpha = alpha;
    }

    public void AlphaTo(float fromAlpha, float toAlpha, float duration)
    {
        // The start value is applied at once and the tween runs from there to the target; ScaleTo
        // and MoveTo follow the same order.
        SetAlpha(fromAlpha);
        TweenAlpha.Begin(_rootPanel.gameObject, duration, toAlpha, 0.0f);
    }

    public void SetScale(float scale)
    {
        _rootWidget.transform.localScale = new Vector3(scale, scale, 1.0f);
    }

    public void ScaleTo(float fromScale, float toScale, float duration)
    {
        SetScale(fromScale);
        Vector3 largeScale = new Vector3(toScale, toScale, 1.0f);
        TweenScale.Begin(_rootWidget.gameObject, duration, largeScale);
    }

    public void SetPosition(float xPosition, float yPosition)
    {
        Vector3 position = _rootWidget.transform.localPosition;
        position.x = xPosition;
        position.y = yPosition;
        _rootWidget.transform.localPosition = position;
    }

    public void MoveTo(float xPosition, float yPosition, float tXPosition, float tYPosition, float duration)
    {
        // Only x and y are changed; the current z is kept for both the start and the tween target.
        SetPosition(xPosition, yPosition);
        Vector3 position = _rootWidget.transform.localPosition;
        position.x = tXPosition;
        position.y = tYPosition;
        TweenPosition.Begin(_rootWidget.gameObject, duration, position);
    }

    #endregion VisualFunction
}
