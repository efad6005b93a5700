// Replacement for the NGUI widget library: SpringPanel, eases a panel's position toward a target
// over the frames (moving its clip offset back so the shown area stays put) and raises onFinished
// when it arrives.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	/// <summary>The spring whose onFinished is running.</summary>
	public static SpringPanel current;

	/// <summary>Position the panel moves to (local).</summary>
	public Vector3 target = Vector3.zero;

	/// <summary>How fast it gets there: the share of the distance covered per second grows with it.</summary>
	public float strength = 10f;

	public OnFinished onFinished;

	void Update()
	{
		Advance(Time.deltaTime);
	}

	void Advance(float delta)
	{
		Transform t = transform;
		Vector3 before = t.localPosition;
		Vector3 after = Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * Mathf.Max(delta, 0f)));
		bool done = (after - target).sqrMagnitude < 0.01f;
		if (done) after = target;
		t.localPosition = after;
		Vector3 offset = after - before;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
		{
			Vector2 co = panel.clipOffset;
			co.x -= offset.x;
			co.y -= offset.y;
			panel.clipOffset = co;
		}
		UIScrollView sv = GetComponent<UIScrollView>();
		if (sv != null) sv.InvalidateBounds();
		if (!done) return;
		enabled = false;
		if (onFinished != null)
		{
			SpringPanel prev = current;
			current = this;
			try
			{
				onFinished();
			}
			finally
			{
				current = prev;
			}
		}
	}

	/// <summary>Starts (or retargets) the object's spring toward pos.</summary>
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}
