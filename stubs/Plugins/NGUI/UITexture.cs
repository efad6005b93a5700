// Replacement for the NGUI widget library: UITexture, a widget showing a whole texture (or the
// part of it given by uvRect).
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField] Texture mTexture;
	[SerializeField] Material mMat;
	[SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

	public Texture mainTexture
	{
		get
		{
			if (mTexture != null) return mTexture;
			return mMat != null ? mMat.mainTexture : null;
		}
		set
		{
			if (mTexture == value) return;
			mTexture = value;
			MarkAsChanged();
		}
	}

	/// <summary>The part of the texture shown, in 0..1 texture coordinates.</summary>
	public Rect uvRect
	{
		get { return mRect; }
		set
		{
			if (mRect == value) return;
			mRect = value;
			MarkAsChanged();
		}
	}

	/// <summary>Sizes the widget to the shown part of the texture.</summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		Texture tex = mainTexture;
		if (tex == null) return;
		int w = Mathf.RoundToInt(tex.width * mRect.width);
		int h = Mathf.RoundToInt(tex.height * mRect.height);
		if (w > 0 && h > 0) SetSize(w, h);
	}
}
