using UnityEngine;

/// <summary>
/// Drag-and-drop item whose picture lands on the surface it is dropped on: the surface's texture
/// is built from DragImagePath plus the name of the item's texture (or takes the item's texture).
/// While dragged the item is drawn in front; ResetDropItem puts it back where the drag started,
/// ClearCurrentTexture takes the picture off the last surface again.
/// </summary>
public class UIDragDropItemEx : UIDragDropItem
{
    /// <summary>
    /// Depth added to the item's widgets while it is dragged, so it is drawn above the slots.
    /// </summary>
    private const int DRAG_DEPTH = 100;

    private Transform _startParent;
    private Vector3 _startPosition;
    private UITexture _lastSurfaceTexture;
    private bool _broughtForward;

    /// <summary>
    /// Resources folder of the pictures put on a surface; empty to take the item's own texture.
    /// </summary>
    protected virtual string DragImagePath
    {
        get { return string.Empty; }
    }

    /// <summary>
    /// When true a dropped copy stays on the surface as a new item; when false only the
    /// surface's picture changes.
    /// </summary>
    protected virtual bool GenerateNewSurface
    {
        get { return true; }
    }

    protected override void OnDragDropStart()
    {
        _startParent = transform.parent;
        _startPosition = transform.localPosition;
        BringForward();
        base.OnDragDropStart();
    }

    protected override void OnDragDropRelease(GameObject surface)
    {
        if (surface != null)
        {
            UITexture own = GetComponentInChildren<UITexture>(true);
            UITexture target = surface.GetComponentInChildren<UITexture>(true);
            if (own != null && target != null && target != own)
            {
                if (GenerateNewSurface)
                {
                    GameObject copy = NGUITools.AddChild(surface, gameObject);
                    copy.transform.localPosition = Vector3.zero;
                }
                else if (!string.IsNullOrEmpty(DragImagePath) && own.mainTexture != null)
                {
                    BuilderFactory.Instance.HandyBuild(target, DragImagePath + own.mainTexture.name, null, true, false, string.Empty);
                }
                else
                {
                    target.mainTexture = own.mainTexture;
                }
                _lastSurfaceTexture = target;
            }
        }
        base.OnDragDropRelease(surface);
    }

    /// <summary>
    /// Puts the item back where the drag started.
    /// </summary>
    protected void ResetDropItem()
    {
        if (_startParent != null)
        {
            transform.parent = _startParent;
        }
        transform.localPosition = _startPosition;
    }

    /// <summary>
    /// Takes the picture off the surface of the last drop; with showItem the item itself is shown
    /// again.
    /// </summary>
    protected void ClearCurrentTexture(bool showItem)
    {
        if (_lastSurfaceTexture != null)
        {
            _lastSurfaceTexture.mainTexture = null;
            _lastSurfaceTexture = null;
        }
        if (showItem)
        {
            EnableGeneratedObject(gameObject);
        }
    }

    /// <summary>
    /// Draws the item at its own depth again after the drag.
    /// </summary>
    protected void BringBackward()
    {
        if (!_broughtForward)
        {
            return;
        }
        _broughtForward = false;
        UIWidget[] widgets = GetComponentsInChildren<UIWidget>(true);
        for (int i = 0; i < widgets.Length; i++)
        {
            widgets[i].depth -= DRAG_DEPTH;
        }
    }

    protected void EnableGeneratedObject(GameObject go)
    {
        NGUITools.SetActive(go, true);
    }

    private void BringForward()
    {
        if (_broughtForward)
        {
            return;
        }
        _broughtForward = true;
        UIWidget[] widgets = GetComponentsInChildren<UIWidget>(true);
        for (int i = 0; i < widgets.Length; i++)
        {
            widgets[i].depth += DRAG_DEPTH;
        }
    }
}
