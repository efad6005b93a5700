// Replacement for the NGUI widget library: NGUIMath, the bounds of the widgets under a transform.
using UnityEngine;

public static class NGUIMath
{
	/// <summary>Bounds of the widgets under trans (itself included), in trans's own space.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		return CalculateRelativeWidgetBounds(trans, trans, false);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform trans, bool considerInactive)
	{
		return CalculateRelativeWidgetBounds(trans, trans, considerInactive);
	}

	/// <summary>Bounds of the widgets under content, in relativeTo's space.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		return CalculateRelativeWidgetBounds(relativeTo, content, false);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
	{
		if (content == null || relativeTo == null) return new Bounds(Vector3.zero, Vector3.zero);
		bool any = false;
		Vector3 min = Vector3.zero, max = Vector3.zero;
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>(considerInactive))
		{
			if (!considerInactive && (!w.enabled || !w.gameObject.activeInHierarchy)) continue;
			Vector3[] corners = w.worldCorners;
			for (int i = 0; i < 4; ++i)
			{
				Vector3 p = relativeTo.InverseTransformPoint(corners[i]);
				if (!any)
				{
					min = p;
					max = p;
					any = true;
				}
				else
				{
					min = Vector3.Min(min, p);
					max = Vector3.Max(max, p);
				}
			}
		}
		if (!any) return new Bounds(Vector3.zero, Vector3.zero);
		Bounds b = new Bounds(min, Vector3.zero);
		b.Encapsulate(max);
		return b;
	}

	/// <summary>Bounds of the widgets under trans, in world space.</summary>
	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
	{
		if (trans == null) return new Bounds(Vector3.zero, Vector3.zero);
		bool any = false;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			Vector3[] corners = w.worldCorners;
			for (int i = 0; i < 4; ++i)
			{
				if (!any)
				{
					b = new Bounds(corners[i], Vector3.zero);
					any = true;
				}
				else b.Encapsulate(corners[i]);
			}
		}
		return b;
	}
}
