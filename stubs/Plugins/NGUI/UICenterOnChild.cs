// Replacement for the NGUI widget library: UICenterOnChild, on the content of a scroll view: after
// a drag it springs the scroll view so that the child nearest the panel's centre sits in the centre.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public float springStrength = 8f;

	/// <summary>Raised when the spring has brought the child to the centre.</summary>
	public SpringPanel.OnFinished onFinished;

	/// <summary>Raised when a child is chosen to be centred.</summary>
	public OnCenterCallback onCenter;

	UIScrollView mScrollView;
	GameObject mCenteredObject;

	public GameObject centeredObject
	{
		get { return mCenteredObject; }
	}

	UIScrollView FindScrollView()
	{
		if (mScrollView == null)
		{
			UIPanel p = UIPanel.Find(transform);
			if (p != null)
			{
				mScrollView = p.GetComponent<UIScrollView>();
				if (mScrollView != null)
				{
					mScrollView.onDragFinished -= OnDragFinished;
					mScrollView.onDragFinished += OnDragFinished;
				}
			}
		}
		return mScrollView;
	}

	void Start()
	{
		Recenter();
	}

	void OnDragFinished()
	{
		if (enabled) Recenter();
	}

	static Vector3 PanelCenter(UIPanel panel)
	{
		Vector3[] corners = panel.worldCorners;
		return (corners[2] + corners[0]) * 0.5f;
	}

	/// <summary>Centres the active child nearest to the panel's centre.</summary>
	public void Recenter()
	{
		UIScrollView sv = FindScrollView();
		if (sv == null || sv.panel == null) return;
		Vector3 center = PanelCenter(sv.panel);
		Transform t = transform;
		Transform closest = null;
		float min = float.MaxValue;
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (!child.gameObject.activeInHierarchy) continue;
			float d = (child.position - center).sqrMagnitude;
			if (d < min)
			{
				min = d;
				closest = child;
			}
		}
		CenterOn(closest, center);
	}

	/// <summary>Springs the scroll view so the target sits at the panel's centre.</summary>
	public void CenterOn(Transform target)
	{
		UIScrollView sv = FindScrollView();
		if (sv == null || sv.panel == null) return;
		CenterOn(target, PanelCenter(sv.panel));
	}

	void CenterOn(Transform target, Vector3 panelCenter)
	{
		UIScrollView sv = mScrollView;
		if (target != null && sv != null && sv.panel != null)
		{
			Transform panelTrans = sv.panel.cachedTransform;
			mCenteredObject = target.gameObject;
			Vector3 offset = panelTrans.InverseTransformPoint(target.position) - panelTrans.InverseTransformPoint(panelCenter);
			if (!sv.canMoveHorizontally) offset.x = 0f;
			if (!sv.canMoveVertically) offset.y = 0f;
			offset.z = 0f;
			sv.currentMomentum = Vector3.zero;
			SpringPanel.Begin(sv.panel.cachedGameObject, panelTrans.localPosition - offset, springStrength).onFinished = onFinished;
		}
		else mCenteredObject = null;
		if (onCenter != null) onCenter(mCenteredObject);
	}
}
