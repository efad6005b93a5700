// Replacement for the NGUI widget library: TweenAlpha, tweens the alpha of the widget or panel on
// its object.
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	UIRect mRect;

	UIRect cachedRect
	{
		get
		{
			if (mRect == null) mRect = GetComponent<UIRect>();
			return mRect;
		}
	}

	/// <summary>The alpha now (1 when the object has no widget or panel).</summary>
	public float value
	{
		get { return cachedRect != null ? cachedRect.alpha : 1f; }
		set { if (cachedRect != null) cachedRect.alpha = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		return Begin(go, duration, alpha, 0f);
	}

	/// <summary>Tweens the object's alpha from its current value to alpha, after delay.</summary>
	public static TweenAlpha Begin(GameObject go, float duration, float alpha, float delay)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		comp.delay = delay;
		if (delay <= 0f) comp.FinishIfInstant();
		return comp;
	}
}
