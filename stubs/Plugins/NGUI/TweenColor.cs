// Replacement for the NGUI widget library: TweenColor, tweens the colour of the widget on its object.
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	UIWidget mWidget;

	UIWidget cachedWidget
	{
		get
		{
			if (mWidget == null) mWidget = GetComponent<UIWidget>();
			return mWidget;
		}
	}

	/// <summary>The colour now (white when the object has no widget).</summary>
	public Color value
	{
		get { return cachedWidget != null ? cachedWidget.color : Color.white; }
		set { if (cachedWidget != null) cachedWidget.color = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Color.Lerp(from, to, factor);
	}

	/// <summary>Tweens the widget's colour from its current one to color.</summary>
	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		comp.FinishIfInstant();
		return comp;
	}
}
