// Replacement for the NGUI widget library: UIAnchor (legacy), keeps its object at a side or corner
// of what the UI camera sees.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center,
	}

	public Camera uiCamera;
	public Side side = Side.Center;

	/// <summary>Extra offset as a share of the view (0.1 = a tenth of its width or height).</summary>
	public Vector2 relativeOffset = Vector2.zero;

	void Update()
	{
		if (uiCamera == null) return;
		float x = 0.5f, y = 0.5f;
		if (side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft) x = 0f;
		else if (side == Side.TopRight || side == Side.Right || side == Side.BottomRight) x = 1f;
		if (side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight) y = 0f;
		else if (side == Side.TopLeft || side == Side.Top || side == Side.TopRight) y = 1f;
		Vector3 depth = uiCamera.WorldToViewportPoint(transform.position);
		Vector3 v = uiCamera.ViewportToWorldPoint(new Vector3(x + relativeOffset.x, y + relativeOffset.y, depth.z));
		if (transform.position != v) transform.position = v;
	}
}
