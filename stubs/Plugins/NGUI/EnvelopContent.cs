// Replacement for the NGUI widget library: EnvelopContent, sizes the widget on its object to wrap
// the widgets under a target, with padding.
using UnityEngine;

public class EnvelopContent : MonoBehaviour
{
	/// <summary>Root of the content to wrap.</summary>
	public Transform targetRoot;
	public int padLeft = 0;
	public int padRight = 0;
	public int padBottom = 0;
	public int padTop = 0;

	/// <summary>Leaves inactive content out.</summary>
	public bool ignoreDisabled = true;

	void Start()
	{
		Execute();
	}

	/// <summary>Fits the widget around the content now.</summary>
	public void Execute()
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w == null || targetRoot == null || targetRoot == transform) return;
		Transform parent = transform.parent;
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(parent != null ? parent : transform, targetRoot, !ignoreDisabled);
		float x0 = b.min.x - padLeft;
		float y0 = b.min.y - padBottom;
		float x1 = b.max.x + padRight;
		float y1 = b.max.y + padTop;
		w.SetRect(x0, y0, x1 - x0, y1 - y0);
	}
}
