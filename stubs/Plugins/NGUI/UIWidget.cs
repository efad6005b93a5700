// Replacement for the NGUI widget library: UIWidget, a rectangle of a given size placed around its
// transform by a pivot, with a colour, an alpha and a depth; the base of labels, sprites and textures.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	protected UIPanel mPanel;

	public Color color
	{
		get { return mColor; }
		set
		{
			if (mColor != value)
			{
				mColor = value;
				MarkAsChanged();
			}
		}
	}

	public override float alpha
	{
		get { return mColor.a; }
		set
		{
			if (mColor.a != value)
			{
				mColor.a = value;
				MarkAsChanged();
			}
		}
	}

	/// <summary>Alpha as drawn: the widget's own times its panel's.</summary>
	public float finalAlpha
	{
		get
		{
			UIPanel p = panel;
			return p != null ? mColor.a * p.finalAlpha : mColor.a;
		}
	}

	public int depth
	{
		get { return mDepth; }
		set
		{
			if (mDepth != value)
			{
				mDepth = value;
				MarkAsChanged();
			}
		}
	}

	public virtual int width
	{
		get { return mWidth; }
		set { SetSize(value, mHeight); }
	}

	public virtual int height
	{
		get { return mHeight; }
		set { SetSize(mWidth, value); }
	}

	protected void SetSize(int w, int h)
	{
		w = Mathf.Max(w, minWidth);
		h = Mathf.Max(h, minHeight);
		if (w == mWidth && h == mHeight) return;
		mWidth = w;
		mHeight = h;
		OnSizeChanged();
		MarkAsChanged();
	}

	protected virtual int minWidth { get { return 2; } }

	protected virtual int minHeight { get { return 2; } }

	/// <summary>Width and height.</summary>
	public Vector2 localSize
	{
		get { return new Vector2(mWidth, mHeight); }
	}

	/// <summary>Changing the pivot keeps the widget where it is on screen.</summary>
	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot == value) return;
			Vector3 before = worldCorners[0];
			mPivot = value;
			Vector3 after = worldCorners[0];
			Transform t = cachedTransform;
			t.position = t.position + before - after;
			MarkAsChanged();
		}
	}

	/// <summary>Where the transform sits in the rectangle: (0,0) bottom-left to (1,1) top-right.</summary>
	public Vector2 pivotOffset
	{
		get { return GetPivotOffset(mPivot); }
	}

	public static Vector2 GetPivotOffset(Pivot pv)
	{
		Vector2 v = Vector2.zero;
		if (pv == Pivot.Top || pv == Pivot.Center || pv == Pivot.Bottom) v.x = 0.5f;
		else if (pv == Pivot.TopRight || pv == Pivot.Right || pv == Pivot.BottomRight) v.x = 1f;
		if (pv == Pivot.Left || pv == Pivot.Center || pv == Pivot.Right) v.y = 0.5f;
		else if (pv == Pivot.TopLeft || pv == Pivot.Top || pv == Pivot.TopRight) v.y = 1f;
		return v;
	}

	/// <summary>Places and sizes the widget to the rectangle (bottom-left corner and size) in its parent's space.</summary>
	public void SetRect(float x, float y, float width, float height)
	{
		Transform t = cachedTransform;
		Vector3 scale = t.localScale;
		float sx = scale.x != 0f ? scale.x : 1f;
		float sy = scale.y != 0f ? scale.y : 1f;
		SetSize(Mathf.RoundToInt(width / sx), Mathf.RoundToInt(height / sy));
		Vector2 po = pivotOffset;
		t.localPosition = new Vector3(x + po.x * width, y + po.y * height, t.localPosition.z);
	}

	/// <summary>Corners in the widget's own space: bottom-left, top-left, top-right, bottom-right.</summary>
	public virtual Vector3[] localCorners
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * mWidth;
			float y0 = -po.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new Vector3[]
			{
				new Vector3(x0, y0, 0f),
				new Vector3(x0, y1, 0f),
				new Vector3(x1, y1, 0f),
				new Vector3(x1, y0, 0f),
			};
		}
	}

	/// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
	public virtual Vector3[] worldCorners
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

	/// <summary>The panel that draws this widget: the nearest one up the hierarchy.</summary>
	public UIPanel panel
	{
		get
		{
			if (mPanel == null || !cachedTransform.IsChildOf(mPanel.transform))
				mPanel = UIPanel.Find(cachedTransform);
			return mPanel;
		}
		set { mPanel = value; }
	}

	/// <summary>Shown: enabled, active, not fully transparent and inside its panel's clip area.</summary>
	public bool isVisible
	{
		get
		{
			if (!enabled || !cachedGameObject.activeInHierarchy) return false;
			if (finalAlpha < 0.001f) return false;
			UIPanel p = panel;
			return p == null || p.IsVisible(this);
		}
	}

	/// <summary>Set when something drawn changed; cleared by whoever redraws.</summary>
	public bool hasChanged;

	public virtual void MarkAsChanged()
	{
		hasChanged = true;
	}

	protected virtual void OnSizeChanged() { }

	/// <summary>Makes an attached BoxCollider cover the widget.</summary>
	public void ResizeCollider()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null) return;
		Vector3[] c = localCorners;
		box.center = Vector3.Lerp(c[0], c[2], 0.5f);
		box.size = new Vector3(mWidth, mHeight, box.size.z);
	}

	/// <summary>Sizes the widget to its content's natural size; plain widgets have none.</summary>
	public virtual void MakePixelPerfect()
	{
		Transform t = cachedTransform;
		Vector3 pos = t.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		pos.z = Mathf.Round(pos.z);
		t.localPosition = pos;
	}

	protected override void OnAnchor()
	{
		Transform t = cachedTransform;
		Vector3[] c = localCorners;
		Vector3 pos = t.localPosition;
		Vector3 scale = t.localScale;
		float left = pos.x + c[0].x * scale.x;
		float right = pos.x + c[2].x * scale.x;
		float bottom = pos.y + c[0].y * scale.y;
		float top = pos.y + c[2].y * scale.y;

		left = AnchorPosition(leftAnchor, true, left);
		right = AnchorPosition(rightAnchor, true, right);
		bottom = AnchorPosition(bottomAnchor, false, bottom);
		top = AnchorPosition(topAnchor, false, top);

		float sx = scale.x != 0f ? scale.x : 1f;
		float sy = scale.y != 0f ? scale.y : 1f;
		int w = Mathf.RoundToInt((right - left) / sx);
		int h = Mathf.RoundToInt((top - bottom) / sy);
		SetSize(w, h);
		Vector2 po = pivotOffset;
		Vector3 np = new Vector3(Mathf.Lerp(left, right, po.x), Mathf.Lerp(bottom, top, po.y), pos.z);
		if (np != pos) t.localPosition = np;
	}

	protected virtual void OnEnable()
	{
		mPanel = null;
		MarkAsChanged();
	}

	protected virtual void OnDisable()
	{
		mPanel = null;
	}

	protected virtual void Start()
	{
		UpdateAnchors();
	}
}
