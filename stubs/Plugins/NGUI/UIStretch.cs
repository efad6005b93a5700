// Replacement for the NGUI widget library: UIStretch (legacy), sizes its widget (or scales its
// object) to the screen as the UI sees it.
using UnityEngine;

public class UIStretch : MonoBehaviour
{
	public enum Style
	{
		None,
		Horizontal,
		Vertical,
		Both,
	}

	public Camera uiCamera;
	public Style style = Style.None;

	/// <summary>Share of the screen to fill on each axis.</summary>
	public Vector2 relativeSize = Vector2.one;

	void Update()
	{
		if (uiCamera == null || style == Style.None) return;
		UIRoot root = UIRoot.Find(transform);
		Vector2 size = root != null
			? new Vector2(root.activeWidth, root.activeHeight)
			: new Vector2(Screen.width, Screen.height);
		size.x *= relativeSize.x;
		size.y *= relativeSize.y;
		UIWidget w = GetComponent<UIWidget>();
		if (w != null)
		{
			if (style == Style.Horizontal || style == Style.Both) w.width = Mathf.RoundToInt(size.x);
			if (style == Style.Vertical || style == Style.Both) w.height = Mathf.RoundToInt(size.y);
		}
		else
		{
			Vector3 s = transform.localScale;
			if (style == Style.Horizontal || style == Style.Both) s.x = size.x;
			if (style == Style.Vertical || style == Style.Both) s.y = size.y;
			transform.localScale = s;
		}
	}
}
