// Replacement for the NGUI widget library: TweenHeight, tweens the height of the widget on its object.
using UnityEngine;

public class TweenHeight : UITweener
{
	public int from = 100;
	public int to = 100;

	UIWidget mWidget;

	UIWidget cachedWidget
	{
		get
		{
			if (mWidget == null) mWidget = GetComponent<UIWidget>();
			return mWidget;
		}
	}

	public int value
	{
		get { return cachedWidget != null ? cachedWidget.height : 0; }
		set { if (cachedWidget != null) cachedWidget.height = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.RoundToInt(from * (1f - factor) + to * factor);
	}
}
