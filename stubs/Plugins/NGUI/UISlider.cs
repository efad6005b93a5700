// Replacement for the NGUI widget library: UISlider, a progress bar the user drags: a drag over
// it (OnDrag) moves the value by the drag's share of the bar's length, and the end of the drag
// raises onDragFinished.
using UnityEngine;

public class UISlider : UIProgressBar
{
	bool mDragging;

	void OnPress(bool pressed)
	{
		if (!enabled) return;
		if (!pressed && mDragging) FinishDrag();
	}

	void OnDrag(Vector2 delta)
	{
		if (!enabled) return;
		float length = barLength;
		if (length <= 0f) return;
		bool horizontal = fillDirection == FillDirection.LeftToRight || fillDirection == FillDirection.RightToLeft;
		bool inverted = fillDirection == FillDirection.RightToLeft || fillDirection == FillDirection.TopToBottom;
		float d = (horizontal ? delta.x : delta.y) / length;
		if (inverted) d = -d;
		mDragging = true;
		Set(mValue + d, true);
	}

	void OnDragEnd()
	{
		if (mDragging) FinishDrag();
	}

	void FinishDrag()
	{
		mDragging = false;
		if (numberOfSteps > 1) mValue = value;
		if (onDragFinished != null) onDragFinished();
	}
}
