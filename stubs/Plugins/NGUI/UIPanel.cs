// Replacement for the NGUI widget library: UIPanel, the area that shows a group of widgets: an
// alpha and depth for all of them and an optional clip rectangle that scroll views move over.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth = 0;
	[SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] Vector2 mClipSoftness = new Vector2(4f, 4f);
	[SerializeField] Vector2 mClipOffset = Vector2.zero;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	/// <summary>Alpha as drawn: this panel's times the panels above it.</summary>
	public float finalAlpha
	{
		get
		{
			UIPanel parent = cachedTransform.parent != null ? Find(cachedTransform.parent) : null;
			return parent != null ? mAlpha * parent.finalAlpha : mAlpha;
		}
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	/// <summary>Whether widgets outside the clip rectangle are hidden.</summary>
	public bool hasClipping
	{
		get { return mClipping == UIDrawCall.Clipping.SoftClip || mClipping == UIDrawCall.Clipping.TextureMask; }
	}

	/// <summary>Whether the panel has a rectangle of its own (clipping or constraining).</summary>
	public bool hasRect
	{
		get { return mClipping != UIDrawCall.Clipping.None; }
	}

	/// <summary>Clip rectangle before the offset: centre x, y and size z, w.</summary>
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	/// <summary>Shift of the clip rectangle; a scroll view moves it against the panel's position.</summary>
	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	public Vector2 clipSoftness
	{
		get { return mClipSoftness; }
		set { mClipSoftness = value; }
	}

	/// <summary>The shown rectangle in the panel's space: centre x, y and size z, w. Without a
	/// rectangle of its own it is the screen, in UI units.</summary>
	public Vector4 finalClipRegion
	{
		get
		{
			if (hasRect)
				return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
			Vector2 size = GetViewSize();
			return new Vector4(mClipOffset.x, mClipOffset.y, size.x, size.y);
		}
	}

	Vector2 GetViewSize()
	{
		UIRoot r = root;
		if (r != null) return new Vector2(r.activeWidth, r.activeHeight);
		return new Vector2(Screen.width, Screen.height);
	}

	public float width { get { return finalClipRegion.z; } }

	public float height { get { return finalClipRegion.w; } }

	/// <summary>Sets the shown rectangle from its bottom-left corner and size, in the panel's space.</summary>
	public void SetRect(float x, float y, float width, float height)
	{
		mClipRange = new Vector4(x + width * 0.5f - mClipOffset.x, y + height * 0.5f - mClipOffset.y, width, height);
		if (mClipping == UIDrawCall.Clipping.None) mClipping = UIDrawCall.Clipping.ConstrainButDontClip;
	}

	/// <summary>Corners of the shown rectangle in the panel's space: bottom-left, top-left, top-right, bottom-right.</summary>
	public Vector3[] localCorners
	{
		get
		{
			Vector4 cr = finalClipRegion;
			float x0 = cr.x - cr.z * 0.5f;
			float y0 = cr.y - cr.w * 0.5f;
			float x1 = x0 + cr.z;
			float y1 = y0 + cr.w;
			return new Vector3[]
			{
				new Vector3(x0, y0, 0f),
				new Vector3(x0, y1, 0f),
				new Vector3(x1, y1, 0f),
				new Vector3(x1, y0, 0f),
			};
		}
	}

	/// <summary>Corners of the shown rectangle in world space: bottom-left, top-left, top-right, bottom-right.</summary>
	public Vector3[] worldCorners
	{
		get
		{
			Vector3[] c = localCorners;
			Transform t = cachedTransform;
			for (int i = 0; i < 4; ++i) c[i] = t.TransformPoint(c[i]);
			return c;
		}
	}

	public override Vector3[] GetSides(Transform relativeTo)
	{
		Vector3[] c = worldCorners;
		Vector3[] s = new Vector3[]
		{
			Vector3.Lerp(c[0], c[1], 0.5f),
			Vector3.Lerp(c[1], c[2], 0.5f),
			Vector3.Lerp(c[2], c[3], 0.5f),
			Vector3.Lerp(c[3], c[0], 0.5f),
		};
		if (relativeTo != null)
			for (int i = 0; i < 4; ++i) s[i] = relativeTo.InverseTransformPoint(s[i]);
		return s;
	}

	/// <summary>The UIRoot above this panel.</summary>
	public UIRoot root
	{
		get { return UIRoot.Find(cachedTransform); }
	}

	/// <summary>Whether the widget lies (at least partly) inside the shown rectangle.</summary>
	public bool IsVisible(UIWidget w)
	{
		if (!hasClipping) return true;
		Vector3[] wc = w.worldCorners;
		Transform t = cachedTransform;
		Vector4 cr = finalClipRegion;
		float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
		for (int i = 0; i < 4; ++i)
		{
			Vector3 p = t.InverseTransformPoint(wc[i]);
			minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
			minY = Mathf.Min(minY, p.y); maxY = Mathf.Max(maxY, p.y);
		}
		float hx = cr.z * 0.5f, hy = cr.w * 0.5f;
		return maxX > cr.x - hx && minX < cr.x + hx && maxY > cr.y - hy && minY < cr.y + hy;
	}

	/// <summary>The offset that brings content spanning min..max (panel space) back into the shown
	/// rectangle less its softness: content smaller than the rectangle is pushed inside it, larger
	/// content is moved so it leaves no gap (at the top first, then at the left).</summary>
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		Vector4 cr = finalClipRegion;
		float hx = cr.z * 0.5f, hy = cr.w * 0.5f;
		Vector2 soft = mClipping == UIDrawCall.Clipping.SoftClip ? mClipSoftness : Vector2.zero;
		Vector3 offset = Vector3.zero;
		offset.x = ConstrainAxis(min.x, max.x, cr.x - hx + soft.x, cr.x + hx - soft.x, false);
		offset.y = ConstrainAxis(min.y, max.y, cr.y - hy + soft.y, cr.y + hy - soft.y, true);
		return offset;
	}

	static float ConstrainAxis(float min, float max, float viewMin, float viewMax, bool fromMax)
	{
		if (max - min <= viewMax - viewMin)
		{
			if (min < viewMin) return viewMin - min;
			if (max > viewMax) return viewMax - max;
			return 0f;
		}
		if (fromMax)
		{
			if (max < viewMax) return viewMax - max;
			if (min > viewMin) return viewMin - min;
			return 0f;
		}
		if (min > viewMin) return viewMin - min;
		if (max < viewMax) return viewMax - max;
		return 0f;
	}

	/// <summary>Marks every widget of the panel as changed (to be redrawn).</summary>
	public void Invalidate(bool includeChildren)
	{
		foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true))
		{
			if (includeChildren || Find(w.cachedTransform) == this) w.MarkAsChanged();
		}
	}

	/// <summary>The panel that shows what sits under t: the nearest one up from t.</summary>
	public static UIPanel Find(Transform t)
	{
		for (; t != null; t = t.parent)
		{
			UIPanel p = t.GetComponent<UIPanel>();
			if (p != null) return p;
		}
		return null;
	}

	protected override void OnAnchor()
	{
		if (!hasRect) return;
		Transform t = cachedTransform;
		Vector3 pos = t.localPosition;
		Vector4 cr = finalClipRegion;
		float left = pos.x + cr.x - cr.z * 0.5f, right = pos.x + cr.x + cr.z * 0.5f;
		float bottom = pos.y + cr.y - cr.w * 0.5f, top = pos.y + cr.y + cr.w * 0.5f;
		left = AnchorPosition(leftAnchor, true, left);
		right = AnchorPosition(rightAnchor, true, right);
		bottom = AnchorPosition(bottomAnchor, false, bottom);
		top = AnchorPosition(topAnchor, false, top);
		SetRect(left - pos.x, bottom - pos.y, right - left, top - bottom);
	}
}
