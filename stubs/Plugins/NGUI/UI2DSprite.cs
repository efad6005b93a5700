// Replacement for the NGUI widget library: UI2DSprite, a widget showing an engine Sprite, partly
// filled by fillAmount.
using UnityEngine;

public class UI2DSprite : UIWidget
{
	[SerializeField] Sprite mSprite;
	[SerializeField] float mFillAmount = 1f;

	public Sprite sprite2D
	{
		get { return mSprite; }
		set
		{
			if (mSprite == value) return;
			mSprite = value;
			MarkAsChanged();
		}
	}

	/// <summary>Shown part of the sprite, 0 to 1.</summary>
	public float fillAmount
	{
		get { return mFillAmount; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mFillAmount == v) return;
			mFillAmount = v;
			MarkAsChanged();
		}
	}

	/// <summary>Sizes the widget to the sprite's own size.</summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mSprite == null) return;
		Rect r = mSprite.rect;
		int w = Mathf.RoundToInt(r.width);
		int h = Mathf.RoundToInt(r.height);
		if (w > 0 && h > 0) SetSize(w, h);
	}
}
