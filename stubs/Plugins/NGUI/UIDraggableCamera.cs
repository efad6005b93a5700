// Replacement for the NGUI widget library: UIDraggableCamera, a camera moved by drags (passed on by
// UIDragCamera): the view follows the finger, so the camera moves against the drag.
using UnityEngine;

public class UIDraggableCamera : MonoBehaviour
{
	/// <summary>Movement per unit of drag on each axis (0 locks the axis).</summary>
	public Vector2 scale = Vector2.one;

	bool mPressed;

	public void Press(bool isPressed)
	{
		mPressed = isPressed && enabled;
	}

	public void Drag(Vector2 delta)
	{
		if (!mPressed || !enabled) return;
		Vector3 offset = new Vector3(delta.x * scale.x, delta.y * scale.y, 0f);
		transform.localPosition = transform.localPosition - offset;
	}
}
