// Replacement for the NGUI widget library: UIDragScrollView, passes presses and drags on its object
// (an item inside a scroll view) on to the scroll view.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	UIScrollView FindScrollView()
	{
		if (scrollView == null)
		{
			UIPanel p = UIPanel.Find(transform);
			if (p != null) scrollView = p.GetComponent<UIScrollView>();
		}
		return scrollView;
	}

	void OnPress(bool pressed)
	{
		UIScrollView sv = FindScrollView();
		if (enabled && sv != null && sv.gameObject != gameObject) sv.Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		UIScrollView sv = FindScrollView();
		if (enabled && sv != null && sv.gameObject != gameObject) sv.Drag(delta);
	}
}
