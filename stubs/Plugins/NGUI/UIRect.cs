// Replacement for the NGUI widget library: UIRect, the common base of widgets and panels: a
// rectangle with an alpha and four edge anchors that follow a target.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	/// <summary>One edge's anchor: a point between the target's opposite sides (relative 0..1) plus pixels.</summary>
	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public AnchorPoint() { }

		public AnchorPoint(float relative) { this.relative = relative; }

		public void Set(float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}

		public void Set(Transform target, float relative, float absolute)
		{
			this.target = target;
			Set(relative, absolute);
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	Transform mTrans;
	GameObject mGo;

	public Transform cachedTransform
	{
		get
		{
			if (mTrans == null) mTrans = transform;
			return mTrans;
		}
	}

	public GameObject cachedGameObject
	{
		get
		{
			if (mGo == null) mGo = gameObject;
			return mGo;
		}
	}

	/// <summary>The nearest rectangle above this one in the hierarchy (null when there is none).</summary>
	public UIRect parent
	{
		get
		{
			for (Transform t = cachedTransform.parent; t != null; t = t.parent)
			{
				UIRect rect = t.GetComponent<UIRect>();
				if (rect != null) return rect;
			}
			return null;
		}
	}

	public abstract float alpha { get; set; }

	/// <summary>Whether any edge follows a target.</summary>
	public bool isAnchored
	{
		get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
	}

	/// <summary>The four side midpoints (left, top, right, bottom), in relativeTo's space (world when null).</summary>
	public abstract Vector3[] GetSides(Transform relativeTo);

	/// <summary>Moves the edges to where their anchors say.</summary>
	public void UpdateAnchors()
	{
		if (isAnchored) OnAnchor();
	}

	protected virtual void OnAnchor() { }

	/// <summary>Where an anchor's point lies along one axis of the parent's space.</summary>
	protected float AnchorPosition(AnchorPoint anchor, bool horizontal, float current)
	{
		if (anchor.target == null) return current;
		Transform parent = cachedTransform.parent;
		Vector3[] sides = GetTargetSides(anchor.target, parent);
		float a, b;
		if (horizontal) { a = sides[0].x; b = sides[2].x; }
		else { a = sides[3].y; b = sides[1].y; }
		return Mathf.Lerp(a, b, anchor.relative) + anchor.absolute;
	}

	static Vector3[] GetTargetSides(Transform target, Transform relativeTo)
	{
		UIRect rect = target.GetComponent<UIRect>();
		if (rect != null) return rect.GetSides(relativeTo);
		Vector3 p = relativeTo != null ? relativeTo.InverseTransformPoint(target.position) : target.position;
		return new Vector3[] { p, p, p, p };
	}

	protected virtual void Awake() { }

	protected virtual void Update()
	{
		UpdateAnchors();
		OnUpdate();
	}

	/// <summary>Runs every frame after the anchors are updated.</summary>
	protected virtual void OnUpdate() { }
}
