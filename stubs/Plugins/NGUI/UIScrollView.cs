// Replacement for the NGUI widget library: UIScrollView, moves the content of its panel (the
// panel's transform, with the clip offset moved back so the shown area stays put) as the user
// drags, with momentum after release, and keeps the content within the panel's area.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
	}

	public Movement movement = Movement.Horizontal;

	/// <summary>Brings the content back inside the panel when a drag or momentum takes it out.</summary>
	public bool restrictWithinPanel = true;

	/// <summary>Ignores drags when the content fits in the panel.</summary>
	public bool disableDragIfFits = false;

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;
	public OnDragNotification onMomentumMove;
	public OnDragNotification onStoppedMoving;

	/// <summary>Movement per frame carried on after a drag is released.</summary>
	public Vector3 currentMomentum = Vector3.zero;

	UIPanel mPanel;
	Bounds mBounds;
	bool mCalculatedBounds;
	bool mPressed;
	bool mDragStarted;
	bool mMoving;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	public bool isDragging
	{
		get { return mPressed && mDragStarted; }
	}

	/// <summary>Bounds of the content, in the panel's space.</summary>
	public Bounds bounds
	{
		get
		{
			if (!mCalculatedBounds)
			{
				mCalculatedBounds = true;
				mBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
			}
			return mBounds;
		}
	}

	public bool canMoveHorizontally
	{
		get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; }
	}

	public bool canMoveVertically
	{
		get { return movement == Movement.Vertical || movement == Movement.Unrestricted; }
	}

	Vector2 viewSize
	{
		get
		{
			UIPanel p = panel;
			if (p == null) return Vector2.zero;
			Vector4 cr = p.finalClipRegion;
			Vector2 soft = p.clipping == UIDrawCall.Clipping.SoftClip ? p.clipSoftness : Vector2.zero;
			return new Vector2(cr.z - soft.x * 2f, cr.w - soft.y * 2f);
		}
	}

	/// <summary>Whether the content is wider than the panel's area.</summary>
	public virtual bool shouldMoveHorizontally
	{
		get { return bounds.size.x > viewSize.x + 0.001f; }
	}

	/// <summary>Whether the content is taller than the panel's area.</summary>
	public virtual bool shouldMoveVertically
	{
		get { return bounds.size.y > viewSize.y + 0.001f; }
	}

	bool shouldMove
	{
		get
		{
			if (!disableDragIfFits) return true;
			return (canMoveHorizontally && shouldMoveHorizontally) || (canMoveVertically && shouldMoveVertically);
		}
	}

	/// <summary>Recomputes the content bounds when next asked.</summary>
	public void InvalidateBounds()
	{
		mCalculatedBounds = false;
	}

	/// <summary>Takes in content changes: the bounds are computed anew.</summary>
	public void UpdatePosition()
	{
		InvalidateBounds();
	}

	/// <summary>Moves the content by the offset, in the panel's space.</summary>
	public virtual void MoveRelative(Vector3 relative)
	{
		transform.localPosition = transform.localPosition + relative;
		UIPanel p = panel;
		if (p != null)
		{
			Vector2 co = p.clipOffset;
			co.x -= relative.x;
			co.y -= relative.y;
			p.clipOffset = co;
		}
	}

	/// <summary>Stops a spring that is moving the panel.</summary>
	public void DisableSpring()
	{
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
	}

	/// <summary>Shows the start of the content: its top (vertical) and left (horizontal) edges at
	/// the panel's, on the axes the view scrolls along.</summary>
	public void ResetPosition()
	{
		InvalidateBounds();
		DisableSpring();
		currentMomentum = Vector3.zero;
		UIPanel p = panel;
		if (p == null) return;
		Bounds b = bounds;
		Vector4 cr = p.finalClipRegion;
		Vector2 soft = p.clipping == UIDrawCall.Clipping.SoftClip ? p.clipSoftness : Vector2.zero;
		Vector3 offset = Vector3.zero;
		if (canMoveHorizontally) offset.x = (cr.x - cr.z * 0.5f + soft.x) - b.min.x;
		if (canMoveVertically) offset.y = (cr.y + cr.w * 0.5f - soft.y) - b.max.y;
		if (offset.sqrMagnitude > 0f)
		{
			MoveRelative(offset);
			InvalidateBounds();
		}
	}

	public bool RestrictWithinBounds(bool instant)
	{
		return RestrictWithinBounds(instant, true, true);
	}

	/// <summary>Brings the content back inside the panel's area on the given axes, at once or with a
	/// spring. On an axis the view scrolls along, content that fits is put at the start. Returns
	/// whether it had to move.</summary>
	public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical)
	{
		UIPanel p = panel;
		if (p == null) return false;
		InvalidateBounds();
		Bounds b = bounds;
		Vector3 constraint = p.CalculateConstrainOffset(b.min, b.max);
		Vector2 view = viewSize;
		Vector4 cr = p.finalClipRegion;
		Vector2 soft = p.clipping == UIDrawCall.Clipping.SoftClip ? p.clipSoftness : Vector2.zero;
		if (canMoveHorizontally && b.size.x <= view.x) constraint.x = (cr.x - cr.z * 0.5f + soft.x) - b.min.x;
		if (canMoveVertically && b.size.y <= view.y) constraint.y = (cr.y + cr.w * 0.5f - soft.y) - b.max.y;
		if (!horizontal) constraint.x = 0f;
		if (!vertical) constraint.y = 0f;
		constraint.z = 0f;
		if (constraint.sqrMagnitude <= 0.1f) return false;
		if (instant)
		{
			MoveRelative(constraint);
			currentMomentum = Vector3.zero;
			InvalidateBounds();
		}
		else
		{
			currentMomentum = Vector3.zero;
			SpringPanel.Begin(gameObject, transform.localPosition + constraint, 13f);
		}
		return true;
	}

	/// <summary>Pointer down on (true) or up from (false) the content.</summary>
	public void Press(bool pressed)
	{
		if (!enabled) return;
		if (pressed)
		{
			mPressed = true;
			mDragStarted = false;
			currentMomentum = Vector3.zero;
			DisableSpring();
			InvalidateBounds();
			return;
		}
		bool wasDragged = mDragStarted;
		mPressed = false;
		mDragStarted = false;
		if (wasDragged)
		{
			// The content is brought back inside first; a listener's own spring (a centring) then takes over.
			bool restricted = restrictWithinPanel && RestrictWithinBounds(false, canMoveHorizontally, canMoveVertically);
			if (onDragFinished != null) onDragFinished();
			if (restricted)
				mMoving = true;
			else if (currentMomentum.sqrMagnitude > 0.0001f)
				mMoving = true;
			else StoppedMoving();
		}
	}

	/// <summary>The pressed pointer moved by delta: the content follows on the axes the view scrolls along.</summary>
	public void Drag(Vector2 delta)
	{
		if (!enabled || !mPressed || !shouldMove) return;
		if (!mDragStarted)
		{
			mDragStarted = true;
			if (onDragStarted != null) onDragStarted();
		}
		Vector3 offset = new Vector3(canMoveHorizontally ? delta.x : 0f, canMoveVertically ? delta.y : 0f, 0f);
		MoveRelative(offset);
		currentMomentum = Vector3.Lerp(currentMomentum, offset, 0.5f);
		mMoving = true;
	}

	void StoppedMoving()
	{
		mMoving = false;
		currentMomentum = Vector3.zero;
		if (onStoppedMoving != null) onStoppedMoving();
	}

	/// <summary>Carries the content on with the momentum after release, slowing down, until it stops.</summary>
	void LateUpdate()
	{
		if (mPressed || !mMoving) return;
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null && sp.enabled) return;
		if (currentMomentum.sqrMagnitude > 0.0001f)
		{
			MoveRelative(currentMomentum);
			currentMomentum *= Mathf.Exp(-9f * Time.deltaTime);
			if (onMomentumMove != null) onMomentumMove();
			if (restrictWithinPanel)
			{
				InvalidateBounds();
				Bounds b = bounds;
				Vector3 c = panel != null ? panel.CalculateConstrainOffset(b.min, b.max) : Vector3.zero;
				if (c.sqrMagnitude > 0.1f)
				{
					currentMomentum = Vector3.zero;
					RestrictWithinBounds(false, canMoveHorizontally, canMoveVertically);
					return;
				}
			}
			return;
		}
		StoppedMoving();
	}

	void OnPress(bool pressed)
	{
		Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		Drag(delta);
	}
}
